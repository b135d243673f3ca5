/*
 * Keeps a single saved completion flag that Complete sets. StartFTUE and the over-callbacks do
 * nothing, so this FTUE only records progress.
 */
using FrimaEngine;
using UnityEngine;
using System;
using System.IO;

public class FairyFTUE : UnityBehaviour, FTUE
{
	bool m_IsComplete;

	public FairyFTUE()
	{}

	public bool IsComplete
	{
		get { return m_IsComplete; }
	}

	public bool IsEarlyGameFtue { get { return false; } }

	public void Save(BinaryWriter aWriter)
	{
		aWriter.Write(m_IsComplete);
	}

	public void Load(BinaryReader aReader, int aVersion)
	{
		// Saves below version 4 hold no flag, so the reset value false stays.
		if (aVersion >= 4)
		{
			m_IsComplete = aReader.ReadBoolean();
		}
	}

	public void ResetGame()
	{
		m_IsComplete = false;
	}

	public void OnGameManagersCreated()
	{

	}

	public void StartFTUE()
	{
	}

	public void RegisterOnFTUEOver(Action<FTUE> aCallback)
	{
	}

	public void UnregisterOnFTUEOver(Action<FTUE> aCallback)
	{
	}

	public void Complete()
	{
		if (!m_IsComplete)
		{
			m_IsComplete = true;
		}
	}
}

/*
 * Completes a tutorial step without showing anything. It finishes either when the face level is
 * past 3 at load, or when waves start while the computed face number is 1 and the current world
 * face id is 3. The start and over-callback methods do nothing. Completion is saved and reported
 * once.
 */
using FrimaEngine;
using System;
using System.IO;
using UnityEngine;

[Serializable]
public class FTUEPlanet1Face3 : FTUEBaseStep, FTUE
{
	private bool m_IsComplete;

	public bool IsComplete
	{
		get { return m_IsComplete; }
	}

	public bool IsEarlyGameFtue
	{
		get { return true; }
	}


	// Save/Load -----------------------------------------------------------------------------------

	public void Save(BinaryWriter aWriter)
	{
		aWriter.Write(m_IsComplete);
	}

	public void Load(BinaryReader aReader, int aVersion)
	{
		if (aVersion >= 1)
		{
			m_IsComplete = aReader.ReadBoolean();
		}
	}


	// FTUE methods --------------------------------------------------------------------------------

	public void ResetGame()
	{
		m_IsComplete = false;
	}

	public void OnGameManagersCreated()
	{
		if (!m_IsComplete)
		{
			// Never unregistered in this class, so OnSpawnStarted runs on every wave start; the
			// guard in Complete turns repeat calls into no-ops.
			MonoSingleton<SpawnManager>.Instance.OnWavesStarted.Register(OnSpawnStarted, this);
			CheckPassedFace();
		}
	}

	public void StartFTUE()
	{}

	public void RegisterOnFTUEOver(System.Action<FTUE> aCallback)
	{}

	public void UnregisterOnFTUEOver(System.Action<FTUE> aCallback)
	{}

	private void CheckPassedFace()
	{
		if (MonoSingleton<LevelManager>.Instance.FaceLevel > (3))
		{
			Complete();
		}
	}

	private void OnSpawnStarted()
	{
		int currentPlanetNumber = MonoSingleton<WorldManager>.Instance.GetCurrentWorldFace().m_Id;
		// Integer division: FaceLevel 0 to 5 gives 1.
		int faceNumber = (MonoSingleton<LevelManager>.Instance.FaceLevel / 6) + 1;

		if (faceNumber == 1 && currentPlanetNumber == 3)
			Complete();
	}

	private void Complete()
	{
		// The guard limits the save and SendEvent to the first completion.
		if (!IsComplete)
		{
			m_IsComplete = true;
			MonoSingleton<FTUEManager>.Instance.Save();
			SendEvent();
		}
	}
}

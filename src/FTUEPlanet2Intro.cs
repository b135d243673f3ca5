/*
 * After a boss is killed, requests a tutorial step that pauses the game and shows a three-slide
 * bubble at the top of the screen. Closing the bubble unpauses the game. StartFTUE calls Complete
 * right after showing the bubble, so the step counts as done before the player reads it. On load,
 * a face level above 7 marks the step done silently, with no save or event.
 */
using FrimaEngine;
using System;
using System.IO;
using UnityEngine;

[Serializable]
public class FTUEPlanet2Intro : FTUEBaseStep, FTUE
{
	/// <summary>
	/// A face level of 8 or more counts as past this step.
	/// </summary>
	private const int PLANET_COMPLETION_TRESHOLD = 7;

	private System.Action<FTUE> m_OnFTUEOverDel = delegate(FTUE val) {};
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
			MonoSingleton<SpawnManager>.Instance.m_BossKilled.Register(OnBossDied, this);
			CheckPassedFace();
		}
	}

	public void StartFTUE()
	{
		string[] texts = new string[]
		{
			MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_TUTORIAL_POPUP, "TUTORIAL_POPUP_FTUE_PLANET_1_FACE_6_BOSS_BEATEN_A"),
			MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_TUTORIAL_POPUP, "TUTORIAL_POPUP_FTUE_PLANET_1_FACE_6_BOSS_BEATEN_B"),
			MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_TUTORIAL_POPUP, "TUTORIAL_POPUP_FTUE_PLANET_1_FACE_6_BOSS_BEATEN_C")
		};

		BubbleScreenManager.TextBubbleCreationInfo txxtBubInf = new BubbleScreenManager.TextBubbleCreationInfo()
		{
			m_Texts = texts,
			m_Position = TextBubblePosition.Top,
			m_OnClose = (txxtBubInfClose) =>
			{
				MonoSingleton<GameManager>.Instance.Paused(false, "FTUE_BOSS_DEAD");
			}
		};

		// Uses the same reason string that the close callback uses to unpause.
		MonoSingleton<GameManager>.Instance.Paused(true, "FTUE_BOSS_DEAD");
		MonoSingleton<BubbleScreenManager>.Instance.ShowTextBubble(txxtBubInf);

		// Completes at once; the bubble's close callback only unpauses.
		Complete();
	}

	public void RegisterOnFTUEOver(System.Action<FTUE> aCallback)
	{
		m_OnFTUEOverDel += aCallback;
	}

	public void UnregisterOnFTUEOver(System.Action<FTUE> aCallback)
	{
		m_OnFTUEOverDel -= aCallback;
	}

	private void CheckPassedFace()
	{
		if (MonoSingleton<LevelManager>.Instance.FaceLevel > PLANET_COMPLETION_TRESHOLD)
		{
			// Sets the flag directly, so listeners, Save and SendEvent are skipped, unlike in
			// Complete.
			m_IsComplete = true;
			MonoSingleton<SpawnManager>.Instance.m_BossKilled.Unregister(OnBossDied);
		}
	}

	private void OnBossDied()
	{
		// Every boss kill before completion makes a request.
		if (!m_IsComplete)
		{
			MonoSingleton<FTUEManager>.Instance.RequestStartFTUE(this);
		}
	}

	private void Complete()
	{
		// Listeners are notified on every call; the rest runs only the first time.
		m_OnFTUEOverDel((FTUE) this);

		if (!IsComplete)
		{
			m_IsComplete = true;
			MonoSingleton<SpawnManager>.Instance.m_BossKilled.Unregister(OnBossDied);
			MonoSingleton<FTUEManager>.Instance.Save();
			SendEvent();
		}
	}
}

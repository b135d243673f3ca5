/*
 * When the face selector opens while the player progression equals face 6 of planet 2, or
 * m_ForceShow is set, requests a step. The step pauses the selector and the game and shows a
 * two-slide bubble at the top of the screen. Closing the bubble resumes both and completes the
 * step. If progression is already beyond that point when the selector opens, the step completes
 * without showing. The face selector subscription is removed in Complete.
 */
using FrimaEngine;
using System;
using System.IO;
using UnityEngine;

[Serializable]
public class FTUEPlanetBossBlocked : FTUEBaseStep, FTUE
{
	public static int PLANET_NUMBER = 2;
	public static int FACE_NUMBER = 6;

	private System.Action<FTUE> m_OnFTUEOverDel = delegate(FTUE val) {};
	private bool m_IsComplete;
	private static FTUEPlanetBossBlocked m_Instance;
	private FaceSelectorPopup m_FaceSelectorPopup;
	/// <summary>
	/// The id returned by Pause, which OnBubbleComplete passes back to Unpause.
	/// </summary>
	private int m_FaceSelectorPauseId;
	private bool m_ForceShow;

	private void Awake()
	{
		m_Instance = this;
	}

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
		// Saves before version 7 leave the flag false.
		if (aVersion >= 7)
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
			CheckPassedWave();
			// OnFaceSelectorOpen runs on each opening until Complete unregisters it.
			FaceSelectorPopup.m_OnFaceSelectorOpen.Register(OnFaceSelectorOpen, this);
		}
	}

	public void StartFTUE()
	{
		string[] texts = new string[]
		{
			MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_TUTORIAL_POPUP, "TUTORIAL_POPUP_FTUE_BOSS_GATE_1"),
			MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_TUTORIAL_POPUP, "TUTORIAL_POPUP_FTUE_BOSS_GATE_2")
		};

		BubbleScreenManager.TextBubbleCreationInfo txxtBubInf = new BubbleScreenManager.TextBubbleCreationInfo()
		{
			m_Texts = texts,
			m_Position = TextBubblePosition.Top,
			m_OnClose = (bubbleInfo) =>
			{
				OnBubbleComplete(bubbleInfo);
			}
		};


		MonoSingleton<BubbleScreenManager>.Instance.ShowTextBubble(txxtBubInf);
		// Unpaused with the same reason string in OnBubbleComplete.
		MonoSingleton<GameManager>.Instance.Paused(true, "FTUE-PlanetBossBlocked");
	}

	public void RegisterOnFTUEOver(System.Action<FTUE> aCallback)
	{
		m_OnFTUEOverDel += aCallback;
	}

	public void UnregisterOnFTUEOver(System.Action<FTUE> aCallback)
	{
		m_OnFTUEOverDel -= aCallback;
	}

	private void CheckPassedWave()
	{
	}

	private void OnFaceSelectorOpen(FaceSelectorPopup aFaceSelectorPopup, FaceSelectorInfos aFaceSelInfos)
	{
		// Kept so OnBubbleComplete can unpause the popup that was paused.
		m_FaceSelectorPopup = aFaceSelectorPopup;

		if (!m_IsComplete || m_ForceShow)
		{
			// First time the player is blocked
			if (MonoSingleton<LevelManager>.Instance.PlayerProgression == new PlayerProgression(FACE_NUMBER, PLANET_NUMBER) || m_ForceShow)
			{
				// Pauses the selector while the tutorial bubble is up; the id is kept for the
				// matching Unpause.
				MonoSingleton<FTUEManager>.Instance.RequestStartFTUE(this);
				m_FaceSelectorPauseId = m_FaceSelectorPopup.Pause();
			}
			// Next time the player tries to progress in the game
			else if (MonoSingleton<LevelManager>.Instance.PlayerProgression > new PlayerProgression(FACE_NUMBER, PLANET_NUMBER))
			{
				// A player already past the gate completes the step silently, with no bubble.
				Complete();
			}
		}
	}

	private void OnExitBossWave()
	{}

	private void ShowFinger()
	{}

	public void Complete()
	{
		// Listeners are notified and the selector handler removed on every call; the event and
		// save happen only the first time.
		m_OnFTUEOverDel((FTUE) this);
		FaceSelectorPopup.m_OnFaceSelectorOpen.Unregister(OnFaceSelectorOpen);

		if (!IsComplete)
		{
			SendEvent();
			m_IsComplete = true;
			MonoSingleton<FTUEManager>.Instance.Save();
		}
	}

	private void OnBubbleComplete(BubbleScreenManager.TextBubbleInfo info)
	{
		info.m_OnClose -= OnBubbleComplete;

		// Skips unpausing when no popup was stored.
		if (m_FaceSelectorPopup)
		{
			m_FaceSelectorPopup.Unpause(m_FaceSelectorPauseId);
		}
		ShowFinger();
		Complete();
		// Resumes the game after completion.
		MonoSingleton<GameManager>.Instance.Paused(false, "FTUE-PlanetBossBlocked");
	}
}

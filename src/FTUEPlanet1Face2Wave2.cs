/*
 * Runs a tutorial step that, during an active wave once the objective passes a third, pauses the
 * game and walks the player into upgrading the FINGER curve through the quick upgrade button.
 * Update polls its conditions every frame and asks FTUEManager to start the step. The step then
 * moves through callbacks in a fixed order: StartFTUE, then OnBubbleComplete, then OnTextSlide and
 * ShowPiercedBlocker, then OnUpgrade. CheckSkipStep ends the step early for players already past
 * it. Only m_IsCompleted and m_CanDisplayQuickUpgrade are saved; the two display flags live only
 * in memory.
 */
using FrimaEngine;
using System;
using System.IO;
using UnityEngine;

[Serializable]
public class FTUEPlanet1Face2Wave2 : FTUEBaseStep, FTUE
{
	/// <summary>
	/// Starts as an empty delegate so Complete can invoke it with no null check even when nobody
	/// has registered.
	/// </summary>
	private System.Action<FTUE> m_OnFTUEOverDel = delegate(FTUE val) {};
	private bool m_IsCompleted;
	/// <summary>
	/// Set by StartFTUE and Complete; once true, Update stops requesting the step.
	/// </summary>
	private bool m_DisplayedBubble;
	/// <summary>
	/// Set only by Complete, so IsComplete stays false while the bubble flow is still running.
	/// </summary>
	private bool m_DisplayedText;
	private bool m_CanDisplayQuickUpgrade;

	public bool IsComplete
	{
		get { return m_DisplayedBubble && m_DisplayedText; }
	}

	public bool IsEarlyGameFtue
	{
		get { return true; }
	}

	public bool CanDisplayQuickUpgrade
	{
		// True from the moment ShowPiercedBlocker runs, and also for any step that was completed
		// or skipped.
		get { return m_CanDisplayQuickUpgrade || m_IsCompleted; }
	}


	// Save/Load -----------------------------------------------------------------------------------

	public void Save(BinaryWriter aWriter)
	{
		// Write order must match Load: completion flag first, then the quick upgrade flag.
		aWriter.Write(m_IsCompleted);
		aWriter.Write(m_CanDisplayQuickUpgrade);
	}

	public void Load(BinaryReader aReader, int aVersion)
	{
		// Saves older than version 1 hold no data for this step, so both flags keep their
		// defaults.
		if (aVersion >= 1)
		{
			m_IsCompleted = aReader.ReadBoolean();
			m_CanDisplayQuickUpgrade = aReader.ReadBoolean();
		}
	}


	// FTUE methods --------------------------------------------------------------------------------

	public void ResetGame()
	{
		m_DisplayedBubble = false;
		m_DisplayedText = false;
		m_CanDisplayQuickUpgrade = false;
	}

	public void OnGameManagersCreated()
	{
		if (!m_IsCompleted)
		{
			// Re-checks on every face level change, so a player who advances without the tutorial
			// has the step closed.
			MonoSingleton<LevelManager>.Instance.OnFaceLevelChanged.Register(() =>
			{
				CheckSkipStep();
			}, this);

			// The immediate check covers a save that is loaded already past this step.
			CheckSkipStep();
		}
	}

	public void StartFTUE()
	{
		string[] texts = new string[]{
			MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_TUTORIAL_POPUP,"TUTORIAL_POPUP_FTUE_PLANET_1_FACE_2_WAVE_2_1"),
			MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_TUTORIAL_POPUP,"TUTORIAL_POPUP_FTUE_PLANET_1_FACE_2_WAVE_2_3")
		};

		string[] images = new string[]{
			"GenericUI/HD/StillFrames/Tuto_img_01_UI",
			"GenericUI/HD/StillFrames/Tuto_img_02_UI"
		};

		// OnBubbleComplete continues the flow once this bubble closes; OnBubbleSlide does nothing.
		MonoSingleton<BubbleScreenManager>.Instance.ShowTextImageBubble(texts, images, OnBubbleSlide, OnBubbleComplete);
		// The pause reason string must match the one OnUpgrade uses to unpause.
		MonoSingleton<GameManager>.Instance.Paused(true, "FTUE-Planet1Face2Wave2");
		m_DisplayedBubble = true;
	}

	public void RegisterOnFTUEOver(System.Action<FTUE> aCallback)
	{
		m_OnFTUEOverDel += aCallback;
	}

	public void UnregisterOnFTUEOver(System.Action<FTUE> aCallback)
	{
		m_OnFTUEOverDel -= aCallback;
	}

	private bool CheckSkipStep()
	{
		// Any one condition is enough: face level 3, FINGER at level 2, or one prestige each
		// complete the step.
		if (MonoSingleton<LevelManager>.Instance.FaceLevel > (2) || MonoSingleton<UpgradeManager>.Instance.GetObjectLevel(ECurveId.FINGER) > 1 || MonoSingleton<AnalyticsManager>.Instance.NumberOfPrestige > 0)
		{
			Complete();
			return true;
		}
		return false;
	}

	public void Update()
	{
		if (IsComplete)
		{
			return;
		}

		// No need to continue if no wave is happening
		if (!MonoSingleton<SpawnManager>.IsInstantiated || !MonoSingleton<SpawnManager>.Instance.IsAnyEnemyActiveInWave)
		{
			return;
		}

		if (m_DisplayedBubble)
		{
			return;
		}

		// Just make sure the ObjectiveManager is properly initialized& quotamanager not too small
		if (!MonoSingleton<ObjectiveManager>.IsInstantiated)
		{
			return;
		}
		// A zero quota means the objective is not set up, so the completion value below would not
		// be meaningful.
		if (MonoSingleton<ObjectiveManager>.Instance.JuiceQuota == 0)
		{
			return;
		}

		// Checked here as well because an upgrade or prestige does not change the face level and
		// so does not fire the registered event.
		if (CheckSkipStep())
		{
			return;
		}

		if (MonoSingleton<ObjectiveManager>.Instance.ObjectiveCompletionSur100 > 33)
		{
			int currentPlanetNumber = MonoSingleton<WorldManager>.Instance.GetCurrentWorldFace().m_Id;
			// Integer division: FaceLevel 0 to 5 gives 1, and 6 gives 2.
			int faceNumber = (MonoSingleton<LevelManager>.Instance.FaceLevel / 6) + 1;

			// Repeats every frame while the conditions hold, until StartFTUE sets
			// m_DisplayedBubble or the step completes.
			if (faceNumber == 1 && currentPlanetNumber == 2)
				MonoSingleton<FTUEManager>.Instance.RequestStartFTUE(this);
		}
	}

	private void OnBubbleSlide(int slide)
	{}

	private void ShowPiercedBlocker()
	{
		// The same transform aims the pointing finger and positions the hole in the pierced
		// blocker.
		Transform t = MonoSingleton<GameManager>.Instance.m_GameUI.m_QuickUpgrade.GetFingerTransform();
		Camera camera = MonoSingleton<GameManager>.Instance.m_GameUI.m_ScreenCameras[0];
		FingerScreenInfo fingerInfo = new FingerScreenInfo(EFingerType.PointingFinger, camera, t, -1, true);
		MonoSingleton<ScreenManagerMobs>.Instance.ShowScreen(ScreenEnumMapper.GetValue(EScreen.FingerScreen), fingerInfo);
		PiercedBlockerInfo infoFgrndBtn = new PiercedBlockerInfo();
		infoFgrndBtn.m_Transform = t;
		MonoSingleton<ScreenManagerMobs>.Instance.ShowScreen(ScreenEnumMapper.GetValue(EScreen.PiercedBlocker), infoFgrndBtn);
		m_CanDisplayQuickUpgrade = true;
		MonoSingleton<GameManager>.Instance.m_GameUI.m_QuickUpgrade.Show();
		BubbleTextScreen btScrn = (BubbleTextScreen) ScreenManager.Instance.GetScreen(ScreenEnumMapper.GetValue(EScreen.BubbleText));
		// Turns off the bubble's own blocker and hides its button, leaving the quick upgrade as
		// the way forward.
		btScrn.SetBlocker(false);
		btScrn.HideButton();
		// Removed in OnUpgrade only when the FINGER curve is upgraded.
		MonoSingleton<UpgradeManager>.Instance.OnObjectUpgraded += OnUpgrade;
		// Restored to true in OnUpgrade.
		MonoSingleton<FTUEManager>.Instance.m_CanDisplayUpgrade = false;
	}

	private void OnUpgrade(ECurveId curveId, int level, bool fromPrestige)
	{
		// Upgrades of other curves are ignored and leave the handler subscribed.
		if (curveId != ECurveId.FINGER)
			return;
		MonoSingleton<UpgradeManager>.Instance.OnObjectUpgraded -= OnUpgrade;
		MonoSingleton<GameManager>.Instance.Paused(false, "FTUE-Planet1Face2Wave2");
		BubbleTextScreen btScrn = (BubbleTextScreen) ScreenManager.Instance.GetScreen(ScreenEnumMapper.GetValue(EScreen.BubbleText));
		// Advances the text bubble past the slide that asked for the upgrade.
		btScrn.ShowNext();
		MonoSingleton<ScreenManagerMobs>.Instance.HideScreen(ScreenEnumMapper.GetValue(EScreen.PiercedBlocker));
		MonoSingleton<ScreenManagerMobs>.Instance.HideScreen(ScreenEnumMapper.GetValue(EScreen.FingerScreen));
		MonoSingleton<FTUEManager>.Instance.m_CanDisplayUpgrade = true;
		Complete();
	}

	private void OnBubbleComplete(BubbleScreenManager.TextImageBubbleInfo info)
	{
		// Detaches this handler and the slide handler from the first bubble's info.
		info.m_OnClose -= OnBubbleComplete;
		info.m_OnSlideDisplay -= OnBubbleSlide;

		string[] texts = new string[]
		{MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_TUTORIAL_POPUP,"TUTORIAL_POPUP_FTUE_PLANET_1_FACE_2_WAVE_2_2")};
		BubbleScreenManager.TextBubbleCreationInfo tinfo = new BubbleScreenManager.TextBubbleCreationInfo()
		{
			m_Texts = texts,
			m_Position = TextBubblePosition.Bottom,
			m_RequestNameIndex = -1,
			m_OnSlideDisplay = OnTextSlide
		};

		MonoSingleton<BubbleScreenManager>.Instance.ShowTextBubble(tinfo);
	}

	private void OnTextSlide(int aInd)
	{ ShowPiercedBlocker(); }

	private void Complete()
	{
		// Listeners are notified on every call, including repeat calls from CheckSkipStep;
		// SendEvent runs only the first time.
		m_OnFTUEOverDel((FTUE) this);
		if (!m_IsCompleted)
		{
			SendEvent();
		}
		m_DisplayedBubble = true;
		m_DisplayedText = true;
		m_IsCompleted = true;
		m_CanDisplayQuickUpgrade = true;
        // Persists the step state through FTUEManager.
        MonoSingleton<FTUEManager>.Instance.Save();

	}
}

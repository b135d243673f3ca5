/*
 * Runs a three-step king text-bubble sequence that the caller drives through its own API. The
 * generic FTUE interface methods are left empty. StartFTUE with two callbacks builds the localized
 * texts and shows step INTRO. After each step-over callback, the caller is expected to call
 * NextStep, and Complete at the end. The caller receives the word count of each slide shown and
 * the current step when a popup closes.
 */
using FrimaEngine;
using System;
using System.Collections.Generic;
using System.IO;

public enum PrestigeChoiceFTUEStep
{
	/// <summary>
	/// Marks that no sequence is running.
	/// </summary>
	INVALID = -1,
	INTRO,
	STATES,
	PLANETS,
	/// <summary>
	/// These aliases share values with STATES (1) and PLANETS (2), so they select the same text
	/// sets.
	/// </summary>
	TEACH_PLANET = STATES,
	TEACH_JUICEBAX = PLANETS
};

public class FTUEPrestigeChoice : FTUEBaseStep, FTUE
{
	private List<string[]> m_FtueTexts;

	private PrestigeChoiceFTUEStep m_CurrentStep = PrestigeChoiceFTUEStep.INVALID;

	/// <summary>
	/// Replaced in StartFTUE and set to null in Complete.
	/// </summary>
	private System.Action<PrestigeChoiceFTUEStep> m_OnStepOverDel = delegate(PrestigeChoiceFTUEStep x) {};
	private System.Action<int> m_OnSlideShownDel = delegate(int x) {};

	private bool m_IsComplete;

	public bool IsComplete
	{
		get { return m_IsComplete; }
	}

	public bool IsEarlyGameFtue
	{
		get { return false; }
	}


	// Save/Load -----------------------------------------------------------------------------------

	public void Save(BinaryWriter aWriter)
	{
		aWriter.Write(m_IsComplete);
	}

	public void Load(BinaryReader aReader, int aVersion)
	{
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
	}

	public void StartFTUE()
	{
	}

	public void RegisterOnFTUEOver(System.Action<FTUE> aCallback)
	{
	}

	public void UnregisterOnFTUEOver(System.Action<FTUE> aCallback)
	{
	}

	public void StartFTUE(System.Action<PrestigeChoiceFTUEStep> a_OnStepOverDel, System.Action<int> a_OnSlideShownDel)
	{
		// The callbacks are stored before any popup is shown, because ShowPopup can trigger them.
		m_OnStepOverDel = a_OnStepOverDel;
		m_OnSlideShownDel = a_OnSlideShownDel;

		GatherTexts();
		m_CurrentStep = PrestigeChoiceFTUEStep.INTRO;
		BackButtonManager.Remove(this);
		ShowPopup(m_CurrentStep);
	}

	public void NextStep()
	{
		// Advances by one through the enum values: INTRO 0 becomes STATES 1, then PLANETS 2; the
		// value indexes m_FtueTexts.
		m_CurrentStep = (PrestigeChoiceFTUEStep) ((int) m_CurrentStep + 1);
		ShowPopup(m_CurrentStep);
	}

	public void Complete()
	{
		// Needs StartFTUE to have run first, since m_FtueTexts is created only in GatherTexts.
		m_FtueTexts.Clear();
		m_OnSlideShownDel = null;
		m_OnStepOverDel = null;
		m_CurrentStep = PrestigeChoiceFTUEStep.INVALID;
		m_IsComplete = true;
		MonoSingleton<FTUEManager>.Instance.Save();
		SendEvent();
	}


	// Popup callbacks -----------------------------------------------------------------------------

	private void OnSlideShown(int a_Slide)
	{
		// Reports the word count of the slide just shown for the current step.
		m_OnSlideShownDel(GatherWordCount(m_CurrentStep, a_Slide));
	}

	private void OnPopupClosed(BubbleScreenManager.KingTextBubbleInfo a_Info)
	{
		m_OnStepOverDel(m_CurrentStep);
	}


	// Methods -------------------------------------------------------------------------------------

	private void ShowPopup(PrestigeChoiceFTUEStep a_Step)
	{
		// The step's integer value indexes the list built in GatherTexts, in the order INTRO,
		// STATES, PLANETS.
		MonoSingleton<BubbleScreenManager>.Instance.ShowKingTextBubble(m_FtueTexts[(int) a_Step], OnSlideShown, OnPopupClosed);
	}

	private int GatherWordCount(PrestigeChoiceFTUEStep a_Step, int a_SlideIdx)
	{
		char[] separator = new char[] {' '};
		// Splits on single spaces only: "Hello  brave king" gives 4 entries, because the double
		// space yields an empty one.
		string[] words = m_FtueTexts[(int) a_Step][a_SlideIdx].Split(separator);

		// The entry count is what OnSlideShown reports.
		return words.Length;
	}

	private void GatherTexts()
	{
		// A new list is built on each start, so the player name and star cost reflect current
		// values.
		m_FtueTexts = new List<string[]>();

		// INTRO has a single slide, formatted with the player name.
		m_FtueTexts.Add(new string[]
		{
			MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_TUTORIAL_POPUP, "TUTORIAL_POPUP_KING_1", MonoSingleton<PlayerProfile>.Instance.PlayerName)
		});

		// The first STATES slide is formatted with the star cost returned for planet 1.
		m_FtueTexts.Add(new string[]
		{
			MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_TUTORIAL_POPUP, "TUTORIAL_POPUP_KING_2", MonoSingleton<PrestigeManager>.Instance.GetPlanetCostInStar(1).ToString()),
			MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_TUTORIAL_POPUP, "TUTORIAL_POPUP_KING_3")
		});

		m_FtueTexts.Add(new string[]
		{
			MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_TUTORIAL_POPUP, "TUTORIAL_POPUP_KING_4"),
			MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_TUTORIAL_POPUP, "TUTORIAL_POPUP_KING_5")
		});
	}
}

using System;
using System.Collections.Generic;
using FrimaEngine;
using UnityEngine;

/// <summary>
/// Asks the player to rate the game, at most once a day and once a session, until they rated:
/// they may rate now (the store page opens), comment (the comment goes to reporting), or be
/// reminded later.
/// </summary>
[FrimaManager]
public class PromptToRateManager : MonoSingleton<PromptToRateManager>
{
	public string m_StoreUrl = "market://details?id=com.frima.mobs";
	public float m_HoursBetweenPrompts = 24f;

	private bool ShouldPrompt
	{
		get
		{
			AnalyticsManager analytics = AnalyticsManager.Instance;
			// All three must hold: never rated, not yet asked this session, and at least
			// m_HoursBetweenPrompts since the last ask.
			return !analytics.HasEverRated
				&& analytics.LastPromptSession != analytics.SessionPlayed
				&& (DateTime.UtcNow - analytics.LastPromptDate).TotalHours >= m_HoursBetweenPrompts;
		}
	}

	/// <summary>Asks for a rating when it is time, then runs aOnDone (at once when it is not).</summary>
	public void PromptToRateChoice(Action aOnDone)
	{
		if (!ShouldPrompt)
		{
			FunctionUtil.SafeInvoke(aOnDone);
			return;
		}
		// Stored before the popup opens, so the player counts as asked whatever they pick, remind
		// later included.
		AnalyticsManager.Instance.LastPromptDate = DateTime.UtcNow;
		AnalyticsManager.Instance.LastPromptSession = AnalyticsManager.Instance.SessionPlayed;
		PopupManagerMobs.Instance.ShowPromptToRateChoicePopup(new PromptProcess { m_OnDone = aOnDone });
	}

	public void RateNow(PromptProcess aProcess)
	{
		// Set before the store page opens, so the player is never asked again.
		AnalyticsManager.Instance.HasEverRated = true;
		Application.OpenURL(m_StoreUrl);
		aProcess.m_ThanksMode = EThanksMode.RATE;
		PopupManagerMobs.Instance.ShowPromptToRateThanksPopup(aProcess);
	}

	public void PromptToComment(PromptProcess aProcess)
	{
		PopupManagerMobs.Instance.ShowPromptToRateCommentPopup(aProcess);
	}

	public void OnCommentDone(PromptProcess aProcess, bool aIsCommentValid, string aComment)
	{
		// An invalid comment ends the process with no report and no thanks popup.
		if (!aIsCommentValid)
		{
			Finish(aProcess);
			return;
		}
		ReportingUtil.SendEvent("PromptToRate_Comment", new Dictionary<string, object> { { "Comment", aComment } });
		aProcess.m_ThanksMode = EThanksMode.COMMENT;
		PopupManagerMobs.Instance.ShowPromptToRateThanksPopup(aProcess);
	}

	public void RemindMe(PromptProcess aProcess)
	{
		Finish(aProcess);
	}

	public void OnThanksDone(PromptProcess aProcess)
	{
		Finish(aProcess);
	}

	private void Finish(PromptProcess aProcess)
	{
		FunctionUtil.SafeInvoke(aProcess.m_OnDone);
	}
}

/*
 * Shows one timed quest row in the upgrade screen's scroll list. Show casts the scroll data to a
 * quest entry, sets the daily and activation flags, hooks the click and breadcrumb callbacks, can
 * point a finger at the icon, and starts a once-per-second countdown coroutine. RefreshDisplay
 * rewrites the labels, reward and icon, then restyles the row and updates the breadcrumbs. Hide
 * undoes what Show registered: the quest-collected listener, the coroutine, the finger screen and
 * the click delegate. Every other method reads the quest and flags that Show sets, so Show has to
 * run first.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using frima.localization.driver;
using frima.localization.driver.messaging;

public class UpgradeScreenTimedQuest : UpgradeScreenBaseContent
{
	public UILabel m_Title;
	public UILabel m_Description;
	public UISprite m_Icon;

	public UIButtonMob m_Button;

	public UILabel m_Progression;

	public UILabel m_Reward;

	public UILabel m_RemainingTime;

	public UISprite m_RewardIcon;

	public UISprite m_RewardIconBG;

    public UISprite m_BgSpecial;

    public UILabel m_InSteadOfClaimLabel;
    public UILabel m_RewardTitleLabel;

	private Quest m_Quest;

	private UpgradeScreen.QuestScrollData m_ScrollData;

	public Breadcrumb m_Breadcrumb_get;

	public Breadcrumb m_Breadcrumb_new;

	private bool m_IsDaily;

	private bool m_IsDailyPerma;

	/// <summary>
	/// True when a marketing event covers the quest but it is not yet active; a non-daily quest
	/// then shows the not-yet-available look.
	/// </summary>
	private bool m_WillActivate;

	/// <summary>
	/// Created once and reused, so Hide removes the same instance that Show added.
	/// </summary>
	private EventDelegate m_EventDelegate;

	/// <summary>
	/// Set only when this row opened the finger screen, so a click or Hide closes it once.
	/// </summary>
	private bool m_IsFingerDisplayed;

	/// <summary>
	/// Handle of the running countdown, kept so it can be stopped before another starts or when the
	/// row hides.
	/// </summary>
	private Coroutine m_TimerCoroutine;

	public override void Show(UpgradeScreen.ScrollData aScrollData)
	{
		// Both breadcrumbs start off here; RefreshBreadcrumbs turns them back on.
		HideBreadcrumbs();

		// Seen marks the quest as seen and then unregisters itself.
		m_Breadcrumb_new.m_Seen.Register(Seen, this);

		m_ScrollData = (UpgradeScreen.QuestScrollData)aScrollData;
		m_Quest = m_ScrollData.m_Quest;

		m_IsDaily = QuestManager.Instance.IsDailyQuest(m_Quest);
		m_IsDailyPerma = QuestManager.Instance.IsDailyPerma(m_Quest.m_Template.Id);

		if(m_EventDelegate == null)
		{
			m_EventDelegate = new EventDelegate(OnButtonClick);
		}				
		m_Button.onClick.Add(m_EventDelegate);

        base.Show(aScrollData);

        if (m_ScrollData.m_ShowFinger)
        {
            UnityEngine.Transform lElementToAttach = m_Icon.transform;
            FingerScreenInfo lInfo = new FingerScreenInfo(EFingerType.PointingFinger, GameManager.Instance.m_UpgradeScreen.CurrentScrollList.m_Cam, lElementToAttach, -135, false);

			ScreenManager.Layer lRewardLayer = ScreenManager.Instance.GetLayerByName("Options");
            ScreenManagerMobs.Instance.ShowScreen(ScreenEnumMapper.GetValue(EScreen.FingerScreen), lInfo, lRewardLayer);

            m_IsFingerDisplayed = true;
            // Clearing the flag consumes the request, so showing this data again does not bring
            // the finger back.
            m_ScrollData.m_ShowFinger = false;
        }

		m_WillActivate = MarketingEventManager.Instance.InEvent(m_Quest.m_Template.Id) && !AvailabilityManager.Instance.IsActive(m_Quest.m_Template.Id);
		m_Progression.text = m_Quest.GetProgressionString();

		LocalizationId quDescLocId = m_Quest.m_Template.descLocId;
		string descText = string.Empty;

		// The sectionName and stringGuid parts must both be set; otherwise the description stays
		// empty.
		if(quDescLocId != null && quDescLocId.sectionName != null && quDescLocId.stringGuid != null)
		{
			descText = LocManager.Instance.GetString(quDescLocId.sectionName, quDescLocId.stringGuid);
		}
		m_Description.text = descText;

		SetSpecialQuestDisplay();

		// Stops a countdown left by an earlier Show, so timers don't stack on a reused row.
		if(m_TimerCoroutine != null)
		{
			StopCoroutine(m_TimerCoroutine);
		}
		// Daily quests count down to local midnight; all others count down to the change time that
		// QuestManager reports.
		if(m_IsDaily)
		{
			m_TimerCoroutine = StartCoroutine(RefreshDailyTime());
		}
		else
		{
			m_TimerCoroutine = StartCoroutine(RefreshTime());
		}

		// Only quests for which IsQuestCeption holds redraw when any quest is collected; Hide
		// unregisters under the same test.
		if(m_Quest.IsQuestCeption())
		{
			QuestManager.Instance.OnQuestCollectedEvent.Register(CallRefresh, this);
		}
		
		m_Icon.spriteName = m_Quest.IconName;
		m_Icon.SetDirty();
	}
	
	/// <summary>
	/// Matches the quest-collected event signature, ignores the quest passed in and redraws the
	/// whole row.
	/// </summary>
	public void CallRefresh(Quest aQuest)
	{
		RefreshDisplay();
	}
	
	/// <summary>
	/// Picks one of three looks: objective reached (teal background, reward shown), a non-daily
	/// quest waiting for activation (button, background and reward hidden, "not yet available"
	/// text), or in progress. For example, a non-daily quest at 3/5 that is outside any event gets
	/// the green tint 110,224,35 at alpha 255.
	/// </summary>
	private void SetSpecialQuestDisplay()
	{
		if (m_Quest.ReachedObjective())
		{
			SetTints(m_Icon, true);
			
			// The parent of the claim button is shown only when progression has reached the
			// objective.
			m_Button.transform.parent.gameObject.SetActive((m_Quest.m_CurrentProgression >= m_Quest.m_Objective));
			m_BgSpecial.gameObject.SetActive(true);
			
			m_InSteadOfClaimLabel.text = string.Empty;
			// Alpha 200 for daily quests, fully opaque otherwise.
			SetSpecialTint(0, 215, 196, m_IsDaily ? 200 : 255);
			
			m_Reward.gameObject.SetActive(true);
			m_RewardTitleLabel.gameObject.SetActive(true);
			m_RewardIcon.gameObject.SetActive(true);
			m_RewardIconBG.gameObject.SetActive(true);
		}
		else if (m_WillActivate && !m_IsDaily)
		{
			// not active
			SetTints(m_Icon, false);
			m_Button.transform.parent.gameObject.SetActive(false);
			m_BgSpecial.gameObject.SetActive(false);
			m_InSteadOfClaimLabel.text = LocManager.Instance.GetString("QUESTS", "QUESTS_NOT_YET_AVAILABLE");
			
			m_Reward.gameObject.SetActive(false);
			m_RewardTitleLabel.gameObject.SetActive(false);
			m_RewardIcon.gameObject.SetActive(false);
			m_RewardIconBG.gameObject.SetActive(false);						
		}
		else
		{
			SetTints(m_Icon, true);
			// Here visibility uses the raw progression comparison rather than ReachedObjective.
			m_Button.transform.parent.gameObject.SetActive((m_Quest.m_CurrentProgression >= m_Quest.m_Objective));
			m_BgSpecial.gameObject.SetActive(true);
			
			m_InSteadOfClaimLabel.text = LocManager.Instance.GetString("QUESTS", "QUESTS_IN_PROGRESS");
			if(m_IsDailyPerma)
			{
				// Daily perma quests reuse the teal of the reached state at alpha 180.
				SetSpecialTint(0, 215, 196, 180);
			}
			else
			{
				SetSpecialTint(110, 224, 35, m_IsDaily ? 180 : 255);
			}

			m_Reward.gameObject.SetActive(true);
			m_RewardTitleLabel.gameObject.SetActive(true);
			m_RewardIcon.gameObject.SetActive(true);
			m_RewardIconBG.gameObject.SetActive(true);
		}
	}
	
	public override void Hide()
	{
		// Skips the unregister when no QuestManager instance exists.
		if(MonoSingleton<QuestManager>.IsInstantiated && m_Quest.IsQuestCeption())
		{
			QuestManager.Instance.OnQuestCollectedEvent.Unregister(CallRefresh);
		}

		if(m_TimerCoroutine != null)
		{
			StopCoroutine(m_TimerCoroutine);
			// Cleared so the next Show finds no timer to stop.
			m_TimerCoroutine = null;
		}

        if(m_IsFingerDisplayed)
        {
            ScreenManagerMobs.Instance.HideScreen(ScreenEnumMapper.GetValue(EScreen.FingerScreen));
            m_IsFingerDisplayed = false;
        }
        
		// Removes the exact delegate that Show added, so a reused row doesn't pile up click
		// handlers.
		m_Button.onClick.Remove(m_EventDelegate);
		
		base.Hide();
	}
	
	public override void RefreshDisplay()
	{
		m_Progression.text = m_Quest.GetProgressionString();
		// Non-perma daily quests show their reward converted to juice, and all others show
		// m_Reward; the same condition picks the reward icon below.
		if(m_IsDaily && !m_IsDailyPerma)
		{
			m_Reward.text = m_Quest.ConvertRewardToJuice().ToString();
		}
		else
		{
			m_Reward.text = m_Quest.m_Reward.ToString();
		}
		m_RewardTitleLabel.text = LocManager.Instance.GetString(LocData.SECTION_QUESTS, "QUESTS_REWARD_LABEL");
		m_Title.text = m_Quest.GetLocalizedName();
		LocalizationId quDescLocId = m_Quest.m_Template.descLocId;
		string descText = string.Empty;
		
		if(quDescLocId != null && quDescLocId.sectionName != null && quDescLocId.stringGuid != null)
		{
			descText = LocManager.Instance.GetString(quDescLocId.sectionName, quDescLocId.stringGuid);
		}
		m_Description.text = descText;
		
        UpgradeScreenQuestContent.UpdateRewardIcon(m_RewardIcon, m_Quest, m_IsDaily && !m_IsDailyPerma);

        SetSpecialQuestDisplay();

        RefreshBreadcrumbs();

        base.RefreshDisplay();
	}

	/// <summary>
	/// Takes channel values from 0 to 255 and scales them to Unity's 0–1 range; for example, 215
	/// becomes about 0.843.
	/// </summary>
	protected void SetSpecialTint(float r, float g, float b, float a)
	{
		Color c = new Color(r / 255f, g / 255f, b / 255f, a / 255f);
		m_BgSpecial.color = c;
	}
	
	/// <summary>
	/// Closes the finger if it is open and collects the quest, passing true for daily or daily
	/// perma quests, then hides both breadcrumbs.
	/// </summary>
	protected override void OnButtonClick()
	{
        base.OnButtonClick();

        if(m_IsFingerDisplayed)
        {
            ScreenManagerMobs.Instance.HideScreen(ScreenEnumMapper.GetValue(EScreen.FingerScreen));
            m_IsFingerDisplayed = false;
        }
        
        QuestManager.Instance.CollectQuest(m_Quest, m_IsDaily || m_IsDailyPerma);
		
		HideBreadcrumbs();
	}
	
	/// <summary>
	/// Cancels the quest only when the player accepted.
	/// </summary>
	private void OnConfirm(bool aAccept)
	{
		if (aAccept)
		{
			QuestManager.Instance.CancelQuest(m_Quest);
		}
	}
	
	private IEnumerator RefreshTime()
	{
        // Ticks while the quest and its template exist and progression is below the objective;
        // after that the label is cleared.
        while (m_Quest != null && m_Quest.m_Template != null && m_Quest.m_CurrentProgression < m_Quest.m_Objective)
        {
			// Time left until the change time, in UTC; a time in the past shows 00:00:00.
			TimeSpan time = QuestManager.Instance.TimeToChange(m_Quest) - DateTime.UtcNow;

			string sText = "00:00:00";
			if(time.TotalSeconds > 0)
			{
				sText = LocManager.Instance.FormatTimeSpan(time, 0);
			}

			// Shows the "time left" text, unless the quest waits for activation and is neither
			// daily nor perma, in which case it counts down to availability.
			if(!m_WillActivate || m_IsDaily || m_IsDailyPerma)
			{
				m_RemainingTime.text = LocManager.Instance.GetString(LocData.SECTION_QUESTS, "QUESTS_ACTIVE_TIME_LEFT", sText);
			}
			else
			{
				m_RemainingTime.text = LocManager.Instance.GetString(LocData.SECTION_QUESTS, "QUESTS_WAIT_TIME_COUNTDOWN", sText);
			}

            yield return new WaitForSeconds(1f);
        }

        m_RemainingTime.text = string.Empty;
    }

	private IEnumerator RefreshDailyTime()
	{
		// Ticks once a second for as long as m_IsDaily stays true.
		while (m_IsDaily)
		{
			// Seconds left until local midnight. At 22:30:15 this gives 1*3600 + 29*60 + 60 - 15 =
			// 5385, that is 1:29:45.
			float secondsTilMidnight = ( 23 - DateTime.Now.Hour ) * 60 * 60   // Remaining hours in seconds
				+ ( 59 - DateTime.Now.Minute ) * 60   // Remaining minutes in seconds
				+ 60 - DateTime.Now.Second;   // Remaining seconds
			
			TimeSpan time = TimeSpan.FromSeconds(secondsTilMidnight);

			string sText = "00:00:00";
			if(time.TotalSeconds > 0)
			{
				sText = LocManager.Instance.FormatTimeSpan(time, 0);
			}
			
			// Inside this loop m_IsDaily is true, so the first branch is the one that runs.
			if(!m_WillActivate || m_IsDaily || m_IsDailyPerma)
			{
				m_RemainingTime.text = LocManager.Instance.GetString(LocData.SECTION_QUESTS, "QUESTS_ACTIVE_TIME_LEFT", sText);
			}
			else
			{
				m_RemainingTime.text = LocManager.Instance.GetString(LocData.SECTION_QUESTS, "QUESTS_WAIT_TIME_COUNTDOWN", sText);
			}
			
			yield return new WaitForSeconds(1f);
		}
	}

	private void Seen()
	{
		m_Quest.SeeQuest();
		// Unregisters itself, so it runs at most once for each registration that Show makes.
		m_Breadcrumb_new.m_Seen.Unregister(Seen);

		RefreshBreadcrumbs();
	}

	private void HideBreadcrumbs()
	{
		m_Breadcrumb_new.SetState(false);
		m_Breadcrumb_get.SetState(false);
	}

	private void RefreshBreadcrumbs()
	{
		// The "get" breadcrumb latches on: once set, it stays on until HideBreadcrumbs clears it.
		m_Breadcrumb_get.SetState(m_Quest.ReachedObjective() || m_Breadcrumb_get.GetState());

		bool showNew = !m_Quest.WasSeen();
		bool questIsActive = QuestManager.Instance.IsQuestActiveOrCompleted(m_Quest);
		
		// The "new" breadcrumb shows only while the quest is active or completed, and then only if
		// the quest is unseen or the breadcrumb is already on.
		m_Breadcrumb_new.SetState(questIsActive && (showNew || m_Breadcrumb_new.GetState()));
	}
}

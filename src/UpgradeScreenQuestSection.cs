/*
 * Builds the quest tab: a special title, the daily quests or a pending placeholder, a second title
 * with timed quests, then upcoming quests whose objective is not yet reached. Rebuilding is
 * throttled to once per second through m_LastDisplayRefresh, and setting that stamp to MinValue
 * forces the next rebuild. Collected and canceled quest events edit m_AchievementInfoList and the
 * live scroll in step at the same index, then CheckSpecialQuestTitle keeps or removes the title at
 * index 0. Most quest events end by redrawing the screen's breadcrumbs, which read
 * ShowSectionBreadcrumb.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using FrimaEngine;


public class UpgradeScreenQuestSection : UpgradeScreenSection
{
    /// <summary>
    /// Mirrors the rows of m_Scroll while the section is shown; index-based removals and inserts
    /// rely on both staying aligned.
    /// </summary>
    List<DataModelScroll> m_AchievementInfoList = new List<DataModelScroll>();
    /// <summary>
    /// MinValue means no rebuild yet, so the first FillAchievementList call always runs.
    /// </summary>
    private System.DateTime m_LastDisplayRefresh = System.DateTime.MinValue;
    public MobsEvent BreadcrumbChanged;

    public bool ShowSectionBreadcrumb
    {
        get
        {
			return QuestManager.Instance.HasAnyNotif();
        }
    }

    void Start()
    {
        FillAchievementList();
		// Both manager subscriptions are detached in OnDestroy; the Quest events are registered
		// with this component as owner.
		QuestManager.Instance.OnQuestCollectedEvent.Register(QuestManager_OnQuestCollected, this);
		QuestManager.Instance.OnQuestCanceledEvent += QuestManager_OnQuestCanceled;
		Quest.m_OnQuestFullfilled.Register(OnQuestFullfilled, this);
		Quest.m_QuestSeen.Register(delegate(Quest x) 
		                     {
			// Breadcrumbs are redrawn for a seen quest only while the panel is open.
			if(UpgradeScreen.IsPanelOpen)
			{
				UpgradeScreen.RefreshSectionBreadcrumbs();
			}
		}, this);
    }

    protected void OnDestroy()
    {
        base.OnDestroy();

        if (QuestManager.IsInstantiated)
        {
			QuestManager.Instance.OnQuestCollectedEvent.Unregister(QuestManager_OnQuestCollected);
			QuestManager.Instance.OnQuestCanceledEvent -= QuestManager_OnQuestCanceled;
        }
    }

    public void RefreshDisplay()
    {
        FillAchievementList();
    }

    /// <summary>
    /// Forces the next FillAchievementList to rebuild instead of being throttled.
    /// </summary>
    public void ResetLastDisplayRefreshTimeStamp()
    {
        m_LastDisplayRefresh = System.DateTime.MinValue;
    }

    void FillAchievementList()
    {
        // Throttle: a call within one second of the last rebuild keeps the current list, e.g.
        // rebuilt at 10.0 s, a call at 10.4 s returns here, one at 11.1 s rebuilds.
        if ((System.DateTime.UtcNow - m_LastDisplayRefresh).TotalSeconds < 1)
        {
            return;
        }

        m_AchievementInfoList = new List<DataModelScroll>();

        UpgradeScreen.TitleScrollData lTitle = new UpgradeScreen.TitleScrollData();
        lTitle.m_Title = LocManager.Instance.GetString(LocData.SECTION_QUESTS, "QUESTS_QUEST_TITLE");
        lTitle.m_isSpecial = true;
        m_AchievementInfoList.Add(new DataModelScroll(UpgradeScreen.m_TitleScrollContentRData, lTitle));

        List<Quest> lActiveDaily = QuestManager.Instance.GetInProgressDayliesOrComplete();
        // Without daily quests a pending placeholder row takes their place, so the first title is
        // never followed directly by the timed section.
        if (lActiveDaily != null && lActiveDaily.Count > 0)
        {
            for (int i = 0; i < lActiveDaily.Count; i++)
            {
                Quest lQuest = lActiveDaily[i];
                UpgradeScreen.QuestScrollData lInfoModel = new UpgradeScreen.QuestScrollData();
                lInfoModel.m_Quest = lQuest;
                lInfoModel.m_ShowFinger = false;
                m_AchievementInfoList.Add(new DataModelScroll(UpgradeScreen.m_SpecialQuestContentRData, lInfoModel));
            }
        }
        else
        {
            UpgradeScreen.QuestPendingScrollData lInfoModel = new UpgradeScreen.QuestPendingScrollData();
            m_AchievementInfoList.Add(new DataModelScroll(UpgradeScreen.m_DailyPendingScrollContentRData, lInfoModel));
        }

        List<Quest> lActiveQuest = QuestManager.Instance.GetAllActiveOrCompleteTimedQuest();
        if (lActiveQuest != null)
        {
            // The timed-quest title appears when there are active timed quests or upcoming quests,
            // even if only upcoming ones follow it, and only when the timed list is not null.
            if (lActiveQuest.Count > 0 || 
			    (AvailabilityManager.Instance.m_QuestToCome != null && AvailabilityManager.Instance.m_QuestToCome.Count > 0))
            {
                lTitle = new UpgradeScreen.TitleScrollData();
                lTitle.m_Title = LocManager.Instance.GetString(LocData.SECTION_QUESTS, "QUESTS_SPECIAL_QUEST_TITLE");
                lTitle.m_isSpecial = true;
                m_AchievementInfoList.Add(new DataModelScroll(UpgradeScreen.m_TitleScrollContentRData, lTitle));
            }

            for (int i = 0; i < lActiveQuest.Count; i++)
            {
                UpgradeScreen.QuestScrollData lInfoModel = new UpgradeScreen.QuestScrollData();
                lInfoModel.m_Quest = lActiveQuest[i];
                m_AchievementInfoList.Add(new DataModelScroll(UpgradeScreen.m_SpecialQuestContentRData, lInfoModel));
            }
        }
        
        lActiveQuest = AvailabilityManager.Instance.m_QuestToCome;
        if (lActiveQuest != null)
        {
            for (int i = 0; i < lActiveQuest.Count; i++)
            {
                // Upcoming quests that already reached their objective get no row.
                if(!lActiveQuest[i].ReachedObjective())
                {
                    UpgradeScreen.QuestScrollData lInfoModel = new UpgradeScreen.QuestScrollData();
                    lInfoModel.m_Quest = lActiveQuest[i];
                    m_AchievementInfoList.Add(new DataModelScroll(UpgradeScreen.m_SpecialQuestContentRData, lInfoModel));            
                }
            }
        }

        m_LastDisplayRefresh = System.DateTime.UtcNow;
    }

    private void QuestManager_OnQuestCollected(Quest aQuest)
    {
        // Clears the throttle so the next rebuild reflects the collected quest.
        m_LastDisplayRefresh = System.DateTime.MinValue;
        UpgradeScreen.QuestScrollData lInfoModel = null;
        DataModelScroll lDataModel = null;
        bool found = false;
        for (int i = 0; i < m_AchievementInfoList.Count; ++i)
        {
            lDataModel = m_AchievementInfoList[i];
            lInfoModel = lDataModel.m_InfoModel as UpgradeScreen.QuestScrollData;
            if (lInfoModel == null) continue;
            if (lInfoModel.m_Quest == aQuest)
            {
                // found is needed because lInfoModel and lDataModel keep the last checked entry
                // when the loop ends without a match.
                found = true;
                break;
            }
        }

        if (found)
        {
            // The scroll entry is removed by its info model, the list entry by its
            // DataModelScroll; the title check then runs on the shortened list.
            m_Scroll.RemoveEntry(lInfoModel);
            m_AchievementInfoList.Remove(lDataModel);
            CheckSpecialQuestTitle();
        }
        UpgradeScreen.RefreshSectionBreadcrumbs();
    }

    private void QuestManager_OnQuestStarted(Quest aQuest)
    {
        if (UpgradeScreen.CurrentUpgradeSectionEnum == UpgradeScreen.UpgradeSection.Quest && UpgradeScreen.IsPanelOpen)
        {
            UpgradeScreen.QuestScrollData lInfoModel = new UpgradeScreen.QuestScrollData();
            lInfoModel.m_Quest = aQuest;
            lInfoModel.m_ShowFinger = false;
            DataModelScroll lDataModel = new DataModelScroll(UpgradeScreen.m_DailyScrollContentRData, lInfoModel);

            int lDailyCount = QuestManager.Instance.GetInProgressQuests().Count + 1;
            if (aQuest.m_Template.timeLimited)
            {
                // Data
                lDailyCount -= QuestManager.Instance.GetAllActiveOrCompleteTimedQuest().Count + 2;
                if (QuestManager.Instance.GetInProgressQuests().Count > 1)
                    lDailyCount ++;

                // Display
                lDataModel = new DataModelScroll(UpgradeScreen.m_SpecialQuestContentRData, lInfoModel);
            }

            m_AchievementInfoList.Insert(lDailyCount, lDataModel);
            m_Scroll.InsertEntry(lDailyCount, lDataModel);
            CheckSpecialQuestTitle();
        }
        UpgradeScreen.RefreshSectionBreadcrumbs();
    }
    
    private void QuestManager_OnQuestCanceled(Quest aQuest)
    {
        if (UpgradeScreen.CurrentUpgradeSectionEnum == UpgradeScreen.UpgradeSection.Quest && UpgradeScreen.IsPanelOpen)
        {
            // Walks backwards and removes only the last matching row, using the same index for
            // list and scroll so both stay aligned.
            for (int i = m_AchievementInfoList.Count - 1; i >= 0; --i)
            {
                var lQuestScroll = m_AchievementInfoList[i].m_InfoModel as UpgradeScreen.QuestScrollData;
                if (lQuestScroll != null && lQuestScroll.m_Quest == aQuest)
                {
                    m_AchievementInfoList.RemoveAt(i);
                    m_Scroll.RemoveEntry(i);
                    break;
                }
            }

            CheckSpecialQuestTitle();
        }
        UpgradeScreen.RefreshSectionBreadcrumbs();
    }

    /// <summary>
    /// Keeps the special title at index 0 in step with quest state: with no in-progress quests and
    /// no active daily it drops the title, and with in-progress quests and no title on top it
    /// inserts one, editing list and scroll at index 0 together.
    /// </summary>
    void CheckSpecialQuestTitle()
    {
        if (QuestManager.Instance.GetInProgressQuests().Count == 0 && GetSpecialQuestTitleCount() > 0)
        {
            if (QuestManager.Instance.m_ActiveDaily == null || QuestManager.Instance.m_ActiveDaily.Count <= 0)	
            {
                m_AchievementInfoList.RemoveAt(0);
                m_Scroll.RemoveEntry(0);
            }
        }

        if (QuestManager.Instance.GetInProgressQuests().Count > 0 && GetSpecialQuestTitleCount() == 0)
        {
            UpgradeScreen.TitleScrollData lTitle = new UpgradeScreen.TitleScrollData();
            lTitle.m_Title = LocManager.Instance.GetString(LocData.SECTION_QUESTS, "QUESTS_SPECIAL_QUEST_TITLE");
            lTitle.m_isSpecial = true;
            DataModelScroll lDataModel = new DataModelScroll(UpgradeScreen.m_TitleScrollContentRData, lTitle);
            m_AchievementInfoList.Insert(0, lDataModel);
            m_Scroll.InsertEntry(0, lDataModel);
        }
    }

    int GetSpecialQuestTitleCount()
    {
        if(m_AchievementInfoList != null && m_AchievementInfoList.Count > 0)
        {
            // Only the first row is checked: 1 if it is a special title, 0 for an empty list,
            // another row type or a non-special title.
            var lTitle = m_AchievementInfoList[0].m_InfoModel as UpgradeScreen.TitleScrollData;
            if(lTitle != null)
                return lTitle.m_isSpecial ? 1 : 0;
        }
        return 0;
    }

    public void OnQuestFullfilled(Quest aQuest)
    {	
        UpgradeScreen.RefreshSectionBreadcrumbs();
    }

    public override void SectionChanged(UpgradeScreen.UpgradeSection aUpgradeSection, int aEnumTarget, bool aShowFinger)
    {
        if (aUpgradeSection == UpgradeScreen.UpgradeSection.Quest)
        {
            // May be throttled, in which case the list built within the last second is shown
            // again.
            FillAchievementList();

            ShowScrollList(m_AchievementInfoList, aUpgradeSection, aEnumTarget, aShowFinger);
        }
        else
        {
            HideScrollList();
        }
    }
}

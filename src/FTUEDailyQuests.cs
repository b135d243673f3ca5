/*
 * Introduces permanent daily quests through three chained text bubbles that end on the upgrade
 * screen's quest section. While unfinished it listens to four sources: quest fulfilment, the first
 * mob spawn, still-frame display and the opening of upgrade panels. Each listener applies its own
 * guards before asking the FTUE manager to start the step. StartFTUE drops three of those
 * listeners and shows the first bubble. Each bubble's close handler shows the next, and the third
 * calls Complete, which notifies listeners, sends the event once and saves. A displayed still
 * frame sets a one-shot flag that cancels the next first-spawn trigger.
 */
using System.Collections.Generic;
using System.IO;
using FrimaEngine;
using UnityEngine;

public class FTUEDailyQuests : FTUEBaseStep, FTUE
{
    /// <summary>
    /// Persisted completion flag. Only Complete sets it, and ResetGame clears it.
    /// </summary>
    protected bool m_IsCompleted;
    /// <summary>
    /// A still-frame display sets this flag, and the next OnSpawnStarted call clears it and returns
    /// without requesting a start.
    /// </summary>
    bool m_BlockForStillFrame = false;
    private System.Action<FTUE> m_OnFTUEOverDel = (val) => { };

    #region FTUE implementation

    public bool IsComplete
    {
        get
        {
            return m_IsCompleted;
        }
    }

    public bool IsEarlyGameFtue
    {
        get
        {
            return false;
        }
    }

    public void Save(BinaryWriter aWriter)
    {
        aWriter.Write(m_IsCompleted);
    }

    public void Load(BinaryReader aReader, int aVersion)
    {
        // Saves older than version 8 carry no flag for this step, so it counts as not completed.
        if(aVersion >= 8)
        {
            m_IsCompleted = aReader.ReadBoolean();
        }
        else
        {
            m_IsCompleted = false;
        }
    }

    public virtual void ResetGame()
    {
        m_IsCompleted = false;
        m_BlockForStillFrame = false;
    }

    public virtual void OnGameManagersCreated()
    {
        if(!m_IsCompleted)
        {
            // Four listeners are registered while unfinished. StartFTUE does not remove the
            // still-frame listener, so that one keeps setting the block flag.
            Quest.m_OnQuestFullfilled.Register(OnQuestCompleted, this);
            MonoSingleton<SpawnManager>.Instance.OnFirstMobSpawned.Register(OnSpawnStarted, this);
            MonoSingleton<StillframeManager>.Instance.OnStillFrameDisplayed.Register(OnStillFrameDisplayed, this);
            MonoSingleton<GameManager>.Instance.m_OnPanelOpened.Register(OnUpgradePannelOpen, this);
        }
    }

    public void StartFTUE()
    {
        // Removing these first stops them from requesting another start while the bubble sequence
        // is running.
        Quest.m_OnQuestFullfilled.Unregister(OnQuestCompleted);
        MonoSingleton<SpawnManager>.Instance.OnFirstMobSpawned.Unregister(OnSpawnStarted);
        MonoSingleton<GameManager>.Instance.m_OnPanelOpened.Unregister(OnUpgradePannelOpen);

        string[] Texts = new string[] 
        { 
            MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_TUTORIAL_POPUP, "TUTORIAL_POPUP_FTUE_DAILY_QUESTS_1", MonoSingleton<PlayerProfile>.Instance.PlayerName),
        };
        BubbleScreenManager.TextBubbleCreationInfo CreationInfo = new BubbleScreenManager.TextBubbleCreationInfo()
        {
            m_Texts = Texts,
            m_Position = TextBubblePosition.Top,
            m_OnClose = OnStep1Complete
        };

        
        // The back button stays blocked until Complete removes the blocker after the third bubble.
        BackButtonManager.AddBackButtonBlocker(this);
        MonoSingleton<BubbleScreenManager>.Instance.ShowTextBubble(CreationInfo);
    }

    public void RegisterOnFTUEOver(System.Action<FTUE> aCallback)
    {
        m_OnFTUEOverDel += aCallback;
    }
    
    public void UnregisterOnFTUEOver(System.Action<FTUE> aCallback)
    {
        m_OnFTUEOverDel -= aCallback;
    }
    #endregion

    #region Listeners
    private void OnQuestCompleted(Quest a_Quest)
    {
        if (IsComplete)
            return;
        
        // Every guard returns early and all of them must pass. The step must be unfinished and the
        // FTUE manager must allow the upgrade menu. The quest must be a daily one while a perma
        // daily quest is in progress or complete. The spawn manager must allow options inside an
        // active level.
        if(! MonoSingleton<FTUEManager>.IsInstantiated || ! MonoSingleton<FTUEManager>.Instance.CanDisplayUpgradeMenu)
            return;
        
        if (! MonoSingleton<QuestManager>.IsInstantiated || ! MonoSingleton<QuestManager>.Instance.IsDailyQuest(a_Quest) || ! this.HasPermaDailyQuest())
        {
            return;
        }

        if(! MonoSingleton<SpawnManager>.IsInstantiated || ! MonoSingleton<SpawnManager>.Instance.CanShowOptions || ! MonoSingleton<SpawnManager>.Instance.IsInActiveLevel)
            return;

        MonoSingleton<FTUEManager>.Instance.RequestStartFTUE(this, 0);
    }

    private void OnSpawnStarted()
    {
        if (IsComplete)
            return;

        // Only spawns before any wave is done count. Once a wave is done, this path never triggers
        // the step.
        if (MonoSingleton<ObjectiveManager>.Instance.NbWavesDone != 0)
            return;

        // A still frame shown before this spawn uses up this one call: the flag is cleared and the
        // start is skipped.
        if (m_BlockForStillFrame)
        {
            m_BlockForStillFrame = false;
            return;
        }

        if (!MonoSingleton<FTUEManager>.IsInstantiated || !MonoSingleton<FTUEManager>.Instance.CanDisplayUpgradeMenu)
            return;

        if (! MonoSingleton<QuestManager>.IsInstantiated)
            return;

        if (! this.CanStartFtue())
            return;
        
        MonoSingleton<FTUEManager>.Instance.RequestStartFTUE(this, -1);
    }

    private void OnStillFrameDisplayed(StillframeDefinition a_Frame)
    {
        m_BlockForStillFrame = true;
    }

    private void OnUpgradePannelOpen(UpgradeScreen.UpgradeSection aSection)
    {
        // Other sections are ignored. The quest section uses the same quest conditions as the
        // spawn path, without the wave, still-frame and upgrade-menu checks.
        if (aSection == UpgradeScreen.UpgradeSection.Quest)
        {
            if (IsComplete)
                return;

            if (!MonoSingleton<QuestManager>.IsInstantiated)
                return;
            
            if (!this.CanStartFtue())
                return;
            
            MonoSingleton<FTUEManager>.Instance.RequestStartFTUE(this, -1);
        }
    }
    #endregion

    /// <summary>
    /// Checks the permadaily quest active.
    /// </summary>
    /// <returns></returns>
    bool HasPermaDailyQuest()
    {
        bool HasPermaDailyQuests = false;
        // Stops at the first perma quest found. An empty list returns false.
        List<Quest> DailyQuests = MonoSingleton<QuestManager>.Instance.GetInProgressDayliesOrComplete();
        
        // we have to loops on the quests to check if we have a perma
        foreach(Quest Quest in DailyQuests)
        {
            if(MonoSingleton<QuestManager>.Instance.IsDailyPermaQuest(Quest))
            {
                HasPermaDailyQuests = true;
                break;
            }
        }
        return HasPermaDailyQuests;
    }

    /// <summary>
    /// Checks if ftue about permadaily can be launched, i.e. a quest is reached and we have perma quest
    /// </summary>
    /// <returns><c>true</c> if this instance can start ftue; otherwise, <c>false</c>.</returns>
    bool CanStartFtue()
    {

        bool HasReachedQuestObjective = false;
        bool HasPermaDailyQuests = false;
        // The two flags may come from different quests. For example, a perma quest short of its
        // objective plus an ordinary quest that reached its objective still gives true. The loop
        // has no break because both flags are needed.
        List<Quest> DailyQuests = MonoSingleton<QuestManager>.Instance.GetInProgressDayliesOrComplete();
        
        // we have to loops on the quests to check both the permadaily and the reached objective
        foreach(Quest Quest in DailyQuests)
        {
            if (Quest.ReachedObjective())
            {
                HasReachedQuestObjective = true;
            }
            
            if(MonoSingleton<QuestManager>.Instance.IsDailyPermaQuest(Quest))
            {
                HasPermaDailyQuests = true;
            }
        }
        return HasPermaDailyQuests && HasReachedQuestObjective;
    }

       
    #region Private methods
    void OnStep1Complete(BubbleScreenManager.TextBubbleInfo info)
    {
        // Each step detaches its own handler from the closing bubble before showing the next
        // bubble.
        info.m_OnClose -= this.OnStep1Complete;

        // The quest section is refreshed before the panel is opened on it, so it shows the current
        // quests.
        MonoSingleton<GameManager>.Instance.m_UpgradeScreen.m_QuestSection.RefreshDisplay();
        MonoSingleton<GameManager>.Instance.m_UpgradeScreen.SetPanelOpenState(true, UpgradeScreen.UpgradeSection.Quest, 1, true, true);
        string Text = MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_TUTORIAL_POPUP, "TUTORIAL_POPUP_FTUE_DAILY_QUESTS_2");
        // The spaces around a standalone 1 become non-breaking spaces, so a line wrap cannot split
        // the number from its neighbouring words.
        Text = Text.Replace(" 1 ", "\u00A01\u00A0");
        string[] Texts = new string[1]
        {
            Text
        };
        BubbleScreenManager.TextBubbleCreationInfo CreationInfo = new BubbleScreenManager.TextBubbleCreationInfo()
        {
            m_Texts = Texts,
            m_Position = TextBubblePosition.Bottom,
            m_OnClose = OnStep2Complete
        };
        MonoSingleton<BubbleScreenManager>.Instance.ShowTextBubble(CreationInfo);
    }

    /// <summary>
    /// Step2s the complete.
    /// </summary>
    /// <param name="info">Info.</param>
    void OnStep2Complete(BubbleScreenManager.TextBubbleInfo info)
    {
        info.m_OnClose -= this.OnStep2Complete;

        string[] Texts = new string[1]
        {
            MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_TUTORIAL_POPUP, "TUTORIAL_POPUP_FTUE_DAILY_QUESTS_3")
        };
        BubbleScreenManager.TextBubbleCreationInfo CreationInfo = new BubbleScreenManager.TextBubbleCreationInfo()
        {
            m_Texts = Texts,
            m_Position = TextBubblePosition.Bottom,
            m_OnClose = OnStep3Complete
        };
        MonoSingleton<BubbleScreenManager>.Instance.ShowTextBubble(CreationInfo);
    }

    void OnStep3Complete(BubbleScreenManager.TextBubbleInfo info)
    {
        info.m_OnClose -= this.OnStep3Complete;

        this.Complete();

    }

    private void Complete()
    {
        BackButtonManager.RemoveBackButtonBlocker(this);
        // Listeners are told before the flag is set. The tutorial event is sent only while the
        // flag is still false.
        m_OnFTUEOverDel((FTUE)this);
        // only send the tuto event when the tuto is done the first time
        if(! m_IsCompleted)
        {
            SendEvent();
        }
        m_IsCompleted = true;
        // Saving at once stores the completed flag without waiting for another save.
        MonoSingleton<FTUEManager>.Instance.Save();
    }

    #endregion
}

/*
 * Keeps the player's daily quest rotation and turns gameplay events (kills, flees, wave ends, boss
 * deaths, upgrades, perks, prestige and quest completions) into progress on timed quests and
 * active dailies. Init starts a coroutine that waits for versioning, registers with the save
 * system, resets and loads, picks the day's dailies, and then subscribes to upgrade, buff and perk
 * events as each of those managers becomes ready. Daily state lives in three lists: the pool
 * m_DailyQuests, the fixed m_PermanentDailyQuests, and m_ActiveDaily, which GetDailies fills from
 * the other two and Update refreshes when the day of year changes. Timed quests come from
 * AvailabilityManager.m_AllQuests. The save writes timed quests, then active dailies, then
 * permanent dailies, and the load reads them back in that same order.
 */
using UnityEngine;
using System.Collections.Generic;
using frima.common.patterns;
using com.garrarel.snowstorm.template;
using com.garrarel.mobs.module.quest.template;
using com.garrarel.mobs.module.eventmobs.template;
using System;
using frima.engine.logging;
using System.Linq;
using System.Collections;
using FrimaEngine;


[FrimaManager]
public class QuestManager : MonoSingleton<QuestManager>, ISavable
{
    /// <summary>
    /// Event template ids whose includedTemplates list quest template ids; FillDailyQuests reads
    /// the first group into the pool and ManageTemplates reads the second into the permanent list.
    /// </summary>
    public const string DAILY_GROUP_ID = "569578cc0063f540000000d9";
    public const string DAILY_PERMANENT_GROUP_ID = "56957cd6003ac00600000027";
	/// <summary>
	/// Number of pool dailies GetDailies tries to keep active on top of the permanent ones; with
	/// two permanent dailies pending, the active list targets 3 + 2 = 5 entries.
	/// </summary>
	public const int MAX_ACTIVE_QUESTS = 3;
    /// <summary>
    /// Returned by GetSaveVersion; OnLoadFromFile reads the daily sections only when the stored
    /// version is 1 or higher.
    /// </summary>
    public const int SAVE_VERSION = 1;

    #region Fields

    /// <summary>
    /// Compares quest types by enum value and hashes with the enum's own hash code.
    /// </summary>
    private class QuestEqualityComparer : IEqualityComparer<EQuestType>
    {
        public bool Equals(EQuestType aX, EQuestType aY)
        {
            return aX == aY;
        }

        public int GetHashCode(EQuestType aObj)
        {
            return aObj.GetHashCode();
        }
    }

    /// <summary>
    /// Used in OnWaveEnd as fled &lt;= (killed + fled) * ratio: 200 killed and 2 fled gives 2 &lt;=
    /// 2.02, which is perfect, while 3 fled gives 3 &lt;= 2.03, which is not.
    /// </summary>
    public float m_RatioForPerfectWave = 0.01f; // 1% allowed to run away and still be perfect

	/// <summary>
	/// Pool of dailies not yet picked; GetDailies removes a quest from here when it moves it into
	/// m_ActiveDaily.
	/// </summary>
	public List<Quest> m_DailyQuests = null;
    public List<Quest> m_PermanentDailyQuests = null;
    /// <summary>
    /// Dailies currently offered; permanent dailies are inserted at the front, and pool picks are
    /// appended.
    /// </summary>
    public List<Quest> m_ActiveDaily = null;
    
	/// <summary>
	/// Serves two checks in OnWaveEnd: the kill count that validates a perfect wave, and the
	/// kills-plus-fled total needed before KILL_MOBS_PCT quests are evaluated.
	/// </summary>
	public int m_MinMobsToKillForQuest = 10;
	
	/// <summary>
	/// Set only after the save is loaded and GetDailies has run, so Initialized reports false
	/// during the earlier frames of the startup coroutine.
	/// </summary>
	private bool m_Initialized = false;

	public MobsEvent< Quest > OnQuestCollectedEvent;
	public FrimaEvent< Quest > OnQuestStartedEvent;
	public FrimaEvent< Quest > OnQuestCanceledEvent;
	
	public MobsEvent< bool > OnWaveEndedEvent;

    // Ratio to get the value of the quest reward in juice (soft currency)
    public float m_RatioHC_To_Juice_Reward = 6f;
    public float m_RatioPrestige_To_Juice_Reward = 2f;

	/// <summary>
	/// Invoked only in the day-changed branch of GetDailies, not when a same-day refill adds
	/// quests.
	/// </summary>
	public MobsEvent m_OnDailiesChanged;
	
	/// <summary>
	/// Saved and loaded, and cleared by CleanDataForAppVersionUpgrade.
	/// </summary>
	private DateTime m_LastCompletionTime = new DateTime();
	/// <summary>
	/// Time GetDailies last ran; only its DayOfYear is compared with DateTime.Now, and the year is
	/// not part of that comparison.
	/// </summary>
	private DateTime m_LastBeginingTime = new DateTime();
	
	// the following variable are used for "watching" purposes only
	private int m_AmountFled = 0;
	/// <summary>
	/// These counters are cleared by OnWaveStart and raised in OnMobDied only for kills whose
	/// source restriction is not NONE.
	/// </summary>
	private int m_AmountKilled = 0;
    private int m_AmountKilledByFinger = 0;
    private int m_AmountKilledByMonster = 0;
    /// <summary>
    /// True when the last OnMobDied call had a source other than NONE.
    /// </summary>
    public bool m_LastMobDiedFromUs = false;
    /// <summary>
    /// Raised by OnQuestComplete, reported by SendQuestsEvent, and zeroed on a day change; it is
    /// also persisted.
    /// </summary>
    private int m_QuestsDoneToday = 0;
	#endregion

	/// <summary>
	/// The coroutine is started by name, so the setup below finishes over several frames rather
	/// than inside Init.
	/// </summary>
	protected override void Init()
	{
        StartCoroutine("WaitForVersioningManagerReady");
    } // awake

    IEnumerator WaitForVersioningManagerReady()
    {
        while (!VersioningManager.Instance.Initialized)
        {
            yield return null;
        }

        // The load below appends to m_ActiveDaily and matches against m_PermanentDailyQuests,
        // lists that ManageTemplates (called from OnResetData) allocates, so they must exist
        // before Load runs.
        SaveManager.Instance.Register(this, ApplicationConfig.ManagerId.QuestManager.ToString(), this);
        SaveManager.Instance.Reset(this);
        SaveManager.Instance.Load(this);

        // Runs after the load so the saved m_LastBeginingTime decides whether the loaded dailies
        // are kept or a new day's set is drawn.
        GetDailies();

        m_Initialized = true;

        // wait for upgrade manager
        while (!UpgradeManager.IsInstantiated || !UpgradeManager.Instance.Initialized)
        {
            yield return null;
        }
        UpgradeManager.Instance.OnObjectUpgraded += UpgradeManager_OnUpgrade;

        // wait for artefact manager
        while (!BuffManager.IsInstantiated || !BuffManager.Instance.Initialized)
        {
            yield return null;
        }
        BuffManager.Instance.OnBuffUpgraded += BuffManager_ArtefactUpgrade;

        // wait for talent manager
        while (!PerkManager.IsInstantiated || !PerkManager.Instance.Initialized)
        {
            yield return null;
        }
        PerkManager.Instance.m_OnPerkActivate.Register(PerkManager_OnPerkActivate, this);
    }


	#region event catching

	protected void OnDestroy()
	{
        UpgradeManager.Instance.OnObjectUpgraded -= UpgradeManager_OnUpgrade;
        BuffManager.Instance.OnBuffUpgraded -= BuffManager_ArtefactUpgrade;
        if (PerkManager.IsInstantiated)
        {
            PerkManager.Instance.m_OnPerkActivate.Unregister(PerkManager_OnPerkActivate);
        }
        if (SaveManager.IsInstantiated)
        {
            SaveManager.Instance.Unregister(this);
        }
        base.OnDestroy();
    }
    #endregion


    #region ISavable interface methods
    public bool Initialized
    {
        get { return m_Initialized; }
    }
    
    /// <summary>
    /// No cloud data is written; quest state is persisted only through OnSaveToFile.
    /// </summary>
    public void OnSaveToCloud( string a_GuidSave )
    {
    }

    public string OnLoadToCloud( )
    {
        string lContent = string.Empty;
        return lContent;
    }
    
    /// <summary>
    /// Layout: completion time, then the count and records of every quest in m_AllQuests, then the
    /// beginning time, the count and records of active dailies, the count and records of permanent
    /// dailies, and finally m_QuestsDoneToday. Each record holds an id, a progression int, a seen
    /// flag, and the last completion as Int64 seconds.
    /// </summary>
    public void OnSaveToFile(System.IO.BinaryWriter aBinWriter)
    {
        aBinWriter.Write(m_LastCompletionTime.ToBinary());

        List<Quest> lQuests = AvailabilityManager.Instance.m_AllQuests.Values.ToList();

        aBinWriter.Write(lQuests.Count);
        foreach (Quest aQuest in lQuests)
        {
            aBinWriter.Write(aQuest.m_Template.Id);
            aBinWriter.Write(aQuest.m_CurrentProgression);
            aBinWriter.Write(aQuest.WasSeen());
            // Whole seconds since the 1970 epoch, rounded by Convert.ToInt64; OnLoadFromFile
            // multiplies the value by 1000 before converting it back through DateTimeUtil.
            Int64 retval = Convert.ToInt64((aQuest.m_LastCompleted - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds);
            aBinWriter.Write(retval);
        }

        aBinWriter.Write(m_LastBeginingTime.ToBinary());


        lQuests = m_ActiveDaily;

        aBinWriter.Write(lQuests.Count);
        foreach (Quest aQuest in lQuests)
        {
            aBinWriter.Write(aQuest.m_Template.Id);
            aBinWriter.Write(aQuest.m_CurrentProgression);
            aBinWriter.Write(aQuest.WasSeen());
            Int64 retval = Convert.ToInt64((aQuest.m_LastCompleted - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Local)).TotalSeconds);
            aBinWriter.Write(retval);
        }


        lQuests = m_PermanentDailyQuests;

        aBinWriter.Write(lQuests.Count);
        foreach (Quest aQuest in lQuests)
        {
            aBinWriter.Write(aQuest.m_Template.Id);
            aBinWriter.Write(aQuest.m_CurrentProgression);
            aBinWriter.Write(aQuest.WasSeen());
            Int64 retval = Convert.ToInt64((aQuest.m_LastCompleted - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Local)).TotalSeconds);
            aBinWriter.Write(retval);
        }


        aBinWriter.Write(m_QuestsDoneToday);
    }

    /// <summary>
    /// Records whose id no longer resolves are still read in full (int, bool, long), so the stream
    /// stays aligned for the next record.
    /// </summary>
    public void OnLoadFromFile(System.IO.BinaryReader aBinReader, int aVersion)
    {
        var lNumQuests = 0;
        // Stored times outside these bounds load as DateTime.MinValue rather than being converted.
        var lMinDate = DateTimeUtil.DateToMillisec(DateTime.MinValue, false);
        var lMaxDate = DateTimeUtil.DateToMillisec(DateTime.MaxValue, false);

        m_LastCompletionTime = DateTime.FromBinary(aBinReader.ReadInt64());

        lNumQuests = aBinReader.ReadInt32();

        for (int lIdx = 0; lIdx < lNumQuests; lIdx++)
        {
            var lId = aBinReader.ReadString();
            if (!string.IsNullOrEmpty(lId) && AvailabilityManager.Instance.m_AllQuests.ContainsKey(lId))
            
            {
                var lQ = AvailabilityManager.Instance.m_AllQuests[lId];
                if (lQ != null)
                {
                    lQ.m_CurrentProgression = aBinReader.ReadInt32();
                    var lSeen = aBinReader.ReadBoolean();
                    if (lSeen)
                    {
                        lQ.SeeQuest();
                    }
                    Int64 lTime = aBinReader.ReadInt64();
                    if (lTime < lMinDate || lTime > lMaxDate)
                    {
                        lQ.m_LastCompleted = DateTime.MinValue;
                    }
                    else
                    {
                        lQ.m_LastCompleted = DateTimeUtil.MillisecToDate(lTime * 1000, false);
                    }
                }
            }
            else
            {
                aBinReader.ReadInt32();
                aBinReader.ReadBoolean();
                aBinReader.ReadInt64();
            }
        }
        // Version 0 saves end after the timed section, so dailies are then rebuilt entirely by
        // GetDailies.
        if (aVersion >= 1)
        {

            m_LastBeginingTime = DateTime.FromBinary(aBinReader.ReadInt64());
            lNumQuests = aBinReader.ReadInt32();
            for (int lIdx = 0; lIdx < lNumQuests; lIdx++)
            {
                var lId = aBinReader.ReadString();
                // GetDaily searches the active, pool and permanent lists in that order; whichever
                // list holds the match, the quest is appended to m_ActiveDaily.
                var lQ = GetDaily(lId);
                if (!string.IsNullOrEmpty(lId) && lQ != null)
                {
                    lQ.m_CurrentProgression = aBinReader.ReadInt32();
                    m_ActiveDaily.Add(lQ);
                    var lSeen = aBinReader.ReadBoolean();
                    if (lSeen)
                    {
                        lQ.SeeQuest();
                    }
                    Int64 lTime = aBinReader.ReadInt64();
                    if (lTime < lMinDate || lTime > lMaxDate)
                    {
                        lQ.m_LastCompleted = DateTime.MinValue;
                    }
                    else
                    {
                        lQ.m_LastCompleted = DateTimeUtil.MillisecToDate(lTime * 1000, true);
                    }
                }
                else
                {
                    aBinReader.ReadInt32();
                    aBinReader.ReadBoolean();
                    aBinReader.ReadInt64();
                }
            }

            lNumQuests = aBinReader.ReadInt32();
            for (int lIdx = 0; lIdx < lNumQuests; lIdx++)
            {
                var lId = aBinReader.ReadString();
                // Permanent dailies are matched by template id against the instances
                // ManageTemplates created.
                if (!string.IsNullOrEmpty(lId) && m_PermanentDailyQuests != null && m_PermanentDailyQuests.Any(qst => qst.m_Template.Id == lId))
                {
                    var lQ = m_PermanentDailyQuests.Find(qst => qst.m_Template.Id == lId);
                    lQ.m_CurrentProgression = aBinReader.ReadInt32();
                    var lSeen = aBinReader.ReadBoolean();
                    if (lSeen)
                    {
                        lQ.SeeQuest();
                    }
                    Int64 lTime = aBinReader.ReadInt64();
                    if (lTime < lMinDate || lTime > lMaxDate)
                    {
                        lQ.m_LastCompleted = DateTime.MinValue;
                    }
                    else
                    {
                        lQ.m_LastCompleted = DateTimeUtil.MillisecToDate(lTime * 1000, true);
                    }
                }
                else
                {
                    aBinReader.ReadInt32();
                    aBinReader.ReadBoolean();
                    aBinReader.ReadInt64();
                }
            }
            m_QuestsDoneToday = aBinReader.ReadInt32();
        }


    }

    #endregion
    
    
	/// <summary>
	/// Replaces all three daily lists with new ones, so any earlier progress in them is dropped; it
	/// fills the pool first and then the permanent list with new Quest objects built from
	/// templates.
	/// </summary>
	private void ManageTemplates()
	{
        m_DailyQuests = new List<Quest>();
        m_PermanentDailyQuests = new List<Quest>();
        m_ActiveDaily = new List<Quest>();

        // Permanent Dailies
        EventTemplate lEvenTemp = Singleton<TemplateManager>.Instance.GetTemplate<EventTemplate>( DAILY_PERMANENT_GROUP_ID );
        QuestTemplate toAdd;

        FillDailyQuests();

        if (lEvenTemp != null)
        {
            lEvenTemp.includedTemplates.ForEach(delegate (string id)
            {
                toAdd = Singleton<TemplateManager>.Instance.GetTemplate<QuestTemplate>(id);
                if (toAdd != null)
                {
                   m_PermanentDailyQuests.Add(new Quest(toAdd));
                }
            });
        }
    }

    /// <summary>
    /// Adds pool quests only for template ids not already in the pool. Active dailies are not
    /// checked here, so an active quest's id can reappear in the pool; GetDailies' id check then
    /// keeps it from being added to the active list twice.
    /// </summary>
    void FillDailyQuests()
    {
        EventTemplate lEvenTemp = Singleton<TemplateManager>.Instance.GetTemplate<EventTemplate>( DAILY_GROUP_ID );
        QuestTemplate toAdd;

        if (lEvenTemp != null)
        {
            lEvenTemp.includedTemplates.ForEach(delegate (string id)
            {
                toAdd = Singleton<TemplateManager>.Instance.GetTemplate<QuestTemplate>(id);
                if (toAdd != null && !m_DailyQuests.Any(qst => qst.m_Template.Id == id))
                {
                    m_DailyQuests.Add(new Quest(toAdd));
                }
            });
        }
    }

    /// <summary>
    /// Zeroes the daily counter and rebuilds every daily list from templates.
    /// </summary>
    public void OnResetData()
    {
        m_QuestsDoneToday = 0;
        ManageTemplates();
    }

    public int GetSaveVersion()
    {
        return SAVE_VERSION;
    }

	
	public bool ReachedObjective( Quest aQuest )
	{
		return aQuest.ReachedObjective();
    }
	
	public bool IsQuestActive( Quest aQuest )
	{
		return AvailabilityManager.Instance.IsActive( aQuest.m_Template.Id );
    }

	/// <summary>
	/// An objective of 0 never counts as complete; progression 5 against objective 5 does.
	/// </summary>
	public bool IsQuestComplete(Quest aQuest)
	{
		return ( aQuest.m_CurrentProgression >= aQuest.m_Objective ) && ( aQuest.m_Objective > 0 );
	}

    /// <summary>
    /// For dailies, the collected quest is removed from the active and pool lists, and GetDailies
    /// then tops the active list back up. An incomplete quest only logs an error.
    /// </summary>
    public void CollectQuest(Quest aQuest, bool aDaily = false)
    {
        if (IsQuestComplete(aQuest))
        {
            aQuest.CollectReward(aDaily);

            OnQuestCollectedEvent.Invoke( aQuest );
            
		    if( aDaily )
		    {
                ClearCompletedQuests( aQuest );
			    GetDailies();
		    }
        }
        else
        {
            Log.Error(ApplicationConfig.AppLogKey.QuestManager_LogKey, "Trying to complete a quest when it didn't reach its objective !");
        }
    }

	/// <summary>
	/// With aAlsoClaimable false, only dailies short of their objective are reset, and claimable
	/// ones are kept. Afterwards, every active quest not at its objective is removed, including
	/// permanent ones, which GetDailies reinserts.
	/// </summary>
	private void ResetAllDailyProgression( bool aAlsoClaimable = true )
	{
        if (m_ActiveDaily != null)
        {
            m_ActiveDaily.ForEach(delegate(Quest qst)
            {
                if (aAlsoClaimable || !qst.ReachedObjective())
                {
                    qst.ResetSeen();
                    qst.ResetProgression();
                }
            }
                );
            m_ActiveDaily.RemoveAll(qst => !qst.ReachedObjective());
        }

        // Second pass: any pool quest that passes the same claimable test is taken out of
        // m_ActiveDaily.
        if (m_DailyQuests != null)
        {
            m_DailyQuests.ForEach(qst =>
            {
                if (aAlsoClaimable || !qst.ReachedObjective())
                {
                    if (m_ActiveDaily.Contains(qst))
                    {
                        m_ActiveDaily.Remove(qst);
                    }
                }
            });
        }
    }
	
	/// <summary>
	/// Day changed: report analytics, reset unfinished dailies, refill the pool, reinsert permanent
	/// dailies, then draw random pool quests. Same day: reinsert permanent dailies and top up to
	/// MAX_ACTIVE_QUESTS plus the active permanent count. safetyBreaker caps each loop at 100
	/// draws, because repeated random picks of ids already active add nothing.
	/// </summary>
	private void GetDailies()
	{
        int lTempDayOfYear = m_LastBeginingTime.DayOfYear;
        if (lTempDayOfYear != DateTime.Now.DayOfYear)
        { // Reset dailies when the day changed since the last time they were picked
            SendQuestsEvent();

            m_QuestsDoneToday = 0;
            ResetAllDailyProgression( false ); // Reset all daily that are not claimable, but the ones claimable are kept
            FillDailyQuests(); // Be sure that we have all of the dailies in the queue
            m_LastBeginingTime = DateTime.Now;

			if( m_ActiveDaily == null )
				m_ActiveDaily = new List<Quest>();
			
            m_PermanentDailyQuests.ForEach(qst =>
                                        {
                                            // A permanent daily returns when its last completion
                                            // fell on a different day of year than today and it is
                                            // not already active.
                                            if (qst.m_LastCompleted.DayOfYear != DateTime.Now.DayOfYear && !m_ActiveDaily.Contains(qst))
                                            {
                                                m_ActiveDaily.Insert(0, qst);
                                            }
                                        });
            int safetyBreaker = 0;
            // The target counts every permanent daily, including those skipped above; with 2
            // permanents, one completed today, and 1 kept claimable, the active list holds 2 and
            // the loop draws 3 pool quests to reach 5.
            while( m_ActiveDaily.Count < MAX_ACTIVE_QUESTS + m_PermanentDailyQuests.Count && safetyBreaker < 100 && m_DailyQuests.Count > 0 )
				{
                safetyBreaker++;
					// Random.Range with int arguments excludes the maximum, so the index stays
					// inside the pool.
					Quest toAdd = m_DailyQuests[ UnityEngine.Random.Range( 0, m_DailyQuests.Count ) ];			// Pick a random daily in the daily pool
					if( !m_ActiveDaily.Any(qst => qst.m_Template.Id == toAdd.m_Template.Id ) )
					{
						m_ActiveDaily.Add( toAdd );                                                                                 // Add it
						m_DailyQuests.Remove( toAdd );
					}
				}
			
			m_OnDailiesChanged.Invoke();
        }
        else
        {
            m_LastBeginingTime = DateTime.Now;

            int safetyBreaker = 0;
            int permanentDailiesActive = 0;
            m_PermanentDailyQuests.ForEach(qst =>
                                        {
                                            if (qst.m_LastCompleted.DayOfYear != DateTime.Now.DayOfYear && !m_ActiveDaily.Contains(qst))
                                            {
                                                m_ActiveDaily.Insert(0, qst);
                                            }
                                            if (m_ActiveDaily.Contains(qst))
                                            {
                                                permanentDailiesActive++;
                                            }
                                        });

            // Refills the pool if collecting or loading has emptied it, so the top-up loop has
            // candidates.
            if (m_DailyQuests.Count <= 0)
            {
                FillDailyQuests(); // We might have loaded data on the go, lets have to be sure we do have our dailies
            }
            
            while ( m_ActiveDaily.Count < MAX_ACTIVE_QUESTS + permanentDailiesActive && safetyBreaker < 100 && m_DailyQuests.Count > 0 )
            { // we complete the active daily quests with new ones when we complete some
                Quest toAdd = m_DailyQuests[UnityEngine.Random.Range(0, m_DailyQuests.Count)];

                if (!m_ActiveDaily.Any(qst => qst.m_Template.Id == toAdd.m_Template.Id))
                {
                    m_ActiveDaily.Add(toAdd);
                    m_DailyQuests.Remove(toAdd);
                }
                ++safetyBreaker;
                // Refilling inside the loop lets it keep drawing after it has moved the whole pool
                // into the active list.
                if (m_DailyQuests.Count <= 0)
                {
                    FillDailyQuests(); // We might have loaded data on the go, lets have to be sure we do have our dailies
                }
            }
        }
    }
	
	/// <summary>
	/// A null argument does nothing; otherwise the quest is removed from both the active list and
	/// the pool.
	/// </summary>
	private void ClearCompletedQuests(Quest aQuest = null)
	{
		if(aQuest != null)
		{
			if( m_ActiveDaily.Contains( aQuest ) )
			{
				m_ActiveDaily.Remove( aQuest );
			}
			
			if( m_DailyQuests.Contains( aQuest ) )
			{
				m_DailyQuests.Remove(aQuest);
			}
		}
	}
	public void CancelQuest(Quest aQuest)
	{
		aQuest.Cancel();
		OnQuestCanceledEvent.Invoke(aQuest);
	}

	
	
	/// <summary>
	/// Returns a new list on each call.
	/// </summary>
	private List<EQuestType> GetPossibleQuestType()
	{
		return new List<EQuestType> { EQuestType.KILL_MOB_NB, EQuestType.KILL_MOBS_PCT, EQuestType.BEAT_BOSS };
	}


	/// <summary>
	/// Checked every frame; GetDailies sets m_LastBeginingTime to now, so this branch runs once per
	/// day change. The quest section's refresh timestamp is reset only when the whole UI chain
	/// exists.
	/// </summary>
	public void Update()
	{
		if( m_LastBeginingTime.DayOfYear != DateTime.Now.DayOfYear )
		{
            if (FrimaEngine.MonoSingleton<GameManager>.IsInstantiated && FrimaEngine.MonoSingleton<GameManager>.Instance != null && FrimaEngine.MonoSingleton<GameManager>.Instance.m_UpgradeScreen != null && FrimaEngine.MonoSingleton<GameManager>.Instance.m_UpgradeScreen.m_QuestSection)
            {
                FrimaEngine.MonoSingleton<GameManager>.Instance.m_UpgradeScreen.m_QuestSection.ResetLastDisplayRefreshTimeStamp();
            }

			GetDailies();
		}
	}
	
	/// <summary>
	/// Returns MaxValue when the quest is dead or will never be active, the end time while it is
	/// active, and otherwise the upcoming start time.
	/// </summary>
	public DateTime TimeToChange(Quest aQuest)
	{
		ActivationInformation lActInfo = AvailabilityManager.Instance.GetInfos( aQuest.m_Template.Id );
		
		if( lActInfo.IsDead || ( !lActInfo.m_WillActivate && !lActInfo.m_Active ) )
		{
			return DateTime.MaxValue;
		}
		
		if( lActInfo.m_Active )
		{
			return lActInfo.m_End;
		}
		
		return lActInfo.m_Start;
    }
	
	

	// handy function to help to get active/complete quests, dailies active/complete
	
	public Quest GetDaily( string aId )
	{
		// Search order is active, then pool, then permanent; lists that are null are skipped, and
		// the result is null when no list has the id.
		Quest lQs = ( m_ActiveDaily == null ) ? null : m_ActiveDaily.Find( qst => qst.m_Template.Id == aId );
		lQs = ( lQs == null ) ? ( m_DailyQuests == null ) ? null : m_DailyQuests.Find( qst => qst.m_Template.Id == aId ) : lQs;
        lQs = (lQs == null) ? ( m_PermanentDailyQuests == null ) ? null : m_PermanentDailyQuests.Find(qst => qst.m_Template.Id == aId) : lQs;
        return lQs;
    }

    public bool IsDailyPerma(string aId)
    {
        // Matches by template id, whereas IsDailyPermaQuest matches by reference.
        return m_PermanentDailyQuests != null && m_PermanentDailyQuests.Any(qst => qst.m_Template.Id == aId);
    }

    public bool IsDailyQuest(Quest a_Quest)
    {
        // Permanent dailies sitting in m_ActiveDaily also return true here, which OnQuestComplete
        // uses for its category test.
        return m_DailyQuests.Contains(a_Quest) || m_ActiveDaily.Contains(a_Quest);
    }

    public bool IsDailyPermaQuest(Quest a_Quest)
    {
        foreach(Quest lQuest in m_PermanentDailyQuests)
        {
            // The object casts force a reference comparison, so only the exact instance from
            // m_PermanentDailyQuests matches.
            if ((object)lQuest == (object)a_Quest)
            {
                return true;
            }
        }
        return false;
    }

	public List<Quest> GetInProgressDaylies()
	{
		return m_ActiveDaily.FindAll( tTQ => !tTQ.ReachedObjective() );
	}

	public List<Quest> GetInProgressDayliesOrComplete()
	{
		// Claimable dailies come first, followed by those still in progress.
		return m_ActiveDaily.FindAll( tTQ => tTQ.ReachedObjective() == true ).Concat( m_ActiveDaily.FindAll( tTQ => !tTQ.ReachedObjective() ) ).ToList();
    }

	public List<Quest> GetInProgressQuests(List<Quest> aLst = null)
	{
		if( aLst == null)
		{
			aLst = AvailabilityManager.Instance.m_CurrentQuests;
		}
        // Excludes quests already finished and quests whose last completion is not earlier than
        // the current activation start, meaning they were completed within this window.
        return aLst.FindAll(tTQ => (!tTQ.ReachedObjective() && (tTQ.m_LastCompleted < AvailabilityManager.Instance.GetInfos(tTQ.m_Template.Id).m_Start))); 
    }
	
	public List<Quest> GetAllInProgress(List<Quest> aLst = null)
	{
		return GetInProgressQuests(aLst);
	}
	
	public List<Quest> GetAllInProgress(EQuestType aQuest, List<Quest> alstQ = null)
	{
		if(alstQ == null)
		{
			alstQ = GetAllInProgress();
		}
		
		if(alstQ == null)
		{
			return null;
		}
		
		// Filters the in-progress timed quests to one quest type; dailies are not included.
		return alstQ.FindAll(questData => questData.m_QuestType == aQuest);
	}
	
	public List<Quest> GetAllActiveOrCompleteTimedQuest()
	{
		// Completed quests across all timed quests, followed by the in-progress ones.
		return AvailabilityManager.Instance.m_AllQuests.Values.Where( qst => qst.ReachedObjective()).Concat( GetAllInProgress()).ToList();
	}
	
	public bool IsQuestActiveOrCompleted(Quest aQuest)
	{
		return ( aQuest.ReachedObjective() || GetInProgressQuests().Contains( aQuest ) || m_ActiveDaily.Contains( aQuest ) );
	}
	
	public bool HasUnseenQuest()
	{
        // Unseen timed quests or unseen active dailies.
        return GetAllInProgress().Any(tQuest => !tQuest.WasSeen()) || m_ActiveDaily.Any(tQuest => !tQuest.WasSeen());
    }
	
	public bool HasCompletedQuest()
	{
		return AvailabilityManager.Instance.m_AllQuests.Values.Any( tQuest => tQuest.ReachedObjective() ) || m_ActiveDaily.Any( tQuest => tQuest.ReachedObjective() );
	}
	
	public bool HasAnyNotif()
	{
		return HasUnseenQuest() || HasCompletedQuest();
	}


	// use this variable to calculate whether or not we are in a prefect wave
	public void OnWaveStart()
	{
		// Also called at the end of OnWaveEnd, so each wave starts from zero counts.
		m_AmountKilled = 0;
        m_AmountKilledByFinger = 0;
        m_AmountKilledByMonster = 0;
		m_AmountFled = 0;
        m_LastMobDiedFromUs = false;
	}

    // unlocking and upgrading a player or monsters
    private void UpgradeManager_OnUpgrade(ECurveId aCurve, int aInt = 1, bool aFromPrestige = true)
    {
        // Only upgrades not flagged as coming from prestige count toward LEVEL_UP quests.
        if (!aFromPrestige)
        {
            UpgradeManager_OnUpgradeOrUnlock(aCurve);
        }
    }

    private void UpgradeManager_OnUpgradeOrUnlock(ECurveId aCurve, int aInt = 1, bool aBool = true)
    {
        List<Quest> lQst = GetSpecialAndDailyActive(EQuestType.LEVEL_UP);
        if (lQst != null)
        {
            // Each quest gains 1 on an exact curve match, or when its curve is ALL_MONSTERS for
            // any monster curve, PRESTIGE for any artefact curve, or FINGER_POWERUP for any
            // power-up curve.
            lQst.FindAll(tQ => { return (aCurve == tQ.m_CurveId || (tQ.m_CurveId == ECurveId.ALL_MONSTERS && ECurveIdUtil.CurveIsMonster(aCurve))
                                        || (tQ.m_CurveId == ECurveId.PRESTIGE && ECurveIdUtil.CurveIsArtefact(aCurve))
                                        || (tQ.m_CurveId == ECurveId.FINGER_POWERUP && ECurveIdUtil.CurveIsPowerUp(aCurve)) );
                               }).ForEach(tQ => { tQ.Increment(1); });
        }
    }

    // Unlocking and upgrading an artefact
    private void BuffManager_ArtefactUpgrade()
    {
        List<Quest> lQst = GetSpecialAndDailyActive(EQuestType.LEVEL_UP);
        if (lQst != null)
        {
            // Every artefact upgrade adds 1 to LEVEL_UP quests on the PRESTIGE curve.
            lQst.FindAll(tQ => tQ.m_CurveId == ECurveId.PRESTIGE).ForEach(tQ => { tQ.Increment(1); });
        }
    }

    // Activating a perk
    private void PerkManager_OnPerkActivate(ECurveId aCurve)
    {
        // Only timed quests are searched here; dailies of type ACTIVATE are not incremented by
        // perks.
        List<Quest> lQst = GetAllInProgress(EQuestType.ACTIVATE);
        if (lQst != null)
        {
            lQst.FindAll(tQ => tQ.m_CurveId == aCurve).ForEach(tQ => { tQ.Increment(1); });
        }
    }



    // called when the wave ends, by the piece spawner
    public void OnWaveEnd( WaveInfos aInfos )
	{
        int lPctCompleted = 0;
        int lPctFinger = 0;
        int lPctMonster = 0;
        bool lValidAmountMobsSpawned = m_AmountKilled >= m_MinMobsToKillForQuest;
        // A wave is also valid with any kill at all, provided it is not a boss wave, not grinding,
        // and neither of the two named perks is active; for example, 4 kills in such a wave is
        // enough with a minimum of 10.
        lValidAmountMobsSpawned = lValidAmountMobsSpawned || (m_AmountKilled > 0 && !SpawnManager.Instance.IsInBossWave && !SpawnManager.Instance.IsGrinding
                                                             && !PerkManager.Instance.GetPerk("55b25d1d00c1b19d0000000e").IsActive() && !PerkManager.Instance.GetPerk("55b25d2d00c1b19d0000000f").IsActive());
        // A boss face never yields a perfect wave, whatever the kill ratio.
        bool lPerfect = (m_AmountFled <= (m_AmountKilled + m_AmountFled) * m_RatioForPerfectWave) && lValidAmountMobsSpawned && !aInfos.m_Face.m_IsBoss;
		
		if(lPerfect)
		{
			// display the fact that the user just did a perfect wave
			GameFeedbackManager.Instance.ShowPerfect();
			
		}
		
		OnWaveEndedEvent.Invoke( lPerfect );
		AnalyticsManager.Instance.IncrementWaveCount( lPerfect );
		
		if(m_AmountKilled + m_AmountFled >= m_MinMobsToKillForQuest)
		{
			// Integer percentages: 37 killed and 3 fled gives 3700 / 40 = 92, and 20 finger kills
			// gives 2000 / 40 = 50. The minimum check above keeps the divisor above zero as long
			// as the minimum is positive.
			lPctCompleted = m_AmountKilled * 100 / (m_AmountFled + m_AmountKilled);
            if (m_AmountKilledByFinger > 0)
            {
                lPctFinger = m_AmountKilledByFinger * 100 / (m_AmountFled + m_AmountKilled);
            }
            if (m_AmountKilledByMonster > 0)
            {
                lPctMonster = m_AmountKilledByMonster * 100 / (m_AmountFled + m_AmountKilled);
            }
            List<Quest> lQuests = GetAllInProgress(EQuestType.KILL_MOBS_PCT).Concat(GetInProgressDaylies().Where(qst => qst.m_QuestType == EQuestType.KILL_MOBS_PCT)).ToList();
		
			if(lQuests == null)
				return;
		
			// happens at the end of a wave, increment every one that needs it
			lQuests.ForEach(tQ => 
			{
				// Only the first matching branch applies. A consecutive quest that matches none of
				// them and is not finished loses its progress; for example, a FINGER_ONLY quest
				// needing 60 with a finger share of 50 resets.
				if(tQ.m_MinPct <= lPctCompleted && tQ.m_QuestRestriction == EQuestRestriction.NONE )
				{
					tQ.Increment();
				}
                else if(tQ.m_MinPct <= lPctFinger && tQ.m_QuestRestriction == EQuestRestriction.FINGER_ONLY)
				{
					tQ.Increment();
                }
                else if (tQ.m_MinPct <= lPctMonster && tQ.m_QuestRestriction == EQuestRestriction.MONSTERS_ONLY)
                {
                    tQ.Increment();
                }
                else if(tQ.m_Consecutive && !tQ.ReachedObjective() )
				{
					tQ.ResetProgression();
				}
			});
		}
		
		// Clears the counters for the next wave.
		OnWaveStart();
    }
	
	public void OnMobFled()
	{
		m_AmountFled++;
    }
	
	public void OnMobDied( EQuestRestriction aFromWhere , ECurveId aFromWhichMonster = ECurveId.INVALID_ALL)
	{
        // Kills from NONE return before any counting, so they affect neither the perfect-wave
        // ratio nor any quests.
        m_LastMobDiedFromUs = !(aFromWhere == EQuestRestriction.NONE);

		List<Quest> lQuests = GetAllInProgress(EQuestType.KILL_MOB_NB).Concat(GetInProgressDaylies().Where(qst => qst.m_QuestType == EQuestType.KILL_MOB_NB)).ToList();
		
		if(aFromWhere == EQuestRestriction.NONE)
		{
			return;
		}
        FrimaEngine.MonoSingleton<AchievementManagerMobs>.Instance.IncrementIntAchievement(EAchievement.MOBS_KILLED, 1);

        if (lQuests == null)
            return;

        m_AmountKilled++;
        if (aFromWhere == EQuestRestriction.FINGER_ONLY)
        {
            m_AmountKilledByFinger++;
        }
        if (aFromWhere == EQuestRestriction.MONSTERS_ONLY)
        {
            m_AmountKilledByMonster++;
        }
        // Quests with restriction NONE never gain here. FINGER_ONLY and ARMAGEDDON quests gain on
        // any kill from their own source. MONSTERS_ONLY quests need a matching or empty curve. The
        // two power-active restrictions need the power-up active and a kill from the matching
        // source.
        lQuests.ForEach(qst => 
		{
            bool lIsFromCurve = (qst.m_CurveId == aFromWhichMonster);
            bool lIsFromMonsterOnly = ( qst.m_QuestRestriction == EQuestRestriction.MONSTERS_ONLY &&  aFromWhere == EQuestRestriction.MONSTERS_ONLY );
            bool lIsEmptyQuestCurve = ( qst.m_CurveId == ECurveId.INVALID || qst.m_CurveId == ECurveId.INVALID_ALL);
            bool lIsFromFingerOnly = (qst.m_QuestRestriction == EQuestRestriction.FINGER_ONLY && aFromWhere == EQuestRestriction.FINGER_ONLY);
            
            bool lMissleOrBossMissleHitTargets = (qst.m_QuestRestriction == EQuestRestriction.ARMAGEDDON && aFromWhere == EQuestRestriction.ARMAGEDDON);

            bool lIsFromFingerActive = qst.m_QuestRestriction == EQuestRestriction.FINGER_POWER_ACTIVE && PowerUpsManager.Instance.IsPowerUpActive(EPowerUp.FINGER);
            bool lIsFromMonsterActive = qst.m_QuestRestriction == EQuestRestriction.MONSTER_POWER_ACTIVE && PowerUpsManager.Instance.IsPowerUpActive(EPowerUp.MONSTER);
            bool lOneShot = false;

            lOneShot = lOneShot || (lIsFromFingerActive && aFromWhere == EQuestRestriction.FINGER_ONLY);
            lOneShot = lOneShot || (lIsFromMonsterActive && aFromWhere == EQuestRestriction.MONSTERS_ONLY);
            lOneShot = lOneShot || (lIsFromMonsterOnly && (lIsFromCurve || lIsEmptyQuestCurve));
            lOneShot = lOneShot || lMissleOrBossMissleHitTargets;
            lOneShot = lOneShot || lIsFromFingerOnly;
            	
			if(lOneShot)
			{
				qst.Increment();
			}

		});
    }
	
	// called when a quest is completed
	public void OnQuestComplete(Quest aQuest = null)
	{
		// The daily counter rises before the null check, and a save follows every completion.
		List<Quest> lQuests = GetSpecialAndDailyActive();

        m_QuestsDoneToday += 1;
		
		if(lQuests == null)
			return;
		
		lQuests.ForEach(tQ =>
		{
			if(tQ.IsQuestCeption())
			{
                // Permanent dailies count only completions of quests found in the pool or active
                // list, and other quest-ception quests count only the rest; a null aQuest is
                // treated as non-daily.
                if ((IsDailyPermaQuest(tQ) && IsDailyQuest(aQuest)) || (!IsDailyPermaQuest(tQ) && !IsDailyQuest(aQuest))) // We increment only if a quest was completed in the same category
                {
                    tQ.Increment();
                    FrimaEngine.MonoSingleton<GameManager>.Instance.m_UpgradeScreen.m_QuestSection.OnQuestFullfilled(tQ);
                }
			}
        });

        SaveManager.Instance.Save(ApplicationConfig.ManagerId.QuestManager.ToString());
    }
	
	// called when the user prestige
	// any active prestige or daily prestige gets +1 progress
	public void PrestigeReset()
	{
		// With a ratio of 0.01, a fled count of 100 means the current wave is perfect only with at
		// least 9900 kills, until OnWaveStart clears it.
		m_AmountFled = 100;
		
        List<Quest> lQuests = GetSpecialAndDailyActive(EQuestType.PRESTIGE);
		
		if(lQuests == null)
			return;
		
		lQuests.ForEach(tQ =>
		{
			tQ.Increment();
		});
	}

    // For Cloud save purpose: resetting on game version upgrade before v1.1
    public void CleanDataForAppVersionUpgrade(ApplicationVersion a_StartingVersion, ApplicationVersion a_TargetVersion)
    {
        // Runs only when the target version is 1.1, and clears progress, seen state and completion
        // times on every timed quest.
        if (a_TargetVersion.IsVersion(1, 1))
        {
            m_LastCompletionTime = DateTime.MinValue;

            var lQuests = AvailabilityManager.Instance.m_AllQuests.Values.ToList();
            foreach (Quest lQuest in lQuests)
            {
                lQuest.ResetProgression();
                lQuest.ResetSeen();
                lQuest.m_LastCompleted = DateTime.MinValue;
            }
        }
    }

	public void OnBossDied()
	{
		List<Quest> lQuests = GetSpecialAndDailyActive(EQuestType.BEAT_BOSS);
		
		if(lQuests == null)
			return;
		
        // Boss quests advance only when the current planet number is beyond the last boss beaten.
        if (LevelManager.Instance.PlayerProgression.m_PlanetNumber > StarManager.Instance.LastBossBeaten)
        {
            lQuests.ForEach(tQ =>
            {
                tQ.Increment();
            });
        }
	}
	
	/// <summary>
	/// In-progress timed quests of the type, followed by unfinished active dailies of the same
	/// type.
	/// </summary>
	private List<Quest> GetSpecialAndDailyActive(EQuestType aType)
	{
		return GetAllInProgress(aType).Concat( GetInProgressDaylies().Where(qst => qst.m_QuestType == aType ) ).ToList();
	}

    private List<Quest> GetSpecialAndDailyActive()
    {
        return GetAllInProgress().Concat(GetInProgressDaylies()).ToList();
    }

    /// <summary>
    /// Sent before GetDailies zeroes m_QuestsDoneToday, so it reports the finished day's count.
    /// </summary>
    private void SendQuestsEvent()
    {
        Dictionary<string, object> lCustomFields = new Dictionary<string, object>();
        lCustomFields.Add(AnalyticsManager.Instance.PlayerPersonaID, AnalyticsManager.Instance.PlayerPersona);
        lCustomFields.Add(AnalyticsManager.Instance.SpenderPersonaID, AnalyticsManager.Instance.SpenderPersona);
        lCustomFields.Add("Quests_Done_Today", m_QuestsDoneToday);
        lCustomFields.Add("Total_Stars_Gained", AnalyticsManager.Instance.TotalQuestStars);
        ReportingUtil.SendEvent("Daily_Quests", lCustomFields, true);
    }

}

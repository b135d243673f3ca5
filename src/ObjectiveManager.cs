/*
 * Tracks the wave objective for the current face. InitManager subscribes to level, spawn and mob
 * events. Each wave start builds a fresh WaveInfos, and the mob callbacks update its kill, flee
 * and on-board counts. When a wave ends, the count of waves done rises and the wave's result is
 * kept in a per-face list. Once the required count is reached and no quit button is active, the
 * objective is marked complete and stars may be raised through StarManager. Stars are the minimum
 * over every kept wave and the current one, scored against ascending thresholds; a face level
 * change sends a summary to analytics, resets the counters and saves.
 */
using System;
using System.IO;
using System.Collections.Generic;
using frima.common.patterns;
using FrimaEngine;
using UnityEngine;

public class ObjectiveManager : AbstractManager<ObjectiveManager>, ISavable
{
    #region constants
    private const int SAVE_VERSION = 0;
    public const bool m_USE_JUICE_OBJECTIVE = false;
    #endregion

    #region members
    private bool m_Completed;
    private MobUnit m_CurrentJuiceQuantity; // juice got
    private MobUnit m_JuiceQuota; // juice to get
    public MobsEvent OnObjectiveCompleted;
    public MobsEvent OnObjectiveUpdated;
    public MobsEvent OnObjectiveReset;
    private int m_NbOfWaves = 0; //number of waves to do to complete the objective
    private int m_NbWavesDone = 0; //number of waves are done for the objective
    /// <summary>
    /// Counters of the wave in progress. Null when SpawnManager had no current wave config at the
    /// last SetWaveInfos, and the mob callbacks then ignore events.
    /// </summary>
    private WaveInfos m_WaveInfos = null;
    /// <summary>
    /// Results of waves already ended on this face, appended in OnWavesEnded and replaced by an
    /// empty list on reset; NbOfStars takes the minimum over them.
    /// </summary>
    private List<WaveInfos> m_RatioOfCompletionCurrentFace = null;
    /// <summary>
    /// Ascending fractions that the per-star checks compare against, filled in InitManager;
    /// RatioToLoseStar reads its Count directly, so it needs InitManager to have run.
    /// </summary>
    public List<float> m_RatioForStars = null;

    #endregion
    #region public properties
    //------------------------
    public int NbWavesDone
    {
        get { return m_NbWavesDone; }
    }

    public int NbOfWaves
    {
        get { return m_NbOfWaves; }
    }

    public int ObjectiveCompletionSur100
    {
        get
        {
            // Integer division truncates: 7 of 9 mobs killed gives 700 / 9 = 77. Returns 0 when
            // there is no wave or the wave has no mobs.
            return m_WaveInfos == null || m_WaveInfos.m_TotalMobs <= 0 ? 0 : m_WaveInfos.m_KilledMobs * 100 / m_WaveInfos.m_TotalMobs;
        }
    }

    /// <summary>
    /// Counts the thresholds met by 1 minus aInfos.RatioEscaped. With thresholds 0.5, 0.9 and 1.0,
    /// a RatioEscaped of 0.2 gives 0.8, which clears only 0.5, so 1 star. A RatioEscaped of 0 gives
    /// 1.0, which clears all three.
    /// </summary>
    public int PossibleStars(WaveInfos aInfos)
    {
        int l_Stars = 0;
        float l_Escaped = 1 - aInfos.RatioEscaped;

        if (m_RatioForStars != null)
        {
            for (int i = 0; i < m_RatioForStars.Count; i++)
            {
                if (l_Escaped >= m_RatioForStars[i])
                {
                    l_Stars++;
                }
            }
        }

        return l_Stars;
    }



    /// <summary>
    /// This function allows to save in the cloud
    /// </summary>
    public void OnSaveToCloud(string a_GuidSave)
    {
    }
    /// <summary>
    /// This function allows to load from the cloud
    /// </summary>
    public string OnLoadToCloud()
    {
        string l_CloudData = string.Empty;
        return l_CloudData;
    }

    public int NbOfStars
    {
        get
        {
            // Starts at a fixed cap of 3 and takes the minimum of PossibleStars over every kept
            // wave and the current wave, so one weak wave caps the face. For example, kept waves
            // worth 3 and 2 plus a current wave worth 3 give 2.
            int l_Stars = 3;

            if (m_RatioOfCompletionCurrentFace != null && m_RatioOfCompletionCurrentFace.Count > 0)
            {
                for (int i = 0; i < m_RatioOfCompletionCurrentFace.Count; i++)
                {
                    l_Stars = Mathf.Min(l_Stars, PossibleStars(m_RatioOfCompletionCurrentFace[i]));
                }
            }

            if (m_WaveInfos != null)
            {
                l_Stars = Mathf.Min(l_Stars, PossibleStars(m_WaveInfos));
            }
            else if(m_RatioOfCompletionCurrentFace == null || m_RatioOfCompletionCurrentFace.Count <= 0)
            {
                l_Stars = 0;
            }

            return l_Stars;
        }
    }

    /// <summary>
    /// Returns how far, from 0 to 1, the current wave's (total - fled) / total ratio sits between
    /// this star's threshold and the next one, using 1 as the bound above the last star. With no
    /// wave or no mobs the ratio stays 1. Example: thresholds 0.5 and 0.9, with 10 mobs of which 3
    /// fled, give 0.7, so star 0 returns (0.7 - 0.5) / 0.4 = 0.5.
    /// </summary>
    public float RatioToLoseStar(int aIndexStar)
    {
        if (aIndexStar < 0 || aIndexStar >= m_RatioForStars.Count)
            return 0;

        float RatioEscaped = 1.0f;
        if (m_WaveInfos != null && m_WaveInfos.m_TotalMobs > 0)
        {
            RatioEscaped = (float)(m_WaveInfos.m_TotalMobs - m_WaveInfos.m_FledMobs) / m_WaveInfos.m_TotalMobs;
        }

        float LevelMin = m_RatioForStars[aIndexStar];
        float LevelMax = 1;
        if (aIndexStar < m_RatioForStars.Count - 1)
            LevelMax = m_RatioForStars[aIndexStar + 1];

        // For the last star with threshold 1.0, LevelMax equals LevelMin, so the result is all or
        // nothing: 1 only when no mob fled.
        if (LevelMax <= LevelMin)
        {
            if (RatioEscaped >= LevelMax)
                return 1;
            else
                return 0;
        }
        else
        {
            return Mathf.Min(1, Mathf.Max(0, (RatioEscaped - LevelMin) / (LevelMax - LevelMin)));
        }
    }
    #endregion

    #region public methods
    protected override void Init()
    {
    }

    //-----------------------------
    void Start()
    {
        // Registers under the ObjectiveManager id so SaveManager can drive the save, load and
        // reset hooks below.
        MonoSingleton<SaveManager>.Instance.Register(this, ApplicationConfig.ManagerId.ObjectiveManager.ToString(), this);
    }

    public override void UpdateManager(float aDeltaTime)
    {
    }

    public MobUnit CurrentJuiceQuantity
    {
        get { return m_CurrentJuiceQuantity; }
    }

    // Get the total mobs of the current wave
    public int TotalMobsInCurrentWave
    {
        get {
            if(m_WaveInfos != null)
            {
                return m_WaveInfos.m_TotalMobs;
            }
            
            // -1 marks that no wave is tracked, which is distinct from a wave of 0 mobs.
            return -1;
        }
    }

    public MobUnit JuiceQuota
    {
        get { return m_JuiceQuota; }
    }

    public bool Completed
    {
        get { return m_Completed; }
    }

    public float CompletionPercent
    {
        get
        {
            // Juice collected divided by the quota, clamped to 0..1, read through the singleton
            // instance rather than this object's fields.
            return Mathf.Clamp01((float)(MonoSingleton<ObjectiveManager>.Instance.CurrentJuiceQuantity / MonoSingleton<ObjectiveManager>.Instance.JuiceQuota));
        }
    }
    //-----------------

    public override void InitManager() 
    {
        Initialized = true;

        //-----------------
        MonoSingleton<LevelManager>.Instance.OnFaceLevelChanged.Register(new Action(EndlessDataCenter_OnFaceLevelChanged), this);

        //-----------------
        if (!MonoSingleton<SaveManager>.Instance.Load(this))
        {
            MonoSingleton<SaveManager>.Instance.Reset(this);
        }

        // These must stay in ascending order: PossibleStars counts how many are met, and
        // RatioToLoseStar interpolates between neighbours.
        m_RatioForStars = new List<float>();
        m_RatioForStars.Add(0.5f);  //Perfecto
        m_RatioForStars.Add(0.9f);  //Super
        m_RatioForStars.Add(1.0f);  //Ultra

        // Starts the kept-wave list empty, replacing any list created during the load or reset
        // above.
        m_RatioOfCompletionCurrentFace = new List<WaveInfos>();
        // Wave start and end drive SetWaveInfos and the wave counting; mob creation, kills and
        // finishes feed the current wave's counters.
        MonoSingleton<SpawnManager>.Instance.OnWavesStarted.Register(new Action(this.OnWavesStarted), this);
        MonoSingleton<SpawnManager>.Instance.OnWavesEnded.Register(new Action(this.OnWavesEnded), this);
        MonoSingleton<MobManager>.Instance.MobCreated.Register(new Action<Mob>(OnMobSpawned), this);
        MonoSingleton<MobManager>.Instance.MobKilled.Register(new Action<EQuestRestriction, ECurveId>(OnMobKilled), this);
        MonoSingleton<MobManager>.Instance.MobFinished.Register(new Action<Mob>(OnMobFled), this);

        //Manager Ready
        DispatchManagerReady();
    }

    private void Save()
    {
        MonoSingleton<SaveManager>.Instance.Save(this);
    }
    //-----------------
    private void EndlessDataCenter_OnFaceLevelChanged()
    {
        ResetObjective();
    }

    //-----------------
    public void ResetObjective()
    {
        // Runs first, so the summary describes the face being left before its counters are
        // cleared.
        SendAnalytics();

        // The quota is read from the OBJECTIVE juice curve at the new face level.
        m_JuiceQuota = MonoSingleton<FormulaManager>.Instance.GetMobUnitValue(ECurveId.OBJECTIVE, ECurveProperty.JUICE, MonoSingleton<LevelManager>.Instance.FaceLevel);
        m_CurrentJuiceQuantity = (MobUnit)0;

        m_Completed = false;
        m_NbWavesDone = 0;
        m_RatioOfCompletionCurrentFace = new List<WaveInfos>();

        // Rebuilds the current wave and the required wave count for the new face before saving and
        // notifying listeners of both update and reset.
        SetWaveInfos();
        Save();
        OnObjectiveUpdated.Invoke();
        OnObjectiveReset.Invoke();
    }

    public void SendAnalytics()
    {
        //Sending AnalyticsEvent
        if (m_WaveInfos != null && m_RatioOfCompletionCurrentFace != null 
            && (m_RatioOfCompletionCurrentFace.Count > 0 || m_WaveInfos.m_KilledMobs > 0 || m_WaveInfos.m_FledMobs > 0))// Only report on valid game and not on incomplete ones on Replay for exemple
        {
            FaceEndObjective l_AnalyticsData = new FaceEndObjective();
            l_AnalyticsData.m_Face = MonoSingleton<LevelManager>.Instance.PlayerProgression;
            l_AnalyticsData.m_Stars = this.NbOfStars;
            l_AnalyticsData.m_TotalWaves = m_NbOfWaves;
            l_AnalyticsData.m_WavesDone = m_NbWavesDone;
            MonoSingleton<AnalyticsManager>.Instance.FinishedFace(l_AnalyticsData);
        }        
    }

    public void SetWaveInfos()
    {
        // A wave is tracked only when SpawnManager is instantiated, initialized and has a current
        // wave config.
        if (MonoSingleton<SpawnManager>.IsInstantiated && MonoSingleton<SpawnManager>.Instance.Initialized && MonoSingleton<SpawnManager>.Instance.CurrentWaveConfig != null)
        {
            m_WaveInfos = new WaveInfos();
            m_WaveInfos.m_TotalMobs = MonoSingleton<SpawnManager>.Instance.MobsInWave();
            m_WaveInfos.m_KilledMobs = 0;
            m_WaveInfos.m_FledMobs = 0;
            m_WaveInfos.m_OnBoardMobs = 0;
            m_WaveInfos.m_Face = MonoSingleton<LevelManager>.Instance.PlayerProgression;
            // The wave number is the count of waves finished so far, so the first wave on a face
            // is 0.
            m_WaveInfos.m_WaveNo = m_NbWavesDone;
        }
        else
        {
            m_WaveInfos = null;
        }

        PlayerProgression l_NewFace = MonoSingleton<LevelManager>.Instance.PlayerProgression;
        // The required wave count is recomputed on every call, even when no wave is tracked.
        m_NbOfWaves = GetWaveCountForFace(l_NewFace);
    }

    public int GetWaveCountForFace(PlayerProgression aLevel)
    {
        int l_ShiftingFactor = 0;

        if (MonoSingleton<StarManager>.Instance.FacesBought > 0)
        {
            l_ShiftingFactor = 1;
        }

        // The curve index is the planet number, plus 1 once any face is bought, minus the planets
        // bought. For example, planet 4 with faces bought and 2 planets bought reads index 1 + 4 -
        // 2 = 3.
        return MonoSingleton<FormulaManager>.Instance.GetIntValue(ECurveId.OBJECTIVE, ECurveProperty.DURATION, l_ShiftingFactor + aLevel.m_PlanetNumber - MonoSingleton<StarManager>.Instance.PlanetsBought);
    }

    public int GetRemainingMobCount()
    {
        if (m_WaveInfos == null)
            return 0;
        // Uses SpawnManager's live wave size rather than the stored total, minus the mobs already
        // fled or killed.
        return MonoSingleton<SpawnManager>.Instance.MobsInWave() - (m_WaveInfos.m_FledMobs + m_WaveInfos.m_KilledMobs);
    }

    //-----------------
    void OnWavesStarted()
    {
        this.SetWaveInfos();
    }
    void OnWavesEnded()
    {
        // Incremented before the completion check, so the wave that just ended counts toward the
        // required total.
        ++m_NbWavesDone;
        
        // Check for objective complete
        if (m_NbWavesDone >= m_NbOfWaves && !MonoSingleton<GameManager>.Instance.AnyQuitButton)
        {
            m_Completed = true;

            // Check for star increase
            if (MonoSingleton<StarManager>.Instance.GetStarsAt(m_WaveInfos.m_Face.ToFaceLevel()) < this.NbOfStars)
            {
                if (m_WaveInfos.m_TotalMobs >= 5) MonoSingleton<StarManager>.Instance.SetStars(m_WaveInfos.m_Face, this.NbOfStars);
                OnObjectiveCompleted.Invoke();
            }
        }

        // Keep this wave result
        m_RatioOfCompletionCurrentFace.Add(m_WaveInfos);


        // We don't need to update this if a mob kill us because the game is over. And so we don't deserve any stars
        if (!MonoSingleton<GameManager>.Instance.AnyQuitButton)
        {
            MonoSingleton<QuestManager>.Instance.OnWaveEnd(m_WaveInfos);
        }
    }

    void OnMobSpawned(Mob aMib)
    {
        if (m_WaveInfos != null)
        {
            m_WaveInfos.m_OnBoardMobs += 1;
        }
    }

    //-----------------
    void OnMobKilled(EQuestRestriction aSource, ECurveId aMonster)
    {
        if (m_WaveInfos != null)
        {
            m_WaveInfos.m_KilledMobs += 1;
            // A kill or a flee both take one from m_OnBoardMobs, so the count tracks mobs still
            // alive on the board.
            m_WaveInfos.m_OnBoardMobs -= 1;
        }
    }

    //-----------------
    void OnMobFled(Mob aMob)
    {
        if (m_WaveInfos != null)
        {
            m_WaveInfos.m_FledMobs += 1;
            m_WaveInfos.m_OnBoardMobs -= 1;
        }
    }

    public void OnSaveToFile(System.IO.BinaryWriter a_BinWriter)
    {
        // Order is completion flag, then each MobUnit as an int unit and a double value;
        // OnLoadFromFile reads the same order. Wave counters and kept results are not written.
        a_BinWriter.Write(m_Completed);
        a_BinWriter.Write(m_CurrentJuiceQuantity.Unit);
        a_BinWriter.Write(m_CurrentJuiceQuantity.Value);
        a_BinWriter.Write(m_JuiceQuota.Unit);
        a_BinWriter.Write(m_JuiceQuota.Value);
    }
    public void OnLoadFromFile(System.IO.BinaryReader a_BinReader, int a_Version)
    {
        m_Completed = a_BinReader.ReadBoolean();
        int l_Unit = a_BinReader.ReadInt32();
        double l_Quantity = a_BinReader.ReadDouble();
        m_CurrentJuiceQuantity = new MobUnit(l_Quantity, l_Unit);

        l_Unit = a_BinReader.ReadInt32();
        l_Quantity = a_BinReader.ReadDouble();
        m_JuiceQuota = new MobUnit(l_Quantity, l_Unit);
    }
    public void OnResetData()
    {
        // A save reset runs the full ResetObjective, including analytics, saving and both events.
        ResetObjective();
    }
    public int GetSaveVersion()
    {
        return SAVE_VERSION;
    }
    public void CleanDataForAppVersionUpgrade(ApplicationVersion a_StartingVersion, ApplicationVersion a_TargetVersion)
    {
        // Progress and quotas are zeroed only when the target version matches the one checked;
        // other upgrades keep the loaded data.
        if (a_TargetVersion.IsVersion(1, 1, 0, 0))
        {
            m_Completed = false;
            m_CurrentJuiceQuantity = (MobUnit)0;
            m_JuiceQuota = (MobUnit)0;
            m_NbWavesDone = 0;
            m_RatioOfCompletionCurrentFace = new List<WaveInfos>();
        }
    }
    public override void CleanupBeforeSceneClosure() 
    {
        if (MonoSingleton<LevelManager>.IsInstantiated)
        {
            // LevelManager is checked first because teardown order is not fixed; OnDestroy repeats
            // this unregister.
            MonoSingleton<LevelManager>.Instance.OnFaceLevelChanged.Unregister(new Action(EndlessDataCenter_OnFaceLevelChanged));
        }
    }

    protected void OnDestroy()
    {
        //Event
        if (MonoSingleton<LevelManager>.IsInstantiated)
        {
            MonoSingleton<LevelManager>.Instance.OnFaceLevelChanged.Unregister(new Action(EndlessDataCenter_OnFaceLevelChanged));
        }

        if (MonoSingleton<SaveManager>.IsInstantiated)
        {
            MonoSingleton<SaveManager>.Instance.Unregister(this);
        }

        base.OnDestroy();
    }

    public void AddJuice(MobUnit aToAdd)
    {
    }
    
    //--------------------
    private void SetAsCompleted()
    {
        // The guard keeps OnObjectiveCompleted from firing again until m_Completed is cleared.
        if (!m_Completed)
        {
            m_Completed = true;
            OnObjectiveCompleted.Invoke();
        }
    }
    #endregion
}

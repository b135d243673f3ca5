/*
 * Runs the level's wave cycle as a state machine that UpdateManager ticks each frame. StartWaves
 * picks a wave config through WaveSelectionManager, and the machine then steps through idle-game
 * processing, an optional interstitial ad, a stillframe and object spawning, before running mob
 * packets, a boss or a mega boss. A mob wave is split into groups of WavePacketData that are
 * processed in turn until every packet reports done and no mob is left; then the next group loads
 * or the run completes. DESTROY_OBJECTS either chains into the next wave of the objective or hands
 * a FaceEnd result to the face selector or to GameManager. Enter and exit handlers write shared
 * fields (current config, wave and packet indices, FaceStart, FaceEnd) that later states read, so
 * states must follow this order. Several transitions come from callbacks and coroutines rather
 * than from Update handlers.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using System.Linq;
using FrimaEngine;

public class SpawnManager : AbstractManager<SpawnManager>
{
    
    //============================================================//
    private const int SAVE_VERSION_INITIAL = 4;

    public const string CONFIG_PATH = "Configs/Levels";
    public const string BOSS_CONFIG_PATH = "Configs/BossLevels";
    public const string MEGA_BOSS_CONFIG_PATH = "Configs/MegaBossLevels";
    public const string TUTORIAL_PATH = "Configs/Level tutorial";
    public const string LEVEL_BACKUP = "Configs/Level backup";
    public const string LEVEL_TEST = "Configs/Level Test";

    /// <summary>
    /// SpawnBossEvent fires on entering SPAWNING_OBJECTS with a boss config. EnterBossWave and
    /// ExitBossWave bracket BOSS_WAVE, and m_BossFled and m_BossKilled fire from OnUpdateBoss. The
    /// mega boss pair brackets MEGA_BOSS_WAVE. OnWavesStarted fires from NextWave,
    /// OnEnterWaitingEvent on each packet group, OnFirstMobSpawned on entering MOB_WAVE, and
    /// OnWavesEnded and OnStateDestroyObjects during teardown.
    /// </summary>
    public MobsEvent SpawnBossEvent;
    public MobsEvent EnterBossWave;
    public MobsEvent ExitBossWave;
    public MobsEvent m_BossFled;
    public MobsEvent m_BossKilled;
    public MobsEvent EnterMegaBossWave;
    public MobsEvent ExitMegaBossWave;
    public MobsEvent OnWavesStarted;
    public MobsEvent OnEnterWaitingEvent;
    public MobsEvent OnWavesEnded;
    public MobsEvent OnStateSpawningObjects;
    public MobsEvent OnFirstMobSpawned;
    public MobsEvent OnStateDestroyObjects;

    /// <summary>
    /// Stages of the wave cycle. StateMachine stores the current stage as an int, so the checks
    /// below compare against (int)State or cast back to State.
    /// </summary>
    private enum State
    {
        DOING_NOTHING,
        SPAWNING_OBJECTS,
        WAITING_FOR_WAVE_START,
        WAITING_FOR_IDLE_GAME,
        WAITING_FOR_STILLFRAME,
        MOB_WAVE,
        BOSS_WAVE,
        MEGA_BOSS_WAVE,
        WAVES_COMPLETED,
        INTERSTITIAL_ADS,
        DESTROY_OBJECTS,
        FACE_SELECTOR
    };

    /// <summary>
    /// Config chosen by WaveSelectionManager for the wave being played. It stays null until the
    /// first NextWave, which is why IsInBossWave and IsInMegaBossWave treat null as false.
    /// </summary>
    private WaveConfig m_CurrentWaveConfig;

    private StateMachine m_SM;
    /// <summary>
    /// Runtime data for the packets of the current wave index only. NextWavePacket rebuilds it for
    /// each group and NextWave clears it.
    /// </summary>
    private List<WavePacketData> m_WavePacketDataList;
    /// <summary>
    /// Spawn points added through Register; GetSpawnPointBySpawnId searches this list.
    /// </summary>
    private List<SpawnPoint> m_SpawnPointList;

    /// <summary>
    /// Index into m_CurrentWaveConfig.m_Waves. It is -1 before the first group, and each
    /// NextWavePacket call moves it forward by one.
    /// </summary>
    private int m_WaveIndex = -1;
    /// <summary>
    /// Packet where OnUpdateMobWave resumes next frame after a packet asks to stop. It is 0 after
    /// each full pass.
    /// </summary>
    private int m_WavePacketIndex = -1;
    private int m_MegaBossLevel = 1;

    /// <summary>
    /// Snapshot from StartWaves. Every FaceEnd copies its progression and starting completion, so
    /// the exit handlers need StartWaves to have run first.
    /// </summary>
    private FaceStart m_FaceStart;
    /// <summary>
    /// Result of the last mob, boss or mega boss wave, built in the OnExit handlers and read by
    /// OnEnterFaceSelector.
    /// </summary>
    private FaceEnd m_FaceEnd;
    /// <summary>
    /// Seconds spent in WAITING_FOR_WAVE_START, compared with the wave's m_PauseXSecBeforeStart.
    /// </summary>
    private float m_PauseXSecBeforeStartTime;

    /// <summary>
    /// Must be true, together with being in a combat state, for CanOpenFaceSelector to report true.
    /// InitManager sets it back to true.
    /// </summary>
    public bool m_FTUEAllowsFaceSelector = true;
    protected override void Init()
    {
    }

    public bool IsGrinding
    {
        get { return false; }
        set { }
    }

    /// <summary>
    /// Returns false both before InitManager has created the state machine and in every state other
    /// than DOING_NOTHING.
    /// </summary>
    public bool IsDoingNothing()
    {
        if (m_SM != null)
        {
            return m_SM.CurrentState == (int)State.DOING_NOTHING;
        }
        return false;
    }

    /// <summary>
    /// Outcome of the current or last boss fight. It is cleared on entering BOSS_WAVE and read by
    /// OnExitBoss and by BossBeaten.
    /// </summary>
    private bool m_BossBeaten;
    private bool m_MegaBossBeaten;

    /// <summary>
    /// Static, so it counts StartWaves calls across instances until OnSessionChanged zeroes it. The
    /// interstitial check needs a value above 1.
    /// </summary>
    private static int m_WavesThisSession;

    //============================================================//
    public override void InitManager()
    {
        // Marks the manager initialized, prepares wave selection and both lists, subscribes to
        // upgrade and session events, then binds OnEnter, Update and OnExit handlers per state
        // before entering DOING_NOTHING. Register, StartWaves and the state handlers all use the
        // lists and m_SM created here, so this must run before any of them.
        Initialized = true;

        LoadWaveConfigs();

        //Select playable waves to make sure that configs are ready from the start
        MonoSingleton<WaveSelectionManager>.Instance.SelectPlayableWaves();
        
        //Init Spawn Def List
        m_SpawnPointList = new List<SpawnPoint>();

        // Removed again in OnDestroy so UpgradeManager keeps no handler pointing at a destroyed
        // manager.
        MonoSingleton<UpgradeManager>.Instance.OnUpgradeUnlocked += UpgradeManager_OnUpgradeUnlocked;

        MonoSingleton<AnalyticsManager>.Instance.m_SessionChanged.Register(OnSessionChanged, this);

        m_FTUEAllowsFaceSelector = true;

        //Create the Spawn's State Machine
        m_WavePacketDataList = new List<WavePacketData>();

        m_SM = new StateMachine();

        m_SM.AddState(State.DOING_NOTHING,
            StateMachine.TypeActionState.OnEnter, OnEnterDoingNothing);

        m_SM.AddState(State.WAITING_FOR_IDLE_GAME,
            StateMachine.TypeActionState.OnEnter, OnEnterWaitingForIdleGame);

        m_SM.AddState(State.INTERSTITIAL_ADS,
            StateMachine.TypeActionState.OnEnter, OnEnterInterstitialAds);

        m_SM.AddState(State.WAITING_FOR_STILLFRAME,
            StateMachine.TypeActionState.OnEnter, OnEnterWaitingForStillframe);
        // Stillframe, spawning, wave-start, combat, completed and destroy states poll in Update
        // because they wait on other systems; the idle-game and ad states move on through
        // callbacks instead.
        m_SM.AddState(State.WAITING_FOR_STILLFRAME,
            StateMachine.TypeActionState.Update, OnUpdateWaitingForStillframe);

        m_SM.AddState(State.SPAWNING_OBJECTS,
         StateMachine.TypeActionState.OnEnter, OnEnterSpawningObjects);
        m_SM.AddState(State.SPAWNING_OBJECTS,
         StateMachine.TypeActionState.Update, OnUpdateSpawningObjects);

        m_SM.AddState(State.WAITING_FOR_WAVE_START,
          StateMachine.TypeActionState.OnEnter, OnEnterWaitingForWaveStart);
        m_SM.AddState(State.WAITING_FOR_WAVE_START,
         StateMachine.TypeActionState.Update, OnUpdateWaitingForWaveStart);

        m_SM.AddState(State.MOB_WAVE,
            StateMachine.TypeActionState.OnEnter, OnEnterMobWave);
        m_SM.AddState(State.MOB_WAVE,
        StateMachine.TypeActionState.Update, OnUpdateMobWave);
        // Only the three combat states have OnExit handlers, and each one writes m_FaceEnd for the
        // face selector.
        m_SM.AddState(State.MOB_WAVE,
        StateMachine.TypeActionState.OnExit, OnExitMobWave);

        m_SM.AddState(State.BOSS_WAVE,
            StateMachine.TypeActionState.OnEnter, OnEnterBoss);
        m_SM.AddState(State.BOSS_WAVE,
        StateMachine.TypeActionState.Update, OnUpdateBoss);
        m_SM.AddState(State.BOSS_WAVE,
            StateMachine.TypeActionState.OnExit, OnExitBoss);

        m_SM.AddState(State.MEGA_BOSS_WAVE,
                      StateMachine.TypeActionState.OnEnter, OnEnterMegaBoss);
        m_SM.AddState(State.MEGA_BOSS_WAVE,
                      StateMachine.TypeActionState.Update, OnUpdateMegaBoss);
        m_SM.AddState(State.MEGA_BOSS_WAVE,
                      StateMachine.TypeActionState.OnExit, OnExitMegaBoss);

        m_SM.AddState(State.WAVES_COMPLETED,
            StateMachine.TypeActionState.OnEnter, OnEnterWavesCompleted);
        m_SM.AddState(State.WAVES_COMPLETED,
        StateMachine.TypeActionState.Update, OnUpdateWavesCompleted);

        m_SM.AddState(State.DESTROY_OBJECTS,
        StateMachine.TypeActionState.OnEnter, OnEnterDestroyObjects);
        m_SM.AddState(State.DESTROY_OBJECTS,
        StateMachine.TypeActionState.Update, OnUpdateDestroyObjects);

        m_SM.AddState(State.FACE_SELECTOR,
        StateMachine.TypeActionState.OnEnter, OnEnterFaceSelector);


        // Start idle: DOING_NOTHING has no Update handler, so nothing advances until StartWaves.
        m_SM.SetState(State.DOING_NOTHING);
    }

    public void PrestigeReset()
    {
        LoadWaveConfigs();
    }
    
    public void Save()
    {
    }

    private void OnSessionChanged()
    {
        // Zeroing the counter means the first wave of a new session never shows an interstitial,
        // since the ad check needs more than one wave this session.
        m_WavesThisSession = 0;
    }

    public override void CleanupBeforeSceneClosure()
    {
        // DOING_NOTHING binds only an empty OnEnter, so after this SMUpdate calls no polling
        // handler while the scene closes.
        m_SM.SetState(State.DOING_NOTHING);
    }

    //============================================================//
    private void LoadWaveConfigs()
    {
    }

    //============================================================//
    private void UpgradeManager_OnUpgradeUnlocked(ECurveId aCurveId)
    {
        // Only upgrades in the Monster section change which waves are playable. Other sections,
        // and curve ids with no config (null), are ignored.
        UpgradableConfig upgradeConfig = MonoSingleton<UpgradeManager>.Instance.GetUpgradeConfig(aCurveId);

        if (upgradeConfig != null && upgradeConfig.m_UpgradeSection == UpgradeScreen.UpgradeSection.Monster)
        {
            MonoSingleton<WaveSelectionManager>.Instance.SelectPlayableWaves(aCurveId);
        }
    }

    //============================================================//
    public void StartWaves(FaceStart aFaceStart)
    {
        // A fresh objective starts when the current one has no stars or is already completed;
        // otherwise play resumes at NbWavesDone.
        if (MonoSingleton<ObjectiveManager>.Instance.NbOfStars <= 0 || MonoSingleton<ObjectiveManager>.Instance.Completed)
        {
            MonoSingleton<ObjectiveManager>.Instance.ResetObjective();
        }

        // Counted before the ad check, so the second StartWaves of a session gives 2 and passes
        // the "> 1" test.
        m_WavesThisSession++;
        m_FaceStart = aFaceStart;

        WaveSelection waveSelection = new WaveSelection
        {
            m_CurrentWaveIndex = MonoSingleton<ObjectiveManager>.Instance.NbWavesDone,
            m_CurrentWaveConfig = m_CurrentWaveConfig,
            m_FaceStart = aFaceStart
        };
        // NextWave must come before the state change so the config exists when the stillframe and
        // spawning states read it.
        NextWave(waveSelection);
        m_SM.SetState(State.WAITING_FOR_IDLE_GAME);
    }

    //============================================================//
    private void NextWave(WaveSelection waveSelection)
    {        
        // Replaces the config; every later state reads m_CurrentWaveConfig, so a null result here
        // would break them.
        m_CurrentWaveConfig = MonoSingleton<WaveSelectionManager>.Instance.SelectWaveConfig(waveSelection);

        // Set to -1 so the first NextWavePacket, run from WAITING_FOR_WAVE_START, moves to wave 0.
        m_WaveIndex = -1;
        m_WavePacketDataList.Clear();

        OnWavesStarted.Invoke();
    }

    //============================================================//
    public void EndWaves()
    {
        // Ignored when already idle or tearing down, so repeated calls do not restart
        // DESTROY_OBJECTS.
        if (m_SM.CurrentState != (int)State.DOING_NOTHING && m_SM.CurrentState != (int)State.DESTROY_OBJECTS)
        {
            Save();
            m_SM.SetState(State.DESTROY_OBJECTS);
        }
    }

    //================================ METHODS FOR THE SPAWN'S SM ================================//
    private void OnEnterDoingNothing()
    {
    }

    //================================ METHODS FOR THE SPAWN'S SM ================================//
    private void OnEnterWaitingForIdleGame()
    {
        MonoSingleton<IdleGameManager>.Instance.TryToWarnCheater();
        // The machine stays in this state until ProcessIdleGame calls back OnIdleGameProcessed.
        MonoSingleton<IdleGameManager>.Instance.ProcessIdleGame(OnIdleGameProcessed);
    }
    private void OnIdleGameProcessed()
    {
        m_SM.SetState(State.INTERSTITIAL_ADS);
    }

    private void OnEnterInterstitialAds()
    {
        // An ad shows only outside the editor, for a player with no purchase, without the
        // IAP_DOUBLE_JUICE buff, with an interstitial ready and internet available, after more
        // than one wave this session and with MaxFaceLevel above 12. Every other case goes
        // straight on.
        if (!Application.isEditor && !MonoSingleton<IAPManager>.Instance.HasMadeTransaction)
        {
            if (!MonoSingleton<BuffManager>.Instance.IsBuffUnlocked(MonoSingleton<BuffManager>.Instance.GetBuff(ECurveId.IAP_DOUBLE_JUICE)) && MonoSingleton<FyberManager>.Instance.InterstitialAvailable && MonoSingleton<ServerManager>.Instance.InternetAvailable && m_WavesThisSession > 1 && MonoSingleton<AnalyticsManager>.Instance.MaxFaceLevel > 12)
            {
                // Subscribed only when an ad is really shown, so the ad's close event is what
                // continues the cycle.
                MonoSingleton<FyberManager>.Instance.m_InterstitialClosedEvent += OnInterstitialClosed;
                MonoSingleton<FyberManager>.Instance.DisplayInterstitialAds();
            }
            else
            {
                OnInterstitialClosed();
            }
        }
        else
        {
            OnInterstitialClosed();
        }
    }

    private void LogInterstitialConditions()
    {
        MonoSingleton<FyberManager>.Instance.IsUserEligibleForInterstitials();
    }

    private void OnInterstitialClosed()
    {
        // Removing a handler that is not subscribed does nothing in C#, so this one exit serves
        // both the ad path and the direct calls. It also keeps handlers from piling up across
        // waves.
        MonoSingleton<FyberManager>.Instance.m_InterstitialClosedEvent -= OnInterstitialClosed;
        
        m_SM.SetState(State.WAITING_FOR_STILLFRAME);
    }

    private void OnEnterWaitingForStillframe()
    {        
        // The stillframe is built from the config NextWave selected.
        MonoSingleton<StillframeManager>.Instance.ShowStillframe(m_CurrentWaveConfig);
    }

    private void OnUpdateWaitingForStillframe()
    {
        // Polled each frame; spawning starts on the first frame StillframeManager reports
        // inactive.
        if(!MonoSingleton<StillframeManager>.Instance.Active)
            m_SM.SetState(State.SPAWNING_OBJECTS);
    }

    private void CheckBossFTUE()
    {
        // Fired only for boss configs, once per entry into SPAWNING_OBJECTS.
        if (IsInBossWave)
        {
            SpawnBossEvent.Invoke();
        }
    }

    //============================================================//
    private void OnEnterSpawningObjects()
    {
        CheckBossFTUE();

        OnStateSpawningObjects.Invoke();

        // Must be cleared before StartCoroutine. With no pause and no objects, the coroutine can
        // finish synchronously and set the flag to true before StartCoroutine returns.
        m_AllObjectsAreInPipeline = false;

        StartCoroutine(SpawnInteractiveObjects() );

        MonoSingleton<GameManager>.Instance.m_GameUI.UpdateStage();
    }

    /// <summary>
    /// Set by SpawnInteractiveObjects after its last CreateObject; OnUpdateSpawningObjects waits
    /// for it.
    /// </summary>
    private bool m_AllObjectsAreInPipeline = false;

    //============================================================//
    private void OnUpdateSpawningObjects()
    {
        //Wait until all objects are in pipeline
        if (!m_AllObjectsAreInPipeline)
        {
            return;
        }
            
        // Every packet's spawn point must report CanSpawn; one that is not ready keeps the machine
        // here another frame. With no packets loaded, the loop passes.
        bool tAllSpawnerCanSpawn = true;

        //Wait until all objects are at the be spawning position (initial latency)
        for (int i = 0; i < m_WavePacketDataList.Count; i++)
        {
            if (!m_WavePacketDataList[i].m_SpawnPoint.CanSpawn())
            {
                tAllSpawnerCanSpawn = false;
                break;
            }
            
        }

        //Wait for getting all objects at their position
        if (tAllSpawnerCanSpawn && MonoSingleton<InterractiveObjectManager>.Instance.IsAllObjectTeleportAnimDone())
        {
            // Checked before the boss test, so a config flagged as both boss and mega boss runs as
            // a mega boss.
            if (IsInMegaBossWave)
            {
                m_SM.SetState(State.MEGA_BOSS_WAVE);
            }
            else if(!IsInBossWave)
            {
                // The new-monster tutorial check runs only on the regular mob path.
                CheckFtueNewMonster();
                m_SM.SetState(State.WAITING_FOR_WAVE_START);
            }
			else
			{
				m_SM.SetState(State.BOSS_WAVE);
			}
        }
    }

    private void CheckFtueNewMonster()
    {
        MonoSingleton<FTUEManager>.Instance.UpdateTutosToShow(MonoSingleton<InterractiveObjectManager>.Instance.GetInterractiveObjectTypePresent());
    }

    //============================================================//
    private void OnEnterWaitingForWaveStart()
    {
        // Frenzy and power-ups, paused in DESTROY_OBJECTS, resume for each new packet group.
        MonoSingleton<FrenzyManager>.Instance.ResumeFrenzy();
        MonoSingleton<PowerUpsManager>.Instance.ResumePowerUps();
        
        // Reset on every entry so each group's pause is measured from the moment the group loads.
        m_PauseXSecBeforeStartTime = 0.0f;

        // When no wave index remains, NextWavePacket itself switches to WAVES_COMPLETED. The lines
        // after it still run in that case.
        NextWavePacket();

       OnEnterWaitingEvent.Invoke();
        // Non-null while SetupMonsters runs; OnUpdateWaitingForWaveStart does not start the wave
        // until it is null again.
        m_WaitForSetup = StartCoroutine(SetupMonsters());
    }

    //============================================================//
    private void OnUpdateWaitingForWaveStart()
    {
        // Guards the index. After the last wave, m_WaveIndex equals the count and the timer no
        // longer runs.
        if (m_WaveIndex < m_CurrentWaveConfig.m_Waves.Count)
        {
            m_PauseXSecBeforeStartTime += Time.deltaTime;

            // Example: with m_PauseXSecBeforeStart 1.5 at 60 frames per second, the pause passes
            // after about 90 frames, and then the wave waits only for setup to finish.
            if (m_PauseXSecBeforeStartTime >= m_CurrentWaveConfig.m_Waves[m_WaveIndex].m_PauseXSecBeforeStart)
            {
                if(m_WaitForSetup == null)
                    m_SM.SetState(State.MOB_WAVE);
            }
        }
    }

    /// <summary>
    /// Calls OnEverythingInitialized on each object in the list returned by
    /// GetInterractiveObjectCopy, yielding a frame whenever an object's call returns true, so heavy
    /// setup is spread over frames.
    /// </summary>
    private System.Collections.IEnumerator SetupMonsters()
    {
        List<InterractiveObject> objects = MonoSingleton<InterractiveObjectManager>.Instance.GetInterractiveObjectCopy();
        for (int i = 0; i < objects.Count; i++)
        {
            bool shouldYield = objects[i].OnEverythingInitialized();

            if(shouldYield)
                yield return null;
        }
        // This final yield makes sure the coroutine never finishes inside StartCoroutine.
        // Otherwise the caller's assignment to m_WaitForSetup would come after this null and leave
        // a finished Coroutine stored.
        yield return null;
        m_WaitForSetup = null;
    }

    //============================================================//
    private void OnEnterMobWave()
    {      
        MonoSingleton<QuestManager>.Instance.OnWaveStart();

        OnFirstMobSpawned.Invoke();
        
        // Each wave starts its packet pass from the first packet.
        m_WavePacketIndex = 0;

		SetupUI();
    }

    //============================================================//
    private Coroutine m_WaitForSetup = null;
    /// <summary>
    /// Runs DoProcess on packets from the saved index onward. A packet returning false stops the
    /// pass and records its index, so the next frame resumes there. After the last packet the index
    /// goes back to 0. Example with 3 packets: packet 1 returns false, so the next frame starts at
    /// 1; if packets 1 and 2 then return true, the index ends at 0 and the end-of-wave checks can
    /// pass.
    /// </summary>
    private void OnUpdateMobWave()
    {
        // Let mobs in queue spawn
        for (var i = m_WavePacketIndex; i < m_WavePacketDataList.Count; i++)
        {
            m_WavePacketIndex = i;
            bool doContinue = m_WavePacketDataList[i].DoProcess();
            if (!doContinue)
            {
                return;
            }
            // Returning to 0 marks a full pass, which the end-of-wave check below relies on.
            if (m_WavePacketIndex == m_WavePacketDataList.Count - 1)
            {
                m_WavePacketIndex = 0;
            }
        }

        // A completed objective ends the run at once, even with packets left.
        if (MonoSingleton<ObjectiveManager>.Instance.Completed)
        {
            m_SM.SetState(State.WAVES_COMPLETED);
        }
        else if (m_WavePacketIndex == 0 && IsCurrentWaveDone() && MonoSingleton<MobManager>.Instance.GetMobCount() == 0)
        {
            // A wave ends only after a full pass (index back at 0), with every packet done and no
            // mob alive. WAITING_FOR_WAVE_START then loads the next group or completes.
            m_SM.SetState(State.WAITING_FOR_WAVE_START);
        }
    }

    private void OnExitMobWave()
    {
        // UI calls are skipped while the scene closes.
        if (!MonoSingleton<GameManager>.Instance.IsClosingScene)
        {
            MonoSingleton<GameManager>.Instance.m_GameUI.OnWaveEnd();
        }

        MonoSingleton<UpgradeManager>.Instance.IncrementMonsterTutorialIndex(m_CurrentWaveConfig);

        // Both star fields take the current NbOfStars, so the face selector treats PotentialStars
        // 0 as a failed mob wave.
        m_FaceEnd = new FaceEnd
        {
            m_BossWasKilled = false,
            m_WaveType = WaveType.MobWave,
            m_PlayerProgression = m_FaceStart.m_PlayerProgression,
            m_FaceCompletionAtStart = m_FaceStart.m_FaceCompletionAtStart,
            m_PotentialStars = MonoSingleton<ObjectiveManager>.Instance.NbOfStars,
            m_FaceCompletionAtEnd = MonoSingleton<ObjectiveManager>.Instance.NbOfStars,
        };

    }

    //============================================================//
    private void OnEnterBoss()
    {
        SetupUI();
        // Cleared on entry so only an actual kill in OnUpdateBoss can make it true.
        m_BossBeaten = false;
        MonoSingleton<FrenzyManager>.Instance.ResumeFrenzy();
        MonoSingleton<PowerUpsManager>.Instance.ResumePowerUps();
        m_WavePacketIndex = 0;

        EnterBossWave.Invoke();
    }

    //============================================================//
    private void OnUpdateBoss()
    {
        // Decides once per frame whether the boss fight is over. A removable boss whose time ran
        // out counts as fled, but only while the game is not paused and no cloud save is being
        // restored. A removable dead boss counts as killed. Until the boss is removable, an active
        // perk with this id kills it outright.
        bool shouldLeaveBossWave = false;
        BossMonster boss = MonoSingleton<InterractiveObjectManager>.Instance.GetActiveBossMonster();
        if (boss != null)
        {
            if (boss.CanBeRemoved)
            {
                if (boss.IsTimeOver)
                {
                    if (!MonoSingleton<GameManager>.Instance.IsGamePaused && !MonoSingleton<MainManager>.Instance.m_IsRestoringCloudSave)
                    {
                        shouldLeaveBossWave = true;
                        m_BossBeaten = false;
                        boss.ReportBossFight();

                        m_BossFled.Invoke();
                    }
                }
                else if (boss.IsDead)
                {
                    shouldLeaveBossWave = true;
                    m_BossBeaten = true;

                    boss.ReportBossFight();
                    m_BossKilled.Invoke();
                }                
            }
            else
            {
                if (MonoSingleton<PerkManager>.Instance.IsPerkOperational("55b25d2d00c1b19d0000000f"))
                {
                    if (MonoSingleton<PerkManager>.Instance.GetPerk("55b25d2d00c1b19d0000000f").IsActive())
                    {
                        boss.Kill();
                    }
                }
            }
        }
        // No transition happens during prestige. GameManager learns the result before the move to
        // DESTROY_OBJECTS.
        if(shouldLeaveBossWave && !MonoSingleton<PrestigeManager>.Instance.isDoingPrestige)
        {
            MonoSingleton<GameManager>.Instance.OnBossEnded(m_BossBeaten);
            m_SM.SetState(State.DESTROY_OBJECTS);
        }
    }

    public bool BossBeaten
    {
        get { return m_BossBeaten; }
    }

    public bool MegaBossBeaten
    {
        get { return m_MegaBossBeaten; }
    }

    /// <summary>
    /// Choice-button handler: it records a loss and jumps straight to teardown.
    /// </summary>
    private void OnFightBossEvent()
    {
        StopCoroutine("SpawnInteractiveObjects");

        MonoSingleton<GameManager>.Instance.m_GameUI.OnChoiceButtonClickEvent -= OnFightBossEvent;

        m_BossBeaten = false;

        m_SM.SetState(State.DESTROY_OBJECTS);
    }

    private void OnFleeBossEvent()
    {
        // Fleeing ends the fight as a loss; WAVES_COMPLETED then clears the remaining mobs before
        // teardown.
        m_BossBeaten = false;
        m_SM.SetState(State.WAVES_COMPLETED);
    }

    //============================================================//
    private void OnExitBoss()
    {
        // Unsubscribes the flee handler that SetupUI added for the boss HUD.
        MonoSingleton<GameManager>.Instance.m_GameUI.OnChoiceButtonClickEvent -= OnFleeBossEvent;

        if (!MonoSingleton<GameManager>.Instance.IsClosingScene)
        {
            MonoSingleton<GameManager>.Instance.m_GameUI.SetBossUI(false);
        }

        ExitBossWave.Invoke();

        // Boss results carry no stars; only m_BossWasKilled decides the face selector branch.
        m_FaceEnd = new FaceEnd
        {
            m_BossWasKilled = m_BossBeaten,
            m_WaveType = WaveType.BossWave,
            m_PlayerProgression = m_FaceStart.m_PlayerProgression,
            m_FaceCompletionAtStart = m_FaceStart.m_FaceCompletionAtStart,
            m_PotentialStars = 0,
            m_FaceCompletionAtEnd = 0,
        };
    }

    //============================================================//
    public int MegaBossLevel
    {
        get { return m_MegaBossLevel; }
        set { m_MegaBossLevel = value; }
    }

    private void OnEnterMegaBoss()
    {
        SetupUI();
        // Cleared on entry; the field is set only when OnUpdateMegaBoss leaves the wave.
        m_MegaBossBeaten = false;
        MonoSingleton<FrenzyManager>.Instance.ResumeFrenzy();
        MonoSingleton<PowerUpsManager>.Instance.ResumePowerUps();
        m_WavePacketIndex = 0;

        EnterMegaBossWave.Invoke();
    }

    private void OnUpdateMegaBoss()
    {
        // Same removal rules as the boss, but reading the first MEGA_BOSS_MONSTER object, and
        // without the pause, cloud-save or perk checks. With no such object, nothing happens this
        // frame.
        bool tShouldLeaveMegaBossWave = false;
        bool tMegaBossBeaten = false;

        List<InterractiveObject> tMegaBossList = MonoSingleton<InterractiveObjectManager>.Instance.GetInterractiveObjectByType(EInterractiveObject.MEGA_BOSS_MONSTER);
        if (tMegaBossList.Count > 0)
        {
            MegaBossMonster tMegaBoss = tMegaBossList[0] as MegaBossMonster;
            if (tMegaBoss.CanBeRemoved)
            {
                if (tMegaBoss.IsTimeOver)
                {
                    tShouldLeaveMegaBossWave = true;
                }
                else if (tMegaBoss.IsDead)
                {
                    tShouldLeaveMegaBossWave = true;
                    tMegaBossBeaten = true;
                }

            }
            if (tShouldLeaveMegaBossWave && !MonoSingleton<PrestigeManager>.Instance.isDoingPrestige)
            {
                // Stored before OnExitMegaBoss runs, so the FaceEnd built there sees the result.
                m_MegaBossBeaten = tMegaBossBeaten;
                MonoSingleton<GameManager>.Instance.OnMegaBossEnded(tMegaBossBeaten);
                m_SM.SetState(State.DESTROY_OBJECTS);
            }
        }
    }

    private void OnExitMegaBoss()
    {
        MonoSingleton<GameManager>.Instance.m_GameUI.OnChoiceButtonClickEvent -= OnFleeBossEvent;

        if (!MonoSingleton<GameManager>.Instance.IsClosingScene)
        {
            MonoSingleton<GameManager>.Instance.m_GameUI.SetBossUI(false);
        }

        ExitMegaBossWave.Invoke();

        // Like the boss result, with no stars and the kill flag taken from m_MegaBossBeaten.
        m_FaceEnd = new FaceEnd
        {
            m_BossWasKilled = m_MegaBossBeaten,
            m_WaveType = WaveType.MegaBossWave,
            m_PlayerProgression = m_FaceStart.m_PlayerProgression,
            m_FaceCompletionAtStart = m_FaceStart.m_FaceCompletionAtStart,
            m_PotentialStars = 0,
            m_FaceCompletionAtEnd = 0,
        };
    }

    //============================================================//
    private void OnEnterWavesCompleted()
    {
        // Saves the QuestManager data under its manager id once the waves are complete.
        MonoSingleton<SaveManager>.Instance.Save(ApplicationConfig.ManagerId.QuestManager.ToString());
    }

    //============================================================//
    private void OnUpdateWavesCompleted()
    {
        // Asks MobManager to kill 3 random mobs each frame, so a leftover crowd is cleared over
        // several frames rather than in one.
        MonoSingleton<MobManager>.Instance.KillXRandomMob(3);
        if (MonoSingleton<MobManager>.Instance.GetMobCount() == 0)
        {
            m_SM.SetState(State.DESTROY_OBJECTS);            
        }
    }
    
    //============================================================//
    private bool CanDoDestroyObjects
    {
        get
        {
            // Teardown waits while GameFeedbackManager reports itself busy.
            return !MonoSingleton<GameFeedbackManager>.Instance.IsBusy;
        }
    }

    //============================================================//
    private void OnEnterDestroyObjects()
    {
        OnWavesEnded.Invoke();

        // Cleared on each entry; while true, OnUpdateDestroyObjects does nothing.
        m_IsShowingObjectiveCompleteScreen = false;

        // Paused here and resumed by the next wave-start or boss entry.
        MonoSingleton<FrenzyManager>.Instance.PauseFrenzy();
        MonoSingleton<PowerUpsManager>.Instance.PausePowerUps();
        
        // The rest of teardown runs in a coroutine so it can wait for UI feedback to finish.
        StartCoroutine(OnEnterDestroyObjects_WaitForUiAnimations());
    }

    private IEnumerator OnEnterDestroyObjects_WaitForUiAnimations()
    {
        while(!CanDoDestroyObjects)
        {
            yield return null;
        }

        OnStateDestroyObjects.Invoke();
        MonoSingleton<GameManager>.Instance.m_GameUI.SetHud(EHudState.Hidden);
        MonoSingleton<GameManager>.Instance.m_UpgradeScreen.Out();
        
        // The quick-upgrade hide is skipped when no GameManager exists or the scene is closing.
        if(MonoSingleton<GameManager>.IsInstantiated && !MonoSingleton<GameManager>.Instance.IsClosingScene)
            MonoSingleton<GameManager>.Instance.m_GameUI.QuickUpgrade.StartHideCoroutine();

        MonoSingleton<InterractiveObjectManager>.Instance.EjectAllObjectFromScene();

        // Only mobs not already dying are killed, so none is killed twice.
        List<Mob> allMobsAlive = MonoSingleton<MobManager>.Instance.GetAllMobs().FindAll(tMob => tMob.Dying == false);   
        
        if (allMobsAlive.Count > 0)
        {
            // Kill runs over a separate range of the list, so changes that killing makes to
            // MobManager's lists do not disturb this loop.
            List<Mob> tmpList = allMobsAlive.GetRange(0, allMobsAlive.Count);
            for (int i = 0; i < tmpList.Count; i++)
                tmpList[i].Kill(EQuestRestriction.NONE);

        }

        MonoSingleton<AnalyticsManager>.Instance.ResetCurrentWaveMobAnalytics();
    }

    private bool m_IsShowingObjectiveCompleteScreen;

    //============================================================//
    private void OnUpdateDestroyObjects()
    {
        // Nothing happens while the objective-complete screen is flagged as showing.
        if(m_IsShowingObjectiveCompleteScreen) return;
        
        // Waits for every teleport animation and for UI feedback before choosing what comes next.
        if (MonoSingleton<InterractiveObjectManager>.Instance.IsAllObjectTeleportAnimDone() && CanDoDestroyObjects)
        {
            // The run chains into another wave when the objective still has waves left, has at
            // least one star and no quit button was used, and, below, the progression is not a
            // boss.
            if (MonoSingleton<ObjectiveManager>.Instance.NbWavesDone < MonoSingleton<ObjectiveManager>.Instance.NbOfWaves && MonoSingleton<ObjectiveManager>.Instance.NbOfStars > 0 && !MonoSingleton<GameManager>.Instance.AnyQuitButton)
            {
                PlayerProgression currentProgression = MonoSingleton<LevelManager>.Instance.PlayerProgression;

                if (!currentProgression.m_IsBoss)
                {
                    WaveSelection waveSelection = new WaveSelection
                    {
                        m_CurrentWaveConfig = m_CurrentWaveConfig,
                        m_CurrentWaveIndex = MonoSingleton<ObjectiveManager>.Instance.NbWavesDone,
                        m_FaceStart = m_FaceStart
                    };
                    // NbWavesDone again supplies the wave index for the selection.
                    NextWave(waveSelection);

                    // The next wave skips the idle-game and ad states and goes straight to its
                    // stillframe.
                    m_SM.SetState(State.WAITING_FOR_STILLFRAME);

                    return;
                }
            }
            
            // Fallback for a teardown reached without a combat exit, for example from EndWaves
            // before any wave ran. WaveType.Invalid takes the default face selector branch.
            if (m_FaceEnd == null)
            {
                m_FaceEnd = new FaceEnd
                {
                    m_BossWasKilled = false,
                    m_WaveType = WaveType.Invalid,
                    m_PlayerProgression = m_FaceStart.m_PlayerProgression,
                    m_FaceCompletionAtStart = m_FaceStart.m_FaceCompletionAtStart,
                    m_FaceCompletionAtEnd = 0,
                    m_PotentialStars = 0
                };
            }
            m_SM.SetState(State.FACE_SELECTOR);
        }
    }

    //============================================================//
    private void OnEnterFaceSelector()
    {
        // With a quit button used, the cycle just goes idle and shows nothing.
        if (MonoSingleton<GameManager>.Instance.AnyQuitButton)
        {
            m_SM.SetState(State.DOING_NOTHING);
        }
        else
        {
            // Example: a face that started at 1 star and ended at 3 gives m_StarsGainedFace 2.
            FaceSelectorInfos faceSelectorInfos = new FaceSelectorInfos
            {
                m_LastProgression = m_FaceEnd.m_PlayerProgression,
                m_CurrentProgression = m_FaceEnd.m_PlayerProgression,
                m_RetryProgression = m_FaceEnd.m_PlayerProgression,
                m_StarsGainedFace = m_FaceEnd.m_FaceCompletionAtEnd - m_FaceEnd.m_FaceCompletionAtStart,
                m_WaveType = m_FaceEnd.m_WaveType,    
            };

            // Idle is set before the selector or GameManager takes over, so anything started from
            // there finds the manager idle.
            m_SM.SetState(State.DOING_NOTHING);

			switch(m_FaceEnd.m_WaveType)
			{
				case WaveType.MobWave :

					// First clear of a face: no stars at the start and new stars earned. The
					// selector is then pointed at the next progression if LevelManager has one.
					if(m_FaceEnd.m_FaceCompletionAtStart == 0 && m_FaceEnd.NewStarsEarned > 0)
					{
						faceSelectorInfos.m_BeatMobWaveFirstTime = true;

						PlayerProgression? tNextProgression = MonoSingleton<LevelManager>.Instance.TryIncrement(m_FaceEnd.m_PlayerProgression);
						if(tNextProgression.HasValue)
						{
							faceSelectorInfos.m_CurrentProgression = tNextProgression.Value;
						}
					}
					else if(m_FaceEnd.m_PotentialStars == 0)
					{
						// Zero potential stars means the mob wave ended with no stars.
						faceSelectorInfos.m_FailedMobWave = true;
					}
					
					ShowFaceSelector(faceSelectorInfos);
				break;

				case WaveType.BossWave :

					if(m_FaceEnd.m_BossWasKilled)
					{
						PlayerProgression currentProgression = m_FaceStart.m_PlayerProgression;

						PlayerProgression? nextProgression = MonoSingleton<LevelManager>.Instance.TryIncrement (currentProgression);

						// A killed boss with no next progression keeps the current one.
						PlayerProgression newProgression = nextProgression.HasValue ? nextProgression.Value : currentProgression;

						// A beaten boss goes to GameManager without showing the face selector.
						MonoSingleton<GameManager>.Instance.OnSpawnManagerDone (m_FaceEnd, newProgression);
					}
					else
					{
						faceSelectorInfos.m_FailedBoss = true;
						ShowFaceSelector (faceSelectorInfos);
					}
				break;
                case WaveType.MegaBossWave:
                    ShowFaceSelector(faceSelectorInfos);
                    break;
				default :
					ShowFaceSelector(faceSelectorInfos);
				break;
			}
        }
    }

    /// <summary>
    /// Builds the new completion for the screen from LevelManager's current progression. Boss faces
    /// report whether that planet's boss is killed; other faces report their face number and stars.
    /// It then shows it beside GameManager's previous completion.
    /// </summary>
    private void ShowFaceSelector(FaceSelectorInfos aFaceInfo)
    {
        PlayerProgression playerProgression = MonoSingleton<LevelManager>.Instance.PlayerProgression;

        NewObjectiveScreen.FaceCompletion newFaceCompletion;

        if (playerProgression.m_IsBoss)
        {
            newFaceCompletion = new NewObjectiveScreen.FaceCompletion(MonoSingleton<StarManager>.Instance.IsBossKilled(playerProgression.m_PlanetNumber));
        }
        else
        {
            newFaceCompletion = new NewObjectiveScreen.FaceCompletion(playerProgression.m_FaceNumber, MonoSingleton<StarManager>.Instance.GetStarsAt(MonoSingleton<LevelManager>.Instance.FaceLevel));
        }
        
        MonoSingleton<ScreenManagerMobs>.Instance.ShowNewObjectiveScreen(MonoSingleton<GameManager>.Instance.m_PreviousFaceCompletion, newFaceCompletion);
    }

    /// <summary>
    /// Opens the face selector popup and waits for its choice. A different progression ends the
    /// cycle through GameManager; picking the same one restarts waves with a FaceStart read fresh
    /// from LevelManager and StarManager.
    /// </summary>
    private void ShowFaceSelectorLegacy(FaceSelectorInfos faceSelectorInfos)
    {
        MonoSingleton<PopupManagerMobs>.Instance.ShowFaceSelector(
            faceSelectorInfos,
            (UIScreen screen) =>
            {
                FaceSelectorPopup faceSelector = screen as FaceSelectorPopup;
                faceSelector.m_FaceSelectionDone.Register (
                    (FaceSelectorResult faceSelectorResult) =>
                    {
						if(faceSelectorResult.m_PlayerProgression != m_FaceEnd.m_PlayerProgression)
						{
							MonoSingleton<GameManager>.Instance.OnSpawnManagerDone(m_FaceEnd, faceSelectorResult.m_PlayerProgression);
						}
						else
						{
		                    FaceStart faceStart = new FaceStart
		                    {
		                        m_PlayerProgression = MonoSingleton<LevelManager>.Instance.PlayerProgression,
		                        m_FaceCompletionAtStart = MonoSingleton<StarManager>.Instance.GetStarsAt(MonoSingleton<LevelManager>.Instance.FaceLevel)
		                    };

						    StartWaves(faceStart);
						}

                    }
                    , null
                );
            }
        );
    }

    //============================================================//
    private void SetupUI()
    {
        // No HUD changes once a quit button has been used.
        if (MonoSingleton<GameManager>.Instance.AnyQuitButton)
        {
            return;
        }

        // Both handlers are removed before any is added, so repeated calls leave the flee handler
        // subscribed at most once.
        MonoSingleton<GameManager>.Instance.m_GameUI.OnChoiceButtonClickEvent -= OnFleeBossEvent;
        MonoSingleton<GameManager>.Instance.m_GameUI.OnChoiceButtonClickEvent -= OnFightBossEvent;

        if (!IsInBossWave && !IsInMegaBossWave)
        {
            MonoSingleton<GameManager>.Instance.m_GameUI.SetHud(EHudState.Normal);
            MonoSingleton<GameManager>.Instance.m_GameUI.SetBossUI(false);
            MonoSingleton<GameManager>.Instance.m_GameUI.SetRegularUI(true);
            // Regular waves show the normal HUD with the upgrade screen.
            MonoSingleton<GameManager>.Instance.m_UpgradeScreen.In();
        }
        else if (IsInBossWave || IsInMegaBossWave)
        {
            MonoSingleton<GameManager>.Instance.m_GameUI.SetHud(EHudState.Boss);

            // In boss HUD, the choice button triggers OnFleeBossEvent.
            MonoSingleton<GameManager>.Instance.m_GameUI.OnChoiceButtonClickEvent += OnFleeBossEvent;
            MonoSingleton<GameManager>.Instance.m_GameUI.SetRegularUI(false);
            MonoSingleton<GameManager>.Instance.m_GameUI.SetBossUI(true);
            MonoSingleton<GameManager>.Instance.m_UpgradeScreen.In();
        }
    }
    
    //============================================================//
    private bool IsCurrentWaveDone()
    {
        // Returns true for an empty list, so a wave with no packets counts as done.
        for (var i = 0; i < m_WavePacketDataList.Count; i++)
            if (!m_WavePacketDataList[i].IsDone())
                return false;

        return true;
    }
    
    //============================================================//
    public int MobsInWave()
    {
        // Totals the mobs over every wave of the config: spawn-per-tick × tick count × (repeats +
        // 1) for each packet. Example: 2 per tick, 5 ticks, 1 repeat gives 2 × 5 × 2 = 20.
        var count = 0;
        for (var i = 0; i< m_CurrentWaveConfig.m_Waves.Count; i++)
        {
            var tList = m_CurrentWaveConfig.m_Waves[i].m_WavePacket;
            for (var w = 0; w < tList.Count; w++)
            {
                // Built with the same FaceLevel >= 8 argument as NextWavePacket, so the counts
                // come from the same construction as the live packets.
                var tmpData = new WavePacketData(tList[w], (MonoSingleton<LevelManager>.Instance.FaceLevel >= 8));
                count += tmpData.m_SpawnXMobPerTick * tmpData.m_DoTickXTime * (tmpData.m_RepeatXTime + 1);
            }
        }

        return count;
    }

    public bool IsMobSpawningDoneOnThisWave()
    {
        // True only while in WAVES_COMPLETED.
        return m_SM.CurrentState == (int)State.WAVES_COMPLETED;
    }

    public void Register(SpawnPoint aSpawnPoint)
    {
        // Duplicates are ignored, so each spawn point appears once.
        if (!m_SpawnPointList.Contains(aSpawnPoint))
        {
            m_SpawnPointList.Add(aSpawnPoint);
        }
    }

    public void Unregister(SpawnPoint aSpawnPoint)
    {
        if (m_SpawnPointList.Contains(aSpawnPoint))
        {
            m_SpawnPointList.Remove(aSpawnPoint);
        }
    }

    public SpawnPoint GetSpawnPointBySpawnId(int aId)
    {
        for (var i = 0; i < m_SpawnPointList.Count; ++i)
        {
            // Returns the first point with a matching id.
            if (m_SpawnPointList[i].m_Id == aId)
            {
                return m_SpawnPointList[i];
            }
        }

        if (m_SpawnPointList.Count > 0)
        {
            // With no match, any registered point is picked at random (the upper bound of the int
            // Range is exclusive). With none registered, the result is null.
            return m_SpawnPointList[UnityEngine.Random.Range(0, m_SpawnPointList.Count)];
        }

        return null;
    }

    //============================================================//
    private void NextWavePacket()
    {
        //Clean up the current wave packet data list
        m_WavePacketDataList.Clear();

        //Proceed to the next wave packet
        m_WaveIndex++;

        //If not already completed all wave packet
        if (m_WaveIndex < m_CurrentWaveConfig.m_Waves.Count)
        {
            //Fill the current wave packet data list
            for (var i = 0; i < m_CurrentWaveConfig.m_Waves[m_WaveIndex].m_WavePacket.Count; i++)
            {
                WavePacket tPacket = m_CurrentWaveConfig.m_Waves[m_WaveIndex].m_WavePacket[i];
                // FaceLevel is read once per packet when the group is built, not later.
                m_WavePacketDataList.Add(new WavePacketData(tPacket, (MonoSingleton<LevelManager>.Instance.FaceLevel >= 8)));
            }
        }
        else //Otherwise go to complete state
        {
            // Running out of wave indices is how a config with no more waves completes.
            m_SM.SetState(State.WAVES_COMPLETED);
        }
    }

    //============================================================//
    private IEnumerator SpawnInteractiveObjects()
    {
        // Object creation does not start while the game is paused.
        while (MonoSingleton<GameManager>.Instance.IsGamePaused)
        {
            yield return null;
        }

        List<ObjectSpawnData> tInteractiveObjectsToSpawn = new List<ObjectSpawnData>(m_CurrentWaveConfig.m_ObjectSpawnData);
        // LINQ OrderBy keeps the config order within each rank: walls first (0), then everything
        // else (1), spawn and end points last (2).
        tInteractiveObjectsToSpawn = tInteractiveObjectsToSpawn.OrderBy(x =>
         {
             //Last : Spawners
             if (x.m_Object == EInterractiveObject.SPAWN_OBJ || x.m_Object == EInterractiveObject.END_POINT)
             {
                 return 2;
             }

             //First : Walls
             if (x.m_Object == EInterractiveObject.WALL_MONSTER ||
                 x.m_Object == EInterractiveObject.WALL_STRAIGHT ||
                 x.m_Object == EInterractiveObject.WALL_STRAIGHT_SHORT ||
                 x.m_Object == EInterractiveObject.DEFAULT_WALL)
             {
                 return 0;
             }

             //Second : Towers
             return 1;
         }).ToList();

        //Create the objects
        for (var i = 0; i < tInteractiveObjectsToSpawn.Count; i++)
        {
            ObjectSpawnData tObj = tInteractiveObjectsToSpawn[i];

			EInterractiveObject tType = tObj.m_Object;
			// The generic boss entry is replaced by the boss type of the current level definition.
			if(tType == EInterractiveObject.BOSS_MONSTER)
			{
                var levelDef = MonoSingleton<LevelManager>.Instance.GetCurrentLevelDefinition;
                tType = levelDef.m_Boss;
			}

            MonoSingleton<InterractiveObjectManager>.Instance.CreateObject(tType, tObj.m_Id, tObj.m_Position, Quaternion.Euler(tObj.m_Rotation), null);
            
            // Waits a random 0 to 0.1 seconds between objects.
            yield return new WaitForSeconds(UnityEngine.Random.Range(0, 0.1f));
        }

        // Reached only after every object in the config has been created.
        m_AllObjectsAreInPipeline = true;
    }

	/// <summary>
	/// For each entry, aY mirrors the x coordinate across the grid's world width and aX mirrors the
	/// z coordinate across its depth. Example: width 10 turns x 3 into 7.
	/// </summary>
	private void FlipLevelDirection(List<ObjectSpawnData> aList, bool aY, bool aX)
	{
        for (var i = 0; i < aList.Count; ++i)
        {
			var def = aList[i];
			if(aY)
			{
                def.m_Position.x = (float)MonoSingleton<GridManager>.Instance.m_WorldWidth - def.m_Position.x;
			}
			if(aX)
			{
                def.m_Position.z = (float)MonoSingleton<GridManager>.Instance.m_WorldDepth - def.m_Position.z;
			}
        }
	}

	//============================================================//
	protected void OnDestroy()
	{
		// UpgradeManager may be destroyed first, so the handler is only removed when it still
		// exists.
		if (MonoSingleton<UpgradeManager>.IsInstantiated)
		{
			MonoSingleton<UpgradeManager>.Instance.OnUpgradeUnlocked -= UpgradeManager_OnUpgradeUnlocked;
		}

		base.OnDestroy();
	}

    //================================ UTILITIES ================================//
    public override void UpdateManager(float aDeltaTime)
    {
        if (null != m_SM)
        {
            // The only place the state machine's Update handlers are driven.
            m_SM.SMUpdate();
        }
    }

    //============================================================//
    public int SortBySpawnerId(SpawnPoint aDef1, SpawnPoint aDef2)
    {
        // Ascending order by m_Id, usable as a List.Sort comparison.
        return aDef1.m_Id.CompareTo(aDef2.m_Id);
    }

    public WaveConfig CurrentWaveConfig
    {
        get { return m_CurrentWaveConfig; }
    }

    public bool CanOpenFaceSelector
    {
        get
        {
            // Open only during mob, boss or mega boss waves, and only when the tutorial flag
            // allows it.
            return (m_SM.CurrentState == (int)State.MOB_WAVE || m_SM.CurrentState == (int)State.BOSS_WAVE ||
                m_SM.CurrentState == (int)State.MEGA_BOSS_WAVE) && m_FTUEAllowsFaceSelector;
        }
    }

	public int BossLevel
	{
		get
		{
			// Integer division: FaceLevel 13 gives 2, and any FaceLevel below 6 gives 0.
			return MonoSingleton<LevelManager>.Instance.FaceLevel / 6;
		}
	}
	
	//============================================================//
	public bool IsInBossWave
	{
		get
		{
            if (m_CurrentWaveConfig != null)
                return m_CurrentWaveConfig.m_IsBossWave;
            
            return false;
		}
	}

	//============================================================//
	public bool IsInMegaBossWave
	{
		get
		{
            if (m_CurrentWaveConfig != null)
                return m_CurrentWaveConfig.m_IsMegaBossWave;
            
            return false;
		}
	}

    private static System.Predicate<Mob > bpg;

    /// <summary>
    /// During a mob wave this is true when any mob is neither dying nor finished; in boss states it
    /// asks the active boss. Outside the combat states, or with no state machine, it is false.
    /// </summary>
    public bool IsAnyEnemyActiveInWave
    {
        get
        {
            if(m_SM == null)
                return false;
            
            var e = (State) m_SM.CurrentState;

            if (e == State.MOB_WAVE)
            {
                return MonoSingleton<MobManager>.Instance.GetAllMobs().Exists((x) => { return !x.Dying && !x.Finished; });
            }

            if (e == State.BOSS_WAVE)
            {
                BossMonster boss = MonoSingleton<InterractiveObjectManager>.Instance.GetActiveBossMonster();

                if (boss == null)
                    return false;
                
                return boss.IsBossActive;
            }
            
            if (e == State.MEGA_BOSS_WAVE)
            {
                MegaBossMonster megaBoss = MonoSingleton<InterractiveObjectManager>.Instance.GetActiveMegaBossMonster();
                
                if (megaBoss == null)
                    return false;
                
                return megaBoss.IsMegaBossActive;
            }

            return false;
        }
    }

    /// <summary>
    /// Same state dispatch as IsAnyEnemyActiveInWave, but asks whether something can be doomed.
    /// </summary>
    public bool IsAnythingDoomable
    {
        get
        {
            if(m_SM == null)
                return false;

            var e = (State) m_SM.CurrentState;

            if (e == State.MOB_WAVE)
            {
                return MonoSingleton<MobManager>.Instance.AnyMobDoomable;
            }

            if (e == State.BOSS_WAVE)
            {
                BossMonster boss = MonoSingleton<InterractiveObjectManager>.Instance.GetActiveBossMonster();
                if (boss == null)
                    return false;
                
                return boss.IsDoomable;
            }
            
            if (e == State.MEGA_BOSS_WAVE)
            {
                MegaBossMonster megaBoss = MonoSingleton<InterractiveObjectManager>.Instance.GetActiveMegaBossMonster();
                if (megaBoss == null)
                    return false;
                
                return megaBoss.IsDoomable;
            }

            return false;
        }
    }

    public bool IsInActiveLevel
    {
        get
        {
            if(m_SM == null)
                return false;
            
            var e = (State) m_SM.CurrentState;
            // During MOB_WAVE this is true regardless of doomable mobs; in boss states it follows
            // IsAnythingDoomable.
            return IsAnythingDoomable || e == State.MOB_WAVE;
        }
    }

    public bool CanShowOptions
    {
        // False only in DESTROY_OBJECTS. It reads m_SM without a null check, so it needs
        // InitManager to have run.
        get { return !(m_SM.CurrentState == (int)State.DESTROY_OBJECTS); }
    }

    public bool IsFairyShowable
    {
        get
        {
            var e = (State)m_SM.CurrentState;

            // True in the three combat states only.
            return e == State.BOSS_WAVE || e == State.MEGA_BOSS_WAVE || e == State.MOB_WAVE;
        }
    }

    public bool CanShowUpgradeScreen
    {
        get
        {
            var e = (State)m_SM.CurrentState;

            // Same combat-state test as IsFairyShowable.
            return e == State.BOSS_WAVE || e == State.MEGA_BOSS_WAVE || e == State.MOB_WAVE;
        }
    }
}

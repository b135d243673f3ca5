/*
 * Tracks a rage gauge filled by mob kills and lets a full gauge be spent on a timed frenzy that
 * raises juice, mob speed, spawn speed, camera shake and music pitch. Kills arrive through the
 * MobManager.MobKilled event registered in InitManager; each kill moves a kill counter through the
 * configured levels, and the current level sets how much rage a kill gives. UpdateManager, run
 * each frame, decays the kill counter, drains the gauge while frenzy runs, ends it when the timer
 * passes zero and fades the music pitch. State goes through SaveManager via OnSaveToFile and
 * OnLoadFromFile, whose field order must match.
 */
using System;
using System.IO;

using DG.Tweening;

using FrimaEngine;
using UnityEngine;

/// <summary>
///     This <see cref="IManager" /> handles the frenzy gauge, the frenzy
///     levels and allows to activate the frenzy..
/// </summary>
public class FrenzyManager : AbstractManager<FrenzyManager>, ISavable
{
    /// <summary>
    /// Returned by GetSaveVersion; OnLoadFromFile reads the refill flag only for saves at version 1
    /// or later.
    /// </summary>
    private const int SAVE_VERSION = 1;
    /// <summary>
    /// Raised by ActivateFrenzy after the save, so listeners already see IsFrenzyActive as true.
    /// </summary>
    public MobsEvent FrenzyActivated = new MobsEvent();
    /// <summary>
    /// Raised at the end of frenzy before the flag and gauge are reset, so listeners still see the
    /// frenzy as active.
    /// </summary>
    public MobsEvent FrenzyEnded = new MobsEvent();
    /// <summary>
    /// Raised on every assignment through the CurrentRage setter, including the per-frame drain
    /// during frenzy.
    /// </summary>
    public MobsEvent CurrentRageChanged = new MobsEvent();
    /// <summary>
    ///     Settings for this manager .
    /// </summary>
    public FrenzyConfig m_FrenzyConfig;
    private float m_CurrentRage;
    private bool m_IsFrenzyStarted;
    private float m_FrenzyTimeRemaining;
    private int m_CurrentLevelIndex;
    private FrenzyLevel m_CurrentLevel;
    private int m_KillCount;
    /// <summary>
    /// Seconds since the last kill-counter decay or level change, compared against the current
    /// level's m_DegenDelay.
    /// </summary>
    private float m_LevelDelay;
    private FXManager.FXData m_FXData;
    private bool m_IsPaused;
    private bool m_RefillAvailable;
    /// <summary>
    /// Seconds spent with a full gauge but no active frenzy; reset to zero when a frenzy ends.
    /// </summary>
    private float m_DelayAfterCooldownStat;
    /// <summary>
    /// Length of a music pitch fade; m_MusicPitchFadeTime counts up to it, and no fade runs while
    /// the two are equal.
    /// </summary>
    private float m_MusicPitchFadeTimer = 0.4f;
    private float m_MusicPitchFadeTime = 0.4f;

    /// <summary>
    /// Returns 1 outside frenzy; during frenzy, the config multiplier times the buff curve floored
    /// at 1, e.g. 2 × 1.5 = 3, but 2 × max(1, 0.5) = 2.
    /// </summary>
    public float JuiceMultiplier
    {
        get
        {
            if (!m_IsFrenzyStarted)
            {
                return 1;
            }
            float frenzyJuiceMultiplier = MonoSingleton<BuffManager>.Instance.GetCurveMultiplier(ECurveId.FRENZY, ECurveProperty.JUICE, 1f);
            float multiplier = BaseJuiceMultiplier * Mathf.Max(1, frenzyJuiceMultiplier);
            return multiplier;
        }
    }
    public void OnSaveToCloud(string a_GuidSave)
    {
        /*No data to send*/
    }

    public string OnLoadToCloud()
    {
        string stringToTransfer = string.Empty;
        return stringToTransfer;
    }
    public float BaseJuiceMultiplier { get { float juiceMultiplier = m_FrenzyConfig.m_Multiplier; return juiceMultiplier; } }

    /// <summary>
    /// The setter clamps to 0..MaxRage and raises CurrentRageChanged; writes straight to
    /// m_CurrentRage skip both.
    /// </summary>
    public float CurrentRage
    {
        get { return m_CurrentRage; }
        private set
        {
            m_CurrentRage = Mathf.Clamp(value, 0, MaxRage);
            CurrentRageChanged.Invoke();
        }
    }

    /// <summary>
    /// Writes the field directly, so neither the clamp nor CurrentRageChanged applies and listeners
    /// are not told.
    /// </summary>
    public void SetRageToMaxMinusX(int aX)
    {
        m_CurrentRage = MaxRage - aX;
    }

    /// <summary>
    /// A larger artifact modifier shrinks the gauge: with a config maximum of 100 and a COOLDOWN
    /// curve value of 0.25, the modifier is 1.25 and MaxRage is 80, so fewer kills fill it.
    /// </summary>
    public float MaxRage
    {
        get { return m_FrenzyConfig.m_MaxRage / ArtifactMaxRageModifier; }
    }

    public float ArtifactMaxRageModifier
    {
        get { return 1f + MonoSingleton<BuffManager>.Instance.GetCurveMultiplier(ECurveId.FRENZY, ECurveProperty.COOLDOWN, 0f); }
    }

    public int KillCount { get { return m_KillCount; } }

    public float DelayAfterCooldownStat { get { return m_DelayAfterCooldownStat; } }

    public bool IsFrenzyActive { get { return m_IsFrenzyStarted; } }

    /// <summary>
    /// Config duration scaled by one plus the DURATION curve value, e.g. 10 s with a value of 0.5
    /// gives 15 s.
    /// </summary>
    private float Duration
    {
        get { return m_FrenzyConfig.m_Duration * (1 + DurationModifier); }
    }

    private float DurationModifier
    {
        get
        {
            float frenzyDurationMultiplier = MonoSingleton<BuffManager>.Instance.GetCurveMultiplier(ECurveId.FRENZY, ECurveProperty.DURATION, 1f);
            return frenzyDurationMultiplier;
        }
    }

    protected override void Init()
    {
        // Marks the fade as already finished so UpdateMusicPitch leaves the pitch alone until a
        // fade is started.
        m_MusicPitchFadeTime = m_MusicPitchFadeTimer;

        // Registration must come before Load so the save system knows this object; when Load
        // reports failure, Reset is used instead.
        MonoSingleton<SaveManager>.Instance.Register(this, ApplicationConfig.ManagerId.FrenzyManager.ToString(), this);

        //Loads the save if possible or the data specified in the inspector.
        bool loaded = MonoSingleton<SaveManager>.Instance.Load(this);

        if (!loaded)
        {
            //Resets the data to make sure the values are right at start.
            MonoSingleton<SaveManager>.Instance.Reset(this);
        }
    }

    /// <summary>
    /// m_CurrentLevel is not written; OnLoadFromFile rebuilds it from the saved index.
    /// </summary>
    public void OnSaveToFile(BinaryWriter a_BinWriter)
    {
        a_BinWriter.Write(m_CurrentRage);
        a_BinWriter.Write(m_IsFrenzyStarted);
        a_BinWriter.Write(m_FrenzyTimeRemaining);
        a_BinWriter.Write(m_CurrentLevelIndex);
        a_BinWriter.Write(m_KillCount);
        a_BinWriter.Write(m_LevelDelay);
        a_BinWriter.Write(m_DelayAfterCooldownStat);
        a_BinWriter.Write(m_RefillAvailable);
    }

    public void OnLoadFromFile(BinaryReader a_BinReader, int a_Version)
    {
        m_CurrentRage = a_BinReader.ReadSingle();
        m_IsFrenzyStarted = a_BinReader.ReadBoolean();
        m_FrenzyTimeRemaining = a_BinReader.ReadSingle();
        m_CurrentLevelIndex = a_BinReader.ReadInt32();
        m_KillCount = a_BinReader.ReadInt32();
        m_LevelDelay = a_BinReader.ReadSingle();
        m_DelayAfterCooldownStat = a_BinReader.ReadSingle();
        // Version 0 saves have no refill flag, so it defaults to false.
        if (a_Version >= 1)
            m_RefillAvailable = a_BinReader.ReadBoolean();
        else
            m_RefillAvailable = false;

        // The saved index is used directly, so the level list must still have at least that many
        // entries.
        m_CurrentLevel = m_FrenzyConfig.m_FrenzyLevels[m_CurrentLevelIndex];
    }

    /// <summary>
    /// Rage, the frenzy flag and the frenzy timer are left as they are; only level, kill and refill
    /// state is reset.
    /// </summary>
    public void OnResetData()
    {
        m_DelayAfterCooldownStat = 0;
        m_IsPaused = false;
        m_CurrentLevelIndex = 0;
        m_CurrentLevel = m_FrenzyConfig.m_FrenzyLevels[m_CurrentLevelIndex];
        m_KillCount = 0;
        m_LevelDelay = 0;
        m_DelayAfterCooldownStat = 0;
        m_RefillAvailable = false;
    }

    public int GetSaveVersion()
    {
        return SAVE_VERSION;
    }
    public void CleanDataForAppVersionUpgrade(ApplicationVersion a_StartingVersion, ApplicationVersion a_TargetVersion)
    {
        if (a_TargetVersion.IsVersion(1, 1, 0, 0))
        {
            m_CurrentRage = 0;
            m_IsFrenzyStarted = false;
            m_FrenzyTimeRemaining = 0;
            m_CurrentLevelIndex = 0;
            m_CurrentLevel = m_FrenzyConfig.m_FrenzyLevels[m_CurrentLevelIndex];
            m_KillCount = 0;
            m_LevelDelay = 0;
            m_DelayAfterCooldownStat = 0;
            m_RefillAvailable = false;
        }
    }

    public override void InitManager()
    {
        // Without a config or at least one level, the manager stays uninitialized and never
        // subscribes to kills or spawns its FX.
        if (m_FrenzyConfig == null || m_FrenzyConfig.m_FrenzyLevels == null ||
            m_FrenzyConfig.m_FrenzyLevels.Count < 1)
        {
            return;
        }

        //Registers to the mob manager kill event to count how many mob dies.
        MonoSingleton<MobManager>.Instance.MobKilled.Register(MobManagerOnMobKilled, this);

        CreateFrenzyFX();

        Initialized = true;
    }

    /// <summary>
    /// Spawns the frenzy FX once and leaves it running without emission, so starting, pausing and
    /// resuming only toggle emission; it is recreated whenever DestroyFrenzyFX has cleared the
    /// reference.
    /// </summary>
    private void CreateFrenzyFX()
    {
        if (m_FXData == null)
        {
            m_FXData = MonoSingleton<FXManager>.Instance.SpawnFX(EFX.FRENZY, Vector3.zero);
            m_FXData.helper.StopParticleSystem();
            m_FXData.helper.PlayWithoutEmission();
        }
    }

    /// <summary>
    /// The reference is dropped even when FXManager is already gone, so the next CreateFrenzyFX
    /// spawns a fresh effect.
    /// </summary>
    private void DestroyFrenzyFX()
    {
        if (m_FXData != null && !m_FXData.destroyed)
        {
            if (MonoSingleton<FXManager>.IsInstantiated)
            {
                MonoSingleton<FXManager>.Instance.PoolFx(m_FXData.fx);
            }
            m_FXData = null;
        }
    }

    /// <summary>
    /// Saves, then restores normal music pitch so a frenzy pitch does not carry past the scene,
    /// then releases the FX.
    /// </summary>
    public override void CleanupBeforeSceneClosure()
    {
        MonoSingleton<SaveManager>.Instance.Save(this);
        if (AudioController.GetCurrentMusic() != null)
        {
            AudioController.GetCurrentMusic().pitch = 1;
        }
        DestroyFrenzyFX();
    }

    /// <summary>
    /// Each singleton is checked for existence first because it may already be torn down when this
    /// object is destroyed.
    /// </summary>
    protected void OnDestroy()
    {
        DestroyFrenzyFX();
        if (MonoSingleton<SaveManager>.IsInstantiated)
        {
            MonoSingleton<SaveManager>.Instance.Unregister(this);
        }

        if (MonoSingleton<MobManager>.IsInstantiated)
        {
            MonoSingleton<MobManager>.Instance.MobKilled.Unregister(MobManagerOnMobKilled);
        }

        base.OnDestroy();
    }

    /// <summary>
    ///     Handles the degeneration of bar fill over time.
    /// </summary>
    public override void UpdateManager(float aDeltaTime)
    {
        // Runs before the pause check, so a pending refill is applied even while paused.
        TryRefillRage();

        if (!m_IsPaused && m_CurrentLevel != null)
        {
            m_LevelDelay += aDeltaTime;

            if (m_LevelDelay > m_CurrentLevel.m_DegenDelay)
            {
                // One decay step per frame at most: with m_DegenDelay 2, m_DegenKillLost 1 and
                // three kills, passing 2 s leaves two kills and keeps the overshoot in
                // m_LevelDelay; once the count reaches zero or below, LevelDown runs.
                m_KillCount -= m_CurrentLevel.m_DegenKillLost;

                if (m_KillCount > 0)
                {
                    m_LevelDelay -= m_CurrentLevel.m_DegenDelay;
                }
                else
                {
                    LevelDown();
                }
            }

            //Frenzy remaining time.
            if (m_IsFrenzyStarted)
            {
                // The gauge drains by MaxRage / Duration per second, e.g. 100 / 10 = 10 per
                // second, emptying it across the frenzy.
                m_FrenzyTimeRemaining -= aDeltaTime;

                //Reduces the bar.
                CurrentRage -= aDeltaTime / Duration * MaxRage;

                // The state is saved after the reset so a reload does not resume the frenzy, and
                // pitch is set back to 1 directly instead of fading.
                if (m_FrenzyTimeRemaining < 0)
                {
                    //Frenzy ends.
                    FrenzyEnded.Invoke();

                    if (GameManager.Instance.m_GameUI)
                    {
                        GameManager.Instance.m_GameUI.LightningBlink();
                    }

                    m_IsFrenzyStarted = false;
                    CurrentRage = 0;
                    m_DelayAfterCooldownStat = 0;

                    m_FrenzyTimeRemaining = 0;
                    if (m_FXData != null && m_FXData.helper != null)
                        m_FXData.helper.SetEmission(false);

                    //We save we are no longer in frenzy.
                    MonoSingleton<SaveManager>.Instance.Save(this);
                    if (AudioController.GetCurrentMusic() != null)
                    {
                        AudioController.GetCurrentMusic().pitch = 1;
                    }
                }
            }
            else if (CanActivateFrenzy())
            {
                m_DelayAfterCooldownStat += Time.deltaTime;
            }

            UpdateMusicPitch();
        }
    }

    /// <summary>
    /// Fades pitch by the elapsed share of the fade, e.g. 0.2 of 0.4 s lands halfway between 1 and
    /// the frenzy pitch; outside frenzy it only lowers a pitch that is above 1.
    /// </summary>
    private void UpdateMusicPitch()
    {
        if (m_MusicPitchFadeTime < m_MusicPitchFadeTimer)
        {
            m_MusicPitchFadeTime += Time.deltaTime;
            m_MusicPitchFadeTime = m_MusicPitchFadeTime > m_MusicPitchFadeTimer ? m_MusicPitchFadeTimer : m_MusicPitchFadeTime;

            if (m_IsFrenzyStarted)
            {
                AudioObject currentMusic = AudioController.GetCurrentMusic();
                if (currentMusic != null)
                {
                    currentMusic.pitch = Mathf.Lerp(1, m_FrenzyConfig.m_MusicPitchMultiplier, (m_MusicPitchFadeTime / m_MusicPitchFadeTimer));
                }
            }
            else
            {
                AudioObject currentMusic = AudioController.GetCurrentMusic();
                if (currentMusic != null)
                {
                    if (currentMusic.pitch > 1)
                        currentMusic.pitch = Mathf.Lerp(m_FrenzyConfig.m_MusicPitchMultiplier, 1, (m_MusicPitchFadeTime / m_MusicPitchFadeTimer));
                }
            }
        }
    }

    /// <summary>
    /// A purchased refill waits until no frenzy is running, then fills the gauge once and is
    /// consumed.
    /// </summary>
    private void TryRefillRage()
    {
        if (m_RefillAvailable && !m_IsFrenzyStarted)
        {
            m_RefillAvailable = false;
            CurrentRage = MaxRage;
        }
    }

    /// <summary>
    /// Kills still count toward levels during frenzy, but rage only grows outside it; a kill that
    /// levels up earns the new level's m_RagePerKill, scaled by the tutorial modifier.
    /// </summary>
    private void MobManagerOnMobKilled(EQuestRestriction aSource, ECurveId aMonster)
    {
        if (m_IsPaused)
        {
            return;
        }

        m_KillCount++;

        if (m_KillCount >= m_CurrentLevel.m_KillsToReachLevel)
        {
            LevelUp();
        }

        if (!m_IsFrenzyStarted)
        {
            float tutorialModifier = MonoSingleton<FTUEManager>.Instance.RageModifier;
            CurrentRage += m_CurrentLevel.m_RagePerKill * tutorialModifier;

            CurrentRage = CurrentRage > MaxRage ? MaxRage : CurrentRage;
        }
    }

    /// <summary>
    /// Surplus kills carry over; at the last level the index stays put but the counter still drops
    /// by the threshold.
    /// </summary>
    private void LevelUp()
    {
        m_KillCount = m_KillCount - m_CurrentLevel.m_KillsToReachLevel;
        m_LevelDelay = 0;

        if (m_CurrentLevelIndex < m_FrenzyConfig.m_FrenzyLevels.Count - 1)
        {
            m_CurrentLevelIndex++;
            m_CurrentLevel = m_FrenzyConfig.m_FrenzyLevels[m_CurrentLevelIndex];
        }
    }

    /// <summary>
    /// Dropping a level leaves the count one short of that level's threshold, so the next kill
    /// climbs back; at level 0 the count is zeroed.
    /// </summary>
    private void LevelDown()
    {
        if (m_CurrentLevelIndex > 0)
        {
            m_CurrentLevelIndex--;
            m_CurrentLevel = m_FrenzyConfig.m_FrenzyLevels[m_CurrentLevelIndex];
            m_KillCount = m_CurrentLevel.m_KillsToReachLevel - 1;
            m_LevelDelay = 0;
        }
        else
        {
            m_KillCount = 0;
            m_LevelDelay = 0;
        }
    }

    /// <summary>
    ///     Activates the frenzy and updates the bar.
    /// </summary>
    public bool ActivateFrenzy()
    {
        // Does not check that the gauge is full; callers use CanActivateFrenzy for that.
        if (m_IsFrenzyStarted)
        {
            return false;
        }

        CreateFrenzyFX();
        AudioController.Play(ESFXs.SFX_GUI_Select_PowerUpActivationFrenzy.ToString());
        // Starts the fade from normal pitch toward the frenzy pitch.
        m_MusicPitchFadeTime = 0;

        //Triggers the blinking feedback on the lightning bar.
        GameManager.Instance.m_GameUI.LightningBlink();

        m_IsFrenzyStarted = true;

        // While paused, emission stays off until ResumeFrenzy turns it on.
        if (!m_IsPaused)
        {
            m_FXData.helper.SetEmission(true);
        }

        // The timer is fixed at activation, while the drain rate reads Duration every frame, so a
        // later duration buff changes the drain but not the timer.
        m_FrenzyTimeRemaining = Duration;

        //We save we are in frenzy.
        MonoSingleton<SaveManager>.Instance.Save(this);

        // Notify
        FrenzyActivated.Invoke();

        return true;
    }

    /// <summary>
    /// Refills at once when no frenzy runs, otherwise later; the save keeps the pending flag either
    /// way.
    /// </summary>
    public void PurchaseFrenzyResetPerk()
    {
        m_RefillAvailable = true;
        TryRefillRage();
        MonoSingleton<SaveManager>.Instance.Save(this);
    }

    public bool CanActivateFrenzy()
    {
        return CurrentRage >= MaxRage;
    }

    /// <summary>
    /// One-based level over level count, e.g. index 1 of 4 levels gives 0.5.
    /// </summary>
    public float GetFrenzyLevelProgression()
    {
        return (float)(m_CurrentLevelIndex + 1) / (float)m_FrenzyConfig.m_FrenzyLevels.Count;
    }

    /// <summary>
    /// Counts the next kill as done, e.g. 2 kills toward a threshold of 5 gives 0.6.
    /// </summary>
    public float GetCurrentLevelProgression()
    {
        return (float)(m_KillCount + 1) / (float)m_CurrentLevel.m_KillsToReachLevel;
    }

    public EFX GetSplashFx()
    {
        if (m_IsFrenzyStarted)
            return EFX.MOB_DEATH_3;
        else
            return EFX.MOB_DEATH_1;
    }

    /// <summary>
    /// UpdateManager skips pitch fades while paused, so the fade started here runs after resume;
    /// paused FX play at 2.5 times speed without emission.
    /// </summary>
    public void PauseFrenzy()
    {
        m_IsPaused = true;
        m_MusicPitchFadeTime = 0;

        CreateFrenzyFX();
        if (m_IsFrenzyStarted)
        {
            m_FXData.helper.SetEmission(false);
            m_FXData.helper.SetPlaybackSpeed(2.5f);
        }
    }

    public void ResumeFrenzy()
    {
        m_IsPaused = false;
        m_MusicPitchFadeTime = 0;

        CreateFrenzyFX();
        if (m_IsFrenzyStarted)
        {
            GameManager.Instance.m_GameUI.LightningBlink();
            m_FXData.helper.SetEmission(true);
            m_FXData.helper.SetPlaybackSpeed(1);
        }
    }

    /// <summary>
    /// This and the three multipliers after it fall back to 1 outside frenzy or while paused.
    /// </summary>
    public float MobMoveSpeedSpeedMultiplier
    {
        get
        {
            if (m_IsFrenzyStarted && !m_IsPaused)
            {
                return m_FrenzyConfig.m_MobMoveSpeedMultiplier;
            }
            else
            {
                return 1;
            }
        }
    }

    public float MobAnimSpeedSpeedMultiplier
    {
        get
        {
            if (m_IsFrenzyStarted && !m_IsPaused)
            {
                return m_FrenzyConfig.m_MobAnimSpeedMultiplier;
            }
            else
            {
                return 1;
            }
        }
    }

    public float CameraShakeMultiplier
    {
        get
        {
            if (m_IsFrenzyStarted && !m_IsPaused)
            {
                return m_FrenzyConfig.m_CameraShakeMultiplier;
            }
            else
            {
                return 1;
            }
        }
    }

    public float SpawnSpeedMultiplier
    {
        get
        {
            if (m_IsFrenzyStarted && !m_IsPaused)
            {
                return m_FrenzyConfig.m_SpawnSpeedMultiplier;
            }
            else
            {
                return 1;
            }
        }
    }
}

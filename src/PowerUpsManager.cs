/*
 * Loads the power-up configs, registers them with the save system, ticks them every frame and
 * exposes queries and activation for the rest of the game. Init needs a fixed order: OnResetData
 * rebuilds the live list and the two lookup maps from the configs, then the saved state is loaded
 * over them, then each power-up's start and stop events are hooked. Those two events save the
 * state and are forwarded to outside listeners. Game pause, explicit pause and resume, and ad
 * viewing (which shortens cooldowns) are all passed on to every power-up.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using DG.Tweening;
using FrimaEngine;
using UnityEngine;

[FrimaManager]
public class PowerUpsManager : MonoSingleton<PowerUpsManager>, ISavable
{
    /// <summary>
    /// Resources folder from which every BasePowerUp asset is loaded in Init.
    /// </summary>
    private const string POWERUPS_CONFIG_PATH = "Configs/PowerUps";

    private static readonly int SAVE_VERSION = 1;
    /// <summary>
    /// Upper limit, in seconds, on how much cooldown one watched ad can remove.
    /// </summary>
    private static readonly float MAX_ADS_COOLDOWN_DECREMENT = 30f;

    public FrimaEvent<EPowerUp> OnPowerUpStarted = new FrimaEvent<EPowerUp>();

    public FrimaEvent<EPowerUp> OnPowerUpStopped = new FrimaEvent<EPowerUp>();
    // All the available power ups in the game (Has the different configurations of the powerup)
    private List<BasePowerUp> m_PowerUpList;
    // The powerup managed by each user. Given to the user
    private List<BasePowerUp> m_Powerups;
    /// <summary>
    /// Maps each power-up type to its upgrade curve. If two configs share a type, the later one in
    /// config order wins.
    /// </summary>
    private Dictionary<EPowerUp, ECurveId> m_CurveFromPower;
    /// <summary>
    /// Reverse map from curve to power-up. Most queries and GetPowerUp go through it.
    /// </summary>
    private Dictionary<ECurveId, BasePowerUp> m_PowerFromCurve;
    /// <summary>
    /// Set when the app loses focus. FyberManager_OnVideoEvent subtracts it from the current time
    /// to get the ad's length.
    /// </summary>
    private DateTime m_LastFocusedTimeStampBeforeAds;
    /// <summary>
    /// Set only by PausePowerUps and ResumePowerUps. Game pause does not change it.
    /// </summary>
    private bool m_IsPaused = false;

    protected override void Init()
    {
        m_PowerUpList = Resources.LoadAll<BasePowerUp>(POWERUPS_CONFIG_PATH).ToList();

        MonoSingleton<SaveManager>.Instance.Register(this, ApplicationConfig.ManagerId.PowerupsManager.ToString(), this);

        // Reset must run before Load, because OnLoadFromFile only fills in entries that are
        // already in m_Powerups.
        MonoSingleton<SaveManager>.Instance.Reset(this);
        

        MonoSingleton<SaveManager>.Instance.Load(this);

        // Handlers are attached after loading, so restoring the saved state does not trigger a
        // save or outside events.
        for (int i = 0; i < m_Powerups.Count; i++)
        {
            BasePowerUp power = m_Powerups[i];
            power.OnPowerUpStarted += OnPowerUpStartedEvent;
            power.OnPowerUpStopped += OnPowerUpStoppedEvent;
        }

        GameManager.ManagersCreated.Register(OnGameManagerCreated, this);
        // Covers the case where GameManager already existed before this registration, so its
        // created event will not fire again.
        if(MonoSingleton<GameManager>.IsInstantiated)
        {
            OnGameManagerCreated();
        }
    }

    #region Save Management
    /// <summary>
    /// Format: an int count, then for each power-up an int type followed by that power-up's own
    /// data. OnLoadFromFile reads it back in the same order.
    /// </summary>
    public void OnSaveToFile(BinaryWriter a_BinWriter)
    {
        int num = m_Powerups.Count;
        a_BinWriter.Write(num);

        for (int i = 0; i < m_Powerups.Count; i++)
        {
            BasePowerUp power = m_Powerups[i];
            a_BinWriter.Write((int)power.m_PowerUpType);
            power.SaveGameData(a_BinWriter);
        }
    }

    public void OnSaveToCloud(string a_GuidSave)
    {

    }

    public string OnLoadToCloud()
    {
        string cloudIdForSave = string.Empty;
        return cloudIdForSave;
    }

    public void OnLoadFromFile(BinaryReader a_BinReader, int a_Version)
    {
        // Saved entries are matched by type, not by position, so a changed config order still
        // loads correctly.
        int num = a_BinReader.ReadInt32();

        for (int i = 0; i < num; i++)
        {
            EPowerUp powerType = (EPowerUp)a_BinReader.ReadInt32();
            bool found = false;

            for (int j = 0; j < m_Powerups.Count; j++)
            {
                if (m_Powerups[j].m_PowerUpType == powerType)
                {
                    m_Powerups[j].LoadGameData(a_BinReader, a_Version);
                    found = true;
                }
            }

            if (!found)
            {
                // A power-up that this build lacks: its data is read and dropped, as BasePowerUp.LoadGameData reads it.
                a_BinReader.ReadBoolean();
                // Version 0 saves stored this field as an Int64. Later versions store a float.
                // Reading the wrong width would shift every field after it.
                if (a_Version == 0)
                {
                    a_BinReader.ReadInt64();
                }
                else
                {
                    a_BinReader.ReadSingle();
                }
                a_BinReader.ReadSingle();
                a_BinReader.ReadSingle();
            }
        }
    }

    /// <summary>
    /// Builds the live list from the config list, so both lists hold the same objects. Each
    /// power-up's Init runs before its curve is read into the maps.
    /// </summary>
    public void OnResetData()
    {
        m_Powerups = new List<BasePowerUp>();
        m_CurveFromPower = new Dictionary<EPowerUp, ECurveId>();
        m_PowerFromCurve = new Dictionary<ECurveId, BasePowerUp>();

        for (int i = 0; i < m_PowerUpList.Count; i++)
        {
            BasePowerUp power = m_PowerUpList[i];
            EPowerUp powerType = power.m_PowerUpType;
            m_Powerups.Add(power);
            power.Init();
            m_CurveFromPower[powerType] = power.m_CurveId;
            m_PowerFromCurve[power.m_CurveId] = power;
        }
    }

    public int GetSaveVersion()
    {
        return SAVE_VERSION;
    }
    #endregion

    public void PrestigeReset()
    {
        ResetAllCooldown();
    }

	/// <summary>
	/// Runs only when the target version is 1.1.0.0. Each config applies its own cleanup.
	/// </summary>
	public void CleanDataForAppVersionUpgrade(ApplicationVersion a_StartingVersion, ApplicationVersion a_TargetVersion)
	{
		if (a_TargetVersion.IsVersion(1, 1, 0, 0))
		{
			int num = m_PowerUpList.Count;
			for (int i = 0; i < num; i++)
			{
				m_PowerUpList[i].CleanDataForAppVersionUpgrade(a_StartingVersion, a_TargetVersion);
			}
		}
	}

    /// <summary>
    /// The managers are checked with IsInstantiated, so shutdown only touches managers that still
    /// exist.
    /// </summary>
    protected void OnDestroy()
    {
        if (m_Powerups != null)
        {
            for (int i = 0; i < m_Powerups.Count; i++)
            {
                BasePowerUp power = m_Powerups[i];
                power.OnPowerUpStarted -= OnPowerUpStartedEvent;
                power.OnPowerUpStopped -= OnPowerUpStoppedEvent;

                power.Dispose();
            }

            // Setting the list to null makes a second OnDestroy skip the loop above.
            m_Powerups.Clear();
            m_Powerups = null;
        }

        if(MonoSingleton<FyberManager>.IsInstantiated)
        {
            MonoSingleton<FyberManager>.Instance.m_VideoEndedEvent -= FyberManager_OnVideoEvent;
        }

        if (MonoSingleton<SaveManager>.IsInstantiated)
        {
            MonoSingleton<SaveManager>.Instance.Unregister(this);
        }

        base.OnDestroy();
    }

    private void OnApplicationFocus(bool a_IsFocused)
    {
        // Should compute time spent watching an ad commercial
        if (!a_IsFocused)
        {
            // We are about to watch an ad if the fyber manager is here
            if (MonoSingleton<FyberManager>.IsInstantiated && MonoSingleton<FyberManager>.Instance.IsVideoPlaying)
            {
                // An ad is playing, so the current time is stored and the handler below will
                // measure how long it ran.
                m_LastFocusedTimeStampBeforeAds = DateTime.UtcNow;
                // The handler removes itself after it runs, so it is attached once for each ad.
                MonoSingleton<FyberManager>.Instance.m_VideoEndedEvent += FyberManager_OnVideoEvent;
            }
            else
            {
                m_LastFocusedTimeStampBeforeAds = DateTime.UtcNow;
                // The timestamp is moved about 1000 years ahead. If the video-ended handler is
                // still attached, it then computes a negative duration and removes no cooldown.
                m_LastFocusedTimeStampBeforeAds = m_LastFocusedTimeStampBeforeAds.Add(new TimeSpan(365000, 0, 0, 0, 0));
            }
        }
    }

    private void OnGameManagerCreated()
    {
        MonoSingleton<GameManager>.Instance.OnGamePausedEvent.Register(
            delegate (bool aIsPaused)
            {
                OnGamePause(aIsPaused);
            },
            this
        );

        // Applies the current pause state right away, because the event only reports later
        // changes.
        OnGamePause(MonoSingleton<GameManager>.Instance.IsGamePaused);
    }

    /// <summary>
    /// Only forwards to each power-up. Update keeps ticking here, because m_IsPaused is not
    /// changed.
    /// </summary>
    private void OnGamePause(bool aIsPaused)
    {
        if (aIsPaused)
        {
            m_Powerups.ForEach(y => y.OnGamePause());
        }
        else
        {
            m_Powerups.ForEach(y => y.OnGameUnpause());
        }
    }

    public void CleanupBeforeSceneClosure()
    {
        m_Powerups.ForEach(x => x.CleanupBeforeSceneClosure());
    }

    private void FyberManager_OnVideoEvent(bool a_IsSuccess)
    {
        if (a_IsSuccess)
        {
            // Measured from when focus was lost until the video-ended event fires.
            TimeSpan timeSpentWatching = DateTime.UtcNow - m_LastFocusedTimeStampBeforeAds;
            if (timeSpentWatching.TotalSeconds > 0)
            {
                // we do not want to give an advantage to players that watch long videos
                float decrement = Math.Min((float)timeSpentWatching.TotalSeconds, MAX_ADS_COOLDOWN_DECREMENT);
                for (int i = 0, iMax = m_Powerups.Count; i < iMax; ++i)
                {
                    m_Powerups[i].DecreaseCooldown(decrement);
                }
            }
        }
        MonoSingleton<FyberManager>.Instance.m_VideoEndedEvent -= FyberManager_OnVideoEvent;
    }

    private void OnPowerUpStartedEvent(EPowerUp aPowerUp)
    {
        // Saves before notifying, so listeners see state that is already saved.
        MonoSingleton<SaveManager>.Instance.Save(this);
        OnPowerUpStarted.Invoke(aPowerUp);
    }

    private void OnPowerUpStoppedEvent(EPowerUp aPowerUp)
    {
        MonoSingleton<SaveManager>.Instance.Save(this);
        OnPowerUpStopped.Invoke(aPowerUp);
    }

    private void Update()
    {
        if(m_IsPaused)
        {
            return;
        }

        for (int i = 0; i < m_Powerups.Count; i++)
        {
            BasePowerUp power = m_Powerups[i];
            // Each power-up advances its own timers by the frame's delta.
            power.UpdatePowerUp(Time.deltaTime);
        }
    }

    /// <summary>
    /// Requires a known curve, the upgrade's unlock requirement, and FTUEManager allowing the
    /// upgrade menu.
    /// </summary>
    public bool IsPowerUpShown(EPowerUp aPowerUp)
    {
        // For an unknown type, GetCurve returns INVALID_ALL, which normally fails this lookup.
        if (m_PowerFromCurve.ContainsKey(GetCurve(aPowerUp)))
        {
            return MonoSingleton<UpgradeManager>.Instance.UpgradeUnlockRequirementFulfilled(GetCurve(aPowerUp)) && MonoSingleton<FTUEManager>.Instance.CanDisplayUpgradeMenu;
        }
        else
        {
            LogErrorCurveMissing(aPowerUp);
            return false;
        }
    }

    public bool IsPowerUpUnlocked(EPowerUp aPowerUp)
    {
        if(m_CurveFromPower.ContainsKey(aPowerUp))
        {
            // Being unlocked is not enough. The upgrade must also be at level 1 or higher.
            return MonoSingleton<UpgradeManager>.Instance.UpgradeIsUnlocked(GetCurve(aPowerUp)) && MonoSingleton<UpgradeManager>.Instance.GetObjectLevel(GetCurve(aPowerUp)) >= 1;
        }
        else
        {
            LogErrorCurveMissing(aPowerUp);
            return false;
        }
    }

    /// <summary>
    /// Uses the same unlocked-and-level-1 test as IsPowerUpUnlocked, applied to every live
    /// power-up. Returns false when the list is empty.
    /// </summary>
    public bool IsAnyPowerupUnlocked()
    {
        for (int i = 0; i < m_Powerups.Count; i++)
        {
            BasePowerUp power = m_Powerups[i];
            bool isUnlocked = MonoSingleton<UpgradeManager>.Instance.UpgradeIsUnlocked(power.m_CurveId) && MonoSingleton<UpgradeManager>.Instance.GetObjectLevel(power.m_CurveId) >= 1;
            if(isUnlocked)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Checks only the upgrade's unlock flag and not its level. A power-up unlocked at level 0 is
    /// therefore in neither list as "locked", yet IsPowerUpUnlocked returns false for it.
    /// </summary>
    public List<ECurveId> GetLockedPowerUps()
    {
        List<ECurveId> lockedPowersUp = new List<ECurveId>();
        for(int i = 0; i < m_Powerups.Count; i++)
        {
            if(!MonoSingleton<UpgradeManager>.Instance.UpgradeIsUnlocked(m_Powerups[i].m_CurveId))
            {
                lockedPowersUp.Add(m_Powerups[i].m_CurveId);
            }
        }
        return lockedPowersUp;
    }

    public List<ECurveId> GetUnlockedPowerUps()
    {
        List<ECurveId> unlockedPowersUp = new List<ECurveId>();
        for (int i = 0; i < m_Powerups.Count; i++)
        {
            if (MonoSingleton<UpgradeManager>.Instance.UpgradeIsUnlocked(m_Powerups[i].m_CurveId))
            {
                unlockedPowersUp.Add(m_Powerups[i].m_CurveId);
            }
        }
        return unlockedPowersUp;
    }

    public bool IsPowerUpActive(EPowerUp aPowerUp)
    {
        BasePowerUp power = GetPowerUp(aPowerUp);
        return power != null && power.IsActive;
    }

    public bool IsAnyPowerUpActive()
    {
        for (int i = 0; i < m_Powerups.Count; i++)
        {
            if (m_Powerups[i].IsActive)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Uses the power-up's own Unlocked flag, not UpgradeManager. The power-up must also not be
    /// active and not on cooldown.
    /// </summary>
    public bool IsPowerUpReadyToUse(EPowerUp aPowerUp)
    {
        BasePowerUp power = GetPowerUp(aPowerUp);
        if (power.Unlocked && !power.IsActive && !power.IsCooldown)
        {
            return true;
        }
        return false;
    }

    public bool IsPowerUpOnCooldown(EPowerUp aPowerUp)
    {
        BasePowerUp power = GetPowerUp(aPowerUp);
        return power != null && power.IsCooldown;
    }

    /// <summary>
    /// Returns false for an unknown type instead of throwing.
    /// </summary>
    public bool CanActivatePowerUp(EPowerUp aPowerUp)
    {
        BasePowerUp power = GetPowerUp(aPowerUp);
        return power != null && !power.IsActive && !power.IsCooldown;
    }

    /// <summary>
    /// Same test as the EPowerUp overload, but keyed by curve.
    /// </summary>
    public bool CanActivatePowerUp(ECurveId aPowerUp)
    {
        if (m_PowerFromCurve.ContainsKey(aPowerUp))
        {
            return !GetPowerUp(aPowerUp).IsActive && !GetPowerUp(aPowerUp).IsCooldown;
        }
        return false;
    }

    public void ActivateFairyPowerUp(EPowerUp aPowerUp, float aDuration)
    {
        BasePowerUp power = GetPowerUp(aPowerUp);

        power.ActivateFairy(aDuration);
    }

    /// <summary>
    /// Activates the power-up and then sends two analytics events.
    /// </summary>
    public void ActivatePowerUP(EPowerUp aPowerUp)
    {
        // The early return fires only when the power-up is neither shown nor activatable. If
        // either one is true, activation goes ahead.
        if (!IsPowerUpShown(aPowerUp) && !CanActivatePowerUp(aPowerUp))
        {
            return;
        }

        BasePowerUp power = GetPowerUp(aPowerUp);
        power.Activate();

        // The first event counts uses. The level is read after Activate has run.
        Dictionary<string, object> s = new Dictionary<string, object>();
        s.Add(MonoSingleton<AnalyticsManager>.Instance.PlayerPersonaID, MonoSingleton<AnalyticsManager>.Instance.PlayerPersona);
        s.Add("Level", MonoSingleton<UpgradeManager>.Instance.GetObjectLevel(power.m_CurveId));
        s.Add(MonoSingleton<AnalyticsManager>.Instance.SessionPlayedID, MonoSingleton<AnalyticsManager>.Instance.SessionPlayed);
        s.Add("When", MonoSingleton<AnalyticsManager>.Instance.When);
        s.Add(MonoSingleton<AnalyticsManager>.Instance.PerfectWaveRatioID, MonoSingleton<AnalyticsManager>.Instance.GetPerfectWaveRatio());
        // Only ARMAGEDDON, FINGER and MONSTER send events. Other types are activated silently.
        switch (aPowerUp)
        {
            case EPowerUp.ARMAGEDDON:
                ReportingUtil.SendEvent("PowerUp_Armageddon_TimesUsed", s, true);
                break;
            case EPowerUp.FINGER:
                ReportingUtil.SendEvent("PowerUp_FingerDamage_TimesUsed", s, true);
                break;
            case EPowerUp.MONSTER:
                ReportingUtil.SendEvent("PowerUp_MonsterDamage_TimesUsed", s, true);
                break;
        }

        s = new Dictionary<string, object>();
        s.Add(MonoSingleton<AnalyticsManager>.Instance.PlayerPersonaID, MonoSingleton<AnalyticsManager>.Instance.PlayerPersona);
        s.Add(MonoSingleton<AnalyticsManager>.Instance.SpenderPersonaID, MonoSingleton<AnalyticsManager>.Instance.SpenderPersona);
        // The time the power-up waited after its cooldown ended, truncated to whole seconds. For
        // example, 12.7 is sent as 12.
        s.Add("Time", (int)power.ReadyToUseDuration);
        s.Add(MonoSingleton<AnalyticsManager>.Instance.PerfectWaveRatioID, MonoSingleton<AnalyticsManager>.Instance.GetPerfectWaveRatio());
        switch (aPowerUp)
        {
            case EPowerUp.ARMAGEDDON:
                ReportingUtil.SendEvent("PowerUp_Armageddon_DelayAfterFullCooldown", s, true);
                break;
            case EPowerUp.FINGER:
                ReportingUtil.SendEvent("PowerUp_FingerDamage_DelayAfterFullCooldown", s, true);
                break;
            case EPowerUp.MONSTER:
                ReportingUtil.SendEvent("PowerUp_MonsterDamage_DelayAfterFullCooldown", s, true);
                break;
        }
    }

    /// <summary>
    /// Returns an empty string for types without a localized title here.
    /// </summary>
    public string GetPowerUpName(EPowerUp aPowerUp)
    {
        string powerUpName = string.Empty;
        switch (aPowerUp)
        {
            case EPowerUp.ARMAGEDDON:
                powerUpName = MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_POWER_UPS_MENU, "POWER_UPS_MENU_ARMAGEDDON_TITLE");
                break;
            case EPowerUp.FINGER:
                powerUpName = MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_POWER_UPS_MENU, "POWER_UPS_MENU_FINGER_POWERUP_TITLE");
                break;
            case EPowerUp.MONSTER:
                powerUpName = MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_POWER_UPS_MENU, "POWER_UPS_MENU_MONSTER_TITLE");
                break;
        }
        return powerUpName;
    }

    /// <summary>
    /// Goes through the curve, so a type is found only if its curve is in both maps.
    /// </summary>
    public BasePowerUp GetPowerUp(EPowerUp aPowerUp)
    {
        if (m_CurveFromPower.ContainsKey(aPowerUp))
        {
            return GetPowerUp(m_CurveFromPower[aPowerUp]);
        }
        return null;
    }

    public BasePowerUp GetPowerUp(ECurveId aPowerUp)
    {
        if (m_PowerFromCurve.ContainsKey(aPowerUp))
        {
            return m_PowerFromCurve[aPowerUp];
        }
        return null;
    }

    public ECurveId GetCurve(EPowerUp aPowerUp)
    {
        if (m_CurveFromPower.ContainsKey(aPowerUp))
        {
            return m_CurveFromPower[aPowerUp];
        }
        // Fallback for unmapped types. Callers such as IsPowerUpShown then fail the curve lookup.
        return ECurveId.INVALID_ALL;
    }

    /// <summary>
    /// Sets the flag that makes Update skip ticking, and also tells each power-up to pause.
    /// </summary>
    public void PausePowerUps()
    {
        m_IsPaused = true;
        for (int i = 0; i < m_Powerups.Count; i++)
        {
            BasePowerUp power = m_Powerups[i];
            power.Pause();
        }
    }

    public void ResumePowerUps()
    {
        m_IsPaused = false;
        for (int i = 0; i < m_Powerups.Count; i++)
        {
            BasePowerUp power = m_Powerups[i];
            power.Resume();
        }
    }

    /// <summary>
    /// Clears every cooldown and then saves right away. PrestigeReset uses this.
    /// </summary>
    public void ResetAllCooldown()
    {
        for (int i = 0; i < m_Powerups.Count; i++)
        {
            BasePowerUp power = m_Powerups[i];
            power.ResetCooldown();
        }
        
        MonoSingleton<SaveManager>.Instance.Save(this);
    }

    /// <summary>
    /// Scans the config list, which holds the same objects as the live list. Returns the first
    /// active fairy power-up in config order, or null if there is none.
    /// </summary>
    public EPowerUp? GetAnyFairyActivePowerUp()
    {
        for (int i = 0; i < m_PowerUpList.Count; i++)
        {
            if (m_PowerUpList[i].IsActive && m_PowerUpList[i].IsFairyPowerUp)
            {
                return m_PowerUpList[i].m_PowerUpType;
            }
        }

        return null;
    }

    /// <summary>
    /// Compares power-up types by plain enum equality.
    /// </summary>
    private class PowerUpEqualityComparer : IEqualityComparer<EPowerUp>
    {
        public static readonly PowerUpEqualityComparer instance = new PowerUpEqualityComparer();

        public bool Equals(EPowerUp aX, EPowerUp aY)
        {
            return aX == aY;
        }

        public int GetHashCode(EPowerUp aObj)
        {
            return aObj.GetHashCode();
        }
    }

    private void LogErrorCurveMissing(EPowerUp aPowerUp)
    {
        return;
    }
}

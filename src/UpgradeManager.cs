/*
 * Loads the finger, monster and power-up configs from Resources and tracks which upgrades are
 * unlocked and at which level. It charges juice through CurrencyManager when an upgrade is
 * unlocked or levelled up. Init loads the configs, sorts them and indexes them by curve id before
 * restoring state from SaveManager, because loading writes into that index. Unlock flags live on
 * the config objects and levels live in m_UpgradeLevel; OnSaveToFile writes both in a versioned
 * binary layout. Face-level changes and boss-wave exits trigger automatic unlocks, and prestige or
 * an app-version upgrade rebuilds the state from the configs.
 */
using FrimaEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using UnityEngine;

[FrimaManagerAttribute]
public class UpgradeManager : MonoSingleton<UpgradeManager>, ISavable
{
	/// <summary>
	/// Every loaded config keyed by curve id, locked or not; a later config with the same curve id
	/// replaces an earlier one, and all lookups and save/load go through this map.
	/// </summary>
	Dictionary<ECurveId, UpgradableConfig> m_UpgradeUnlocked = new Dictionary<ECurveId, UpgradableConfig>();
	/// <summary>
	/// Current level per curve id; an id with no entry reads as level 0 in GetObjectLevel.
	/// </summary>
	Dictionary<ECurveId, int> m_UpgradeLevel = new Dictionary<ECurveId, int>();
	
	/// <summary>
	/// Raised with curve id, resulting level and false after a level-up or a player-driven unlock.
	/// </summary>
	public FrimaEvent<ECurveId, int, bool> OnObjectUpgraded;
	public FrimaEvent<ECurveId> OnUpgradeUnlocked;

	/// <summary>
	/// Returned to SaveManager; OnLoadFromFile reads the monster section only from version 1 and
	/// the tutorial fields only from version 3.
	/// </summary>
	const int SAVE_VERSION = 3;

	public const string MONSTER_CONFIG_PATH = "Configs/Monsters";
	public const string POWERUP_CONFIG_PATH = "Configs/PowerUps";
	public const string FINGER_CONFIG_PATH = "Configs/FingerConfig";

	/// <summary>
	/// Monster configs only, sorted by unlock level; entries are cast to MonsterConfig and
	/// dereferenced, so only MonsterConfig assets may sit in the monster folder.
	/// </summary>
	List<UpgradableConfig> m_MonsterConfigs;
	/// <summary>
	/// Finger, monster and power-up configs together, sorted ascending by unlock level.
	/// </summary>
	List<UpgradableConfig> m_UpgradableConfigs;

	bool m_IsInitialized = false;
	public bool Initialized { get { return m_IsInitialized; } }

	protected override void Init()
	{
		// Configs must be loaded and indexed before Load, since OnLoadFromFile writes into
		// m_UpgradeUnlocked by key.
		InitConfigs();
        ProcessUpgradeUnlocked();
		// Registration must precede Load; when Load returns false, Reset is called for this
		// manager instead.
		SaveManager.Instance.Register(this, ApplicationConfig.ManagerId.UpgradeManager.ToString(), this);
		if (!SaveManager.Instance.Load(this))
			SaveManager.Instance.Reset(this);
		// Unlock checks run on every face-level change and, once all managers exist, after each
		// boss wave ends.
		LevelManager.Instance.OnFaceLevelChanged.Register(UnlockNewUpgrades, this);
		GameManager.ManagersCreated.Register(OnGameManagersCreated, this);
		m_IsInitialized = true;
	}

    private void InitConfigs()
    {
        m_UpgradableConfigs = new List<UpgradableConfig>(); // initialize list of upgradables

        // add finger power config
        UpgradableConfig fingerPowerConfig = Resources.Load<UpgradableConfig>(FINGER_CONFIG_PATH);
        // The finger config comes from a single asset path, unlike the folder loads below.
        m_UpgradableConfigs.Add(fingerPowerConfig);

        // add monster configs
        m_MonsterConfigs = Resources.LoadAll<UpgradableConfig>("Configs/Monsters/").ToList();
        // Monster unlock levels and seen flags go back to defaults each time configs are loaded,
        // before any saved values are applied.
        for (int i = 0; i < m_MonsterConfigs.Count; ++i)
        {
            (m_MonsterConfigs[i] as MonsterConfig).SetDefaultUnlockLevel();
            m_MonsterConfigs[i].UserSawUpgrade = false;
        }
        // add all of them to upgradables list
        m_UpgradableConfigs.AddRange(m_MonsterConfigs);

        // add all powerup configs to list
        UpgradableConfig[] powerUps = Resources.LoadAll<UpgradableConfig>("Configs/PowerUps/");
        m_UpgradableConfigs.AddRange(powerUps);

        // sort upgradables by level 
        m_UpgradableConfigs.Sort(SortUpgradableConfig);
        // Both lists use the same ascending unlock-level order, which also decides which monster
        // TryGetAnyFirstTImeUsageWaves finds first.
        m_MonsterConfigs.Sort(SortUpgradableConfig);
    }

	public void OnSaveToCloud(string a_GuidSave)
	{
	}

	public string OnLoadToCloud()
	{
		string result = string.Empty;
		return result;
	}

	public void OnSaveToFile(BinaryWriter a_BinWriter)
	{
		// Layout: unlock count, then per entry id, Unlocked, UserSawUpgrade; then level count and
		// id/level pairs; then monster count and per monster id, unlock level, mass, tutorial
		// index and tutorial completion. OnLoadFromFile reads in exactly this order.
		a_BinWriter.Write(m_UpgradeUnlocked.Count);
		foreach (KeyValuePair<ECurveId, UpgradableConfig> unlock in m_UpgradeUnlocked)
		{
			a_BinWriter.Write((int)unlock.Key);
			a_BinWriter.Write(unlock.Value.Unlocked);
			a_BinWriter.Write(unlock.Value.UserSawUpgrade);
		}
		a_BinWriter.Write(m_UpgradeLevel.Count);
		foreach (KeyValuePair<ECurveId, int> level in m_UpgradeLevel)
		{
			a_BinWriter.Write((int)level.Key);
			a_BinWriter.Write(level.Value);
		}
		a_BinWriter.Write(m_MonsterConfigs.Count);
		for (int i = 0; i < m_MonsterConfigs.Count; ++i)
		{
			a_BinWriter.Write((int)m_MonsterConfigs[i].m_CurveId);
			a_BinWriter.Write(m_MonsterConfigs[i].UnlockLevel);
			a_BinWriter.Write((m_MonsterConfigs[i] as MonsterConfig).m_Mass);
			a_BinWriter.Write((m_MonsterConfigs[i] as MonsterConfig).m_TutorialIndex);
			a_BinWriter.Write((m_MonsterConfigs[i] as MonsterConfig).m_IsTutorialComplete);
		}
	}

    public void OnLoadFromFile(System.IO.BinaryReader a_BinReader, int a_Version)
    {
        // Reads must mirror OnSaveToFile field by field, or every later value is misaligned.
        int count = a_BinReader.ReadInt32();

        for (int i = 0; i < count; ++i)
        {
            ECurveId key = (ECurveId)a_BinReader.ReadInt32();
            // Each saved id must already be a key placed by ProcessUpgradeUnlocked; the dictionary
            // indexer throws otherwise.
            m_UpgradeUnlocked[key].Unlocked = a_BinReader.ReadBoolean();
            m_UpgradeUnlocked[key].UserSawUpgrade = a_BinReader.ReadBoolean();
        }

        count = a_BinReader.ReadInt32();
        for (int i = 0; i < count; ++i)
        {
            ECurveId key = (ECurveId)a_BinReader.ReadInt32();
            // Levels overwrite whatever Init or Reset put in the map; ids not in the save keep
            // their current value.
            m_UpgradeLevel[key] = a_BinReader.ReadInt32();
        }

        // Version 0 saves end after the level section, so monster unlock levels fall back to their
        // defaults.
        if (a_Version == 0)
        {
            for (int i = 0; i < m_MonsterConfigs.Count; ++i)
            {
                (m_MonsterConfigs[i] as MonsterConfig).SetDefaultUnlockLevel();
            }
        }
        else
        {
            count = a_BinReader.ReadInt32();
            for (int i = 0; i < count; ++i)
            {
                int curveId = a_BinReader.ReadInt32();
                int level = a_BinReader.ReadInt32();
                float mass = a_BinReader.ReadSingle();
                // A saved id with no matching config still has all its fields read, keeping the
                // stream aligned, and is then skipped.
                MonsterConfig config = GetUpgradeConfig((ECurveId)curveId) as MonsterConfig;

				int tempIndex = 0;
				bool isCompleted = false;

				// Tutorial fields exist only from version 3; older saves start at index 0 and
				// count a monster as having finished its tutorial if it is already unlocked.
				if (a_Version >= 3)
				{
					tempIndex = a_BinReader.ReadInt32();
					isCompleted = a_BinReader.ReadBoolean();
				}
				else
				{
					tempIndex = 0;
                    isCompleted = config != null && config.Unlocked;
				}

                if (config != null)
                {
                    config.UnlockLevel = level;
                    config.m_Mass = mass;

                    config.m_TutorialIndex = tempIndex;
                    config.m_IsTutorialComplete = isCompleted;
                }
            }
        }
    }

    private void ProcessUpgradeUnlocked()
    {
        for (int i = 0; i < m_UpgradableConfigs.Count; ++i)
        {
            UpgradableConfig config = m_UpgradableConfigs[i];
            // Only configs whose requirement is UNLOCKED start unlocked; all others stay locked
            // until bought, reset or loaded from a save.
            config.Unlocked = config.m_RequirementType == UnlockRequirementType.UNLOCKED;
            m_UpgradeUnlocked[config.m_CurveId] = config;
        }
    }

    /// <summary>
    /// Runs when no save loads: only the finger level is set to 1; every other value stays as Init
    /// left it.
    /// </summary>
    public void OnResetData()
    {
        m_UpgradeLevel[ECurveId.FINGER] = 1;
    }
    
    public int GetSaveVersion()
    {
        return SAVE_VERSION;
    }

	public void CleanDataForAppVersionUpgrade(ApplicationVersion a_StartingVersion, ApplicationVersion a_TargetVersion)
	{
        if( a_TargetVersion.IsVersion(1, 1, 0, 0) )
        {
            // PRESTIGE UPGRADE - Reset everything and lock levels above initial levels
            InitConfigs();
            ProcessUpgradeUnlocked();
            m_UpgradeLevel.Clear();

            List<ECurveId> curveIds = Enum.GetValues(typeof(ECurveId)).Cast<ECurveId>().ToList();
            for ( int i = 0; i < curveIds.Count; i++ )
            {
                // Every enum value gets an entry, 1 or 0 depending on FORCE_START_FIRST_LEVEL, so
                // no id falls through to the missing-key case.
                m_UpgradeLevel[curveIds[i]] = Constant.FORCE_START_FIRST_LEVEL ? 1 : 0;
            }

            foreach (KeyValuePair<ECurveId, UpgradableConfig> item in m_UpgradeUnlocked )
            {
                // Finger-gated upgrades outside the power-up section reopen at once; everything
                // else, including every power-up, is locked.
                if ( item.Value.m_RequirementType == UnlockRequirementType.FINGER && item.Value.m_UpgradeSection != UpgradeScreen.UpgradeSection.PowerUps )
                {
                    item.Value.Unlocked = true;
                }
                else
                {
                    item.Value.Unlocked = false;
                }
            }

            foreach( UpgradableConfig upgradeConfig in m_MonsterConfigs)
            {
                MonsterConfig monster = upgradeConfig as MonsterConfig;

                // MonsterConfig is a Unity object, so this test is false for null or destroyed
                // instances.
                if (monster)
                {
                    monster.m_TutorialIndex = 0;
                    monster.m_IsTutorialComplete = false;
                }
            }

            // FINGER must exist as a key here; the indexer throws otherwise.
            m_UpgradeUnlocked[ECurveId.FINGER].Unlocked = true;
        }
	}
	
    protected void OnDestroy()
    {
        // Levels are dropped with the manager; GetObjectLevel on a destroyed instance would then
        // fail.
        if (m_UpgradeLevel!=null)
        {
            m_UpgradeLevel.Clear();
            m_UpgradeLevel = null;
        }

        // Unregistering happens only while the other singletons still exist.
        if ( LevelManager.IsInstantiated )
        {
            LevelManager.Instance.OnFaceLevelChanged.Unregister(UnlockNewUpgrades);
        }

        if ( SaveManager.IsInstantiated )
        {
            SaveManager.Instance.Unregister(this);
        }

        base.OnDestroy();
    }

    void OnGameManagersCreated( )
    {
        // Waits for ManagersCreated because the spawn manager may not exist during Init.
        SpawnManager.Instance.ExitBossWave.Register(UnlockNewUpgrades, this);
    }

    void UnlockNewUpgrades()
    {
        // UnlockUpgrade still deducts the unlock price, so only affordable face-level upgrades
        // open here; aFromPlayer is false, so OnObjectUpgraded does not fire.
        for (int i = 0; i < m_UpgradableConfigs.Count; ++i)
        {
            UpgradableConfig config = m_UpgradableConfigs[i];
            if (config.m_RequirementType == UnlockRequirementType.FACE_LEVEL &&
                config.m_UpgradeSection != UpgradeScreen.UpgradeSection.PowerUps &&
                !UpgradeIsUnlocked(config.m_CurveId) &&
                CanUnlockUpgrade(config.m_CurveId))
            {
                UnlockUpgrade(config.m_CurveId, false, false);
            }
        }
    }
	
    int SortUpgradableConfig(UpgradableConfig aA, UpgradableConfig aB)
    {
        // Ascending order: levels 5 and 2 give 3, so level 2 sorts first; List.Sort is not stable,
        // so configs with equal levels may swap.
        return aA.UnlockLevel - aB.UnlockLevel;
    }

    public UpgradableConfig GetUpgradeConfig(ECurveId aCurveId)
    {
        UpgradableConfig config = null;
        // Returns the config whatever its unlocked state, or null for an unknown id.
        if (m_UpgradeUnlocked.TryGetValue(aCurveId, out config))
        {
            return config;
        }
        return null;
    }

    public List<UpgradableConfig> GetUpgradableConfigs()
    {
        // Returns the live list, so a caller that changes it changes the manager's data.
        return m_UpgradableConfigs;
    }
	
    public List<UpgradableConfig> GetMonsterConfigs()
    {
        return m_MonsterConfigs;
    }

    /**
     * Is upgrade unlocked
     */
    public bool UpgradeIsUnlocked(ECurveId aCurveId)
    {
        UpgradableConfig config = GetUpgradeConfig(aCurveId);
        return config != null && config.Unlocked;
    }

    /**
     * Is unlock requirement fulfilled
     */
    public bool UpgradeUnlockRequirementFulfilled(ECurveId aCurveId)
    {
        UpgradableConfig config = GetUpgradeConfig(aCurveId);
        // Prestige is tested before the config lookup, so it needs no config to exist.
        if (aCurveId == ECurveId.PRESTIGE)
        {
            return PrestigeManager.Instance.CanPrestige();
        }
        else if (config == null)
        {
            return false;
        }
        else if (config.m_RequirementType == UnlockRequirementType.FACE_LEVEL)
        {
            // With UnlockLevel 4: a furthest face of 5 passes; 4 passes only if no mega boss
            // follows the planet before the current face; 3 fails.
            if (StarManager.Instance.FurthestAccesibleFace == config.UnlockLevel &&
                !LevelManager.Instance.IsMegaBossAfterThisPlanet(LevelManager.Instance.FaceLevel - 1))
            {
                return true;
            }
            else if (StarManager.Instance.FurthestAccesibleFace > config.UnlockLevel)
            {
                return true;
            }
            return false;
        }
        else if (config.m_RequirementType == UnlockRequirementType.FINGER)
        {
            // For example, an upgrade with UnlockLevel 10 opens once the finger reaches level 10,
            // buff levels included.
            return UpgradeManager.Instance.GetObjectLevel(ECurveId.FINGER) >= config.UnlockLevel;
        }
        else if (config.m_RequirementType == UnlockRequirementType.UNLOCKED)
        {
            return true;
        }
        return false;
    }

    /**
     * Gets unlock upgrade price
     */
    public MobUnit GetUnlockUpgradePrice(ECurveId aCurveId)
    {
        UpgradableConfig config = GetUpgradeConfig(aCurveId);
        if (config == null)
        {
            // An unknown id costs zero.
            return (MobUnit)0d;
        }
        return config.m_UnlockPrice;
    }

    public bool CanUnlockUpgrade(ECurveId aCurveId, bool isUsingEarlyUnlock = false)
    {
        UpgradableConfig config = GetUpgradeConfig(aCurveId);
        if (config == null)
        {
            return false;
        }
        // An early unlock skips the requirement but never the juice check.
        if (!UpgradeUnlockRequirementFulfilled(aCurveId) && !isUsingEarlyUnlock)
        {
            return false;
        }

        MobUnit upgradePrice = GetUnlockUpgradePrice(aCurveId);
        return CurrencyManager.Instance.JuiceQuantity >= upgradePrice;
    }

    /**
     * Tries to unlock upgrade
     */
    public void UnlockUpgrade(ECurveId aCurveId, bool isUsingEarlyUnlock = false, bool aFromPlayer = true)
    {
        UpgradableConfig config = GetUpgradeConfig(aCurveId);
        if (config == null)
        {
            return;
        }
        // Already unlocked upgrades are not charged again.
        if (config.Unlocked)
        {
            return;
        }

        if (!UpgradeUnlockRequirementFulfilled(aCurveId) && !isUsingEarlyUnlock)
        {
            return;
        }

        MobUnit upgradePrice = GetUnlockUpgradePrice(aCurveId);
        if (!CanUnlockUpgrade(aCurveId, isUsingEarlyUnlock))
        {
            return;
        }

        // Juice is taken before the flag is set; the negative amount deducts the price.
        CurrencyManager.Instance.AddJuice(-upgradePrice, CurrencyManager.JuiceSource.UPGRADE);

        config.Unlocked = true;
        // This save records the unlock before the level is written; the save at the end adds the
        // level.
        SaveManager.Instance.Save(this);

        int startUpgradeLevel = 1;
        if (FactoryFormula.usingSameLevel)
        {
            // With this flag, monsters start at half the face level: face level 7 gives 3, and
            // face level 1 gives 0, raised to 1.
            bool isMonsterConfig = m_MonsterConfigs.Any(conf => conf.m_CurveId == aCurveId);
            if (isMonsterConfig)
            {
                // Set its level to be current level / 2
                startUpgradeLevel = Math.Max(1, LevelManager.Instance.FaceLevel / 2);
            }
        }
	    // Overwrites any level the id already had.
	    m_UpgradeLevel[aCurveId] = startUpgradeLevel;

        // Fire events
        OnUpgradeUnlocked.Invoke(aCurveId);
        // Automatic unlocks announce only the unlock, not a level change.
        if (aFromPlayer)
            OnObjectUpgraded.Invoke(aCurveId, startUpgradeLevel, false);

        SaveManager.Instance.Save(this);
    }
	
    /**
     * Gets the level of the specified object
     */
    public int GetObjectLevel(ECurveId aCurveId)
    {
        // An active buff overrides the stored level.
        if (BuffManager.Instance.Contains(aCurveId))
        {
            return BuffManager.Instance.GetBuffLevel(aCurveId);
        }
	    // Missing ids read as 0 instead of throwing.
	    if (!m_UpgradeLevel.ContainsKey(aCurveId))
		    return 0;
        return m_UpgradeLevel[aCurveId];
    }
	
    /**
     * Gets the max level
     */
    public int GetObjectMaxLevel(ECurveId aCurveId)
    {
        return FormulaManager.Instance.GetCurveMaxLevel(aCurveId);
    }

    public void AssureUnlock(ECurveId aCurveId)
    {
        if (!UpgradeIsUnlocked(aCurveId))
        {
            UpgradableConfig config = GetUpgradeConfig(aCurveId);
            // Sets the flag only: no charge, no events and no save.
            if (config != null && !config.Unlocked)
            {
                config.Unlocked = true;
            }
        }
	}

    /**
     * Can upgrade object
     */
	public bool CanUpgradeObject(ECurveId aCurveId)
	{
		if (!UpgradeIsUnlocked(aCurveId))
		{
			return false;
		}
		MobUnit upgradePrice = GetObjectUpgradePrice(aCurveId);
		// Price is for the current level; the max level must be strictly above it, so a maxed
		// object can never be bought again.
		return CurrencyManager.Instance.JuiceQuantity >= upgradePrice && FormulaManager.Instance.GetCurveMaxLevel(aCurveId) > GetObjectLevel(aCurveId);
	}

    public bool IsMaxLevel(ECurveId aCurveId)
    {
        return GetObjectLevel(aCurveId) >= GetObjectMaxLevel(aCurveId);
    }

    /**
     * Upgrades the specified object
     */
	public void UpgradeObject(ECurveId aCurveId, bool aSkipSave = false)
	{
		// Locked, unaffordable or maxed objects return silently.
		if( !CanUpgradeObject(aCurveId) ) return;

		MobUnit upgradePrice = GetObjectUpgradePrice(aCurveId);
		CurrencyManager.Instance.AddJuice(-upgradePrice, CurrencyManager.JuiceSource.UPGRADE);
		if (!m_UpgradeLevel.ContainsKey(aCurveId))
			m_UpgradeLevel[aCurveId] = 0;
		m_UpgradeLevel[aCurveId]++;
        // With aSkipSave the caller must persist the new level itself.
        if (!aSkipSave)
    		SaveManager.Instance.Save(this);

        OnObjectUpgraded.Invoke(aCurveId, m_UpgradeLevel[aCurveId], false);
		
		Dictionary<string, object> analyticsParams = new Dictionary<string, object>();

		// Only the three power-ups send analytics, and their Level value is read after the
		// increment, so it is the new level.
		if (aCurveId == ECurveId.ARMAGEDDON_POWERUP || aCurveId == ECurveId.FINGER_POWERUP || aCurveId == ECurveId.MONSTER_POWERUP)
		{
			analyticsParams.Add(AnalyticsManager.Instance.PlayerPersonaID, AnalyticsManager.Instance.PlayerPersona);
            analyticsParams.Add("Level", UpgradeManager.Instance.GetObjectLevel(aCurveId) );
			analyticsParams.Add(AnalyticsManager.Instance.SessionPlayedID, AnalyticsManager.Instance.SessionPlayed);
			analyticsParams.Add(AnalyticsManager.Instance.PerfectWaveRatioID, AnalyticsManager.Instance.GetPerfectWaveRatio());
		}
		
		switch (aCurveId)
		{
        case ECurveId.ARMAGEDDON_POWERUP:
			ReportingUtil.SendEvent("PowerUp_Armageddon_Upgraded", analyticsParams, true);
			break;
		case ECurveId.FINGER_POWERUP:
			ReportingUtil.SendEvent("PowerUp_FingerDamage_Upgraded", analyticsParams, true);
			break;
		case ECurveId.MONSTER_POWERUP:
			ReportingUtil.SendEvent("PowerUp_MonsterDamage_Upgraded", analyticsParams, true);
			break;
		// A finger level-up may satisfy the FINGER requirement of a power-up; these events only
		// announce it, without setting Unlocked or charging juice.
		case ECurveId.FINGER:
		    // Test power ups
            if (!UpgradeIsUnlocked(ECurveId.FINGER_POWERUP) && UpgradeUnlockRequirementFulfilled(ECurveId.FINGER_POWERUP))
            {
                OnUpgradeUnlocked.Invoke(ECurveId.FINGER_POWERUP);
                GameManager.Instance.ShowGameUI();
            }
            if (!UpgradeIsUnlocked(ECurveId.MONSTER_POWERUP) && UpgradeUnlockRequirementFulfilled(ECurveId.MONSTER_POWERUP))
            {
                OnUpgradeUnlocked.Invoke(ECurveId.MONSTER_POWERUP);
                GameManager.Instance.ShowGameUI();
            }
            if (!UpgradeIsUnlocked(ECurveId.ARMAGEDDON_POWERUP) && UpgradeUnlockRequirementFulfilled(ECurveId.ARMAGEDDON_POWERUP))
            {
                OnUpgradeUnlocked.Invoke(ECurveId.ARMAGEDDON_POWERUP);
                GameManager.Instance.ShowGameUI();
            }
            
            // Test prestige
            if (PrestigeManager.Instance.CanPrestige())
            {
                // Fired on every finger level-up while prestige is available.
                OnUpgradeUnlocked.Invoke( ECurveId.PRESTIGE );
            }
            break;
		}
	}

    /**
     * Gets the price to upgrade the specified object
     */
	public MobUnit GetObjectUpgradePrice(ECurveId aCurveId)
	{
	    // The price is read from the curve at the current level, the cost of reaching the next
	    // one.
	    int curLevel = GetObjectLevel(aCurveId);
	    return FormulaManager.Instance.GetMobUnitValue( aCurveId, ECurveProperty.PRICE_JUICE, curLevel );
	}

    /**
     * Gets the increase in mob unit after an upgrade
     */
    public MobUnit GetObjectIncreaseOnUpgradeMobUnit(ECurveId aCurveId, ECurveProperty aProperty)
    {
        int curLevel = GetObjectLevel(aCurveId);
        // At level 3 this returns the curve value at 4 minus the value at 3.
        int nextLevel = (curLevel + 1);
		MobUnit nextValue = FormulaManager.Instance.GetMobUnitValue(aCurveId, aProperty, nextLevel);
		MobUnit value = FormulaManager.Instance.GetMobUnitValue(aCurveId, aProperty, curLevel);
		return nextValue - value;
    }

    /**
     * Gets the increase in float value after an upgrade
     */
    public float GetObjectIncreaseOnUpgradeFloat(ECurveId aCurveId, ECurveProperty aProperty)
    {
        int curLevel = GetObjectLevel(aCurveId);
        int nextLevel = (curLevel + 1);
		float nextValue = FormulaManager.Instance.GetFloatValue(aCurveId, aProperty, nextLevel);
		float value = FormulaManager.Instance.GetFloatValue(aCurveId, aProperty, curLevel);
		return nextValue - value;
    }

    /**
     * Gets the increase in float value after an upgrade at a given level
     */
    public float GetObjectIncreaseOnUpgradeFloat(ECurveId aCurveId, ECurveProperty aProperty, int currentLevel)
    {
        // Same difference, taken from the given level instead of the stored one.
        int nextLevel = (currentLevel + 1);
		float nextValue = FormulaManager.Instance.GetFloatValue(aCurveId, aProperty, nextLevel);
		float value = FormulaManager.Instance.GetFloatValue(aCurveId, aProperty, currentLevel);
		return nextValue - value;
    }

    public void PrestigeReset()
    {
        InitConfigs();
        ProcessUpgradeUnlocked();
        m_UpgradeLevel.Clear();

        List<ECurveId> curveIds = Enum.GetValues(typeof(ECurveId)).Cast<ECurveId>().ToList();
        for ( int i = 0; i < curveIds.Count; i++ )
        {
            m_UpgradeLevel[curveIds[i]] = Constant.FORCE_START_FIRST_LEVEL ? 1 : 0;
        }

        foreach (KeyValuePair<ECurveId, UpgradableConfig> item in m_UpgradeUnlocked )
        {
            if ( item.Value.m_RequirementType == UnlockRequirementType.FINGER && item.Value.m_UpgradeSection != UpgradeScreen.UpgradeSection.PowerUps )
            {
                item.Value.Unlocked = true;
            }
            else
            {
                item.Value.Unlocked = false;
            }
        }

        m_UpgradeUnlocked[ECurveId.FINGER].Unlocked = true;
        // Face level 9 gives finger level 4; face levels below 2 give 1.
        m_UpgradeLevel[ECurveId.FINGER] = Math.Max( 1, LevelManager.Instance.FaceLevel / 2 );

        // Unlock face level upgrades
        UnlockNewUpgrades();

        // Unlock and level up power ups
        for (int i = 0; i < m_UpgradableConfigs.Count; ++i)
        {
            UpgradableConfig config = m_UpgradableConfigs[i];
            // Face-level power-ups unlock free at the reset level; finger-gated power-ups stay
            // locked.
            if (config.m_RequirementType == UnlockRequirementType.FACE_LEVEL && config.m_UpgradeSection == UpgradeScreen.UpgradeSection.PowerUps )
            {
                config.Unlocked = true;
                m_UpgradeLevel[config.m_CurveId] = GetResetPowerupLevel( config.m_CurveId );
            }
        }

    }

    int GetResetPowerupLevel( ECurveId a_Id )
    {
        // Face level 13 gives 2; face level 5 gives 0, raised to 1.
        return Mathf.Max( 1, LevelManager.Instance.FaceLevel / 6 );
    }

    /**
    * returns number of all monsters
    */
    public int TotalMonsterCount 
    {
        get 
        {
            return m_MonsterConfigs.Count;
        }
    }
    //#############################################
    // TUTORIAL 
    //#############################################

    public void SkipMonsterTutorial(ECurveId aCurveId)
    {
        MonsterConfig targetConfig = null;
        targetConfig = GetMonsterConfigs().Find(x => x.m_CurveId == aCurveId) as MonsterConfig;
        if (targetConfig)
        {
            // For any tutorial list shorter than 999, the index check in
            // TryGetAnyFirstTImeUsageWaves then fails; the completion flag is left as it was.
            targetConfig.m_TutorialIndex = 999;
        }
    }


    public General.Pair<WaveConfig, ECurveId> TryGetAnyFirstTImeUsageWaves()
    {
        // Takes the first match in unlock-level order: an unlocked monster whose tutorial is not
        // marked complete and whose index is still inside its wave list.
        MonsterConfig targetConfig = null;
         
        // find first unlocked monster config whose tutorial is not finished
        targetConfig = GetMonsterConfigs().Find(x => 
            {
                // Non-monster entries become null and are skipped.
                MonsterConfig m = (x) as MonsterConfig;

                // check if tutorial index in and tutorial is not completed, unlocked
                if (m && 
                    m.m_TutorialIndex < m.m_TutorialWaveList.Count &&
                    m.Unlocked &&
                    !m.m_IsTutorialComplete )
                {
                    return true;
                }
                return false;
            }) as MonsterConfig;

        if (targetConfig)
        {
            // The index was checked against the list length above, so this read is in range.
            var waveConfig = targetConfig.m_TutorialWaveList[targetConfig.m_TutorialIndex];
            var monsterCurveId = targetConfig.m_CurveId;
            return new General.Pair<WaveConfig, ECurveId>(waveConfig, monsterCurveId);
        }
        // Null when no monster has tutorial waves pending.
        return null;
    }

    public void IncrementMonsterTutorialIndex(WaveConfig aWaveConfig)
    {
        // Every monster whose tutorial list contains this wave advances, not just the first; Cast
        // throws if any entry is not a MonsterConfig.
        var list = GetMonsterConfigs().Cast<MonsterConfig>().ToList().FindAll(x => x.m_TutorialWaveList.Contains(aWaveConfig));

        for (int i = 0; i < list.Count; i++)
        {
            MonsterConfig c = list[i];
            c.m_TutorialIndex++;

            // tutorial is completed
            if (c.m_TutorialIndex >= c.m_TutorialWaveList.Count && !c.m_IsTutorialComplete)
            {
                // Completion is set once the index reaches the list length, e.g. the third step of
                // a three-wave list.
                c.m_IsTutorialComplete = true;
            }
        }
    }


    public List<ECurveId> GetUnlockedMonstersCurveIdList()
    {
        MonsterConfig monsterConfig;
        List<ECurveId> curveIds = new List<ECurveId>();

        // Ids come back in m_MonsterConfigs order, ascending by unlock level.
        foreach (UpgradableConfig monster in m_MonsterConfigs)
        {
            monsterConfig = monster as MonsterConfig;
            if (monsterConfig != null && monsterConfig.Unlocked)
            {
                curveIds.Add(monsterConfig.m_CurveId);
            }
        }
        return curveIds;
    }

}

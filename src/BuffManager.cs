using System.Collections.Generic;
using System.Linq;
using FrimaEngine;
using UnityEngine;


 /// <summary>
 /// Owns the levels of unlocked buffs, the buffs currently offered for unlock and the reroll count,
 /// and precomputes the curve multipliers they produce.
 /// </summary>
 [FrimaManager]
 public class BuffManager : MonoSingleton<BuffManager>, ISavable {
 	private const int SAVE_VERSION							    = 1;
  	private const string BUFF_CONFIG_PATH 					    = "Configs/Buffs";
	public const int MAX_AVAILABLE_UNLOCK_BUFF 				    = 3;
   	 
 	//--------------------------------- DATA ---------------------------------
 	private bool                                                m_Initialized;
	public bool Initialized { get { return m_Initialized; } }

  	//---------- Delegates
  	public FrimaEvent OnBuffRefreshed;
 	public FrimaEvent<BuffConfig> OnBuffUnlocked;
  	public FrimaEvent OnBuffUpgraded;

  	//--------------------------------- DATA ---------------------------------

  	// All current data
  	private List<BuffConfig> 							        m_BuffConfigs;                      // All buff config files
   /// <summary>
   /// Keyed by the config's m_CurveId. Load drops entries whose level is 0 or less.
   /// </summary>
   private Dictionary<ECurveId, int>                           m_BuffLevel;                        // Current level of every buff unlocked <config name, level>
   private Dictionary<ECurveId, BuffConfig> 				    m_BuffDic;				           
   private Dictionary<Buff, int>                               m_TemporaryBuffs;                   // Temporary buff purchased from IAP (for now, this IAP is the only one using buffs)
  	/// <summary>
  	/// When filled by RerollBuffs, holds at most MAX_AVAILABLE_UNLOCK_BUFF distinct locked buffs.
  	/// </summary>
  	private List<BuffConfig> 						            m_RandomAvailableBuffs = new List<BuffConfig>();	// Every buff that can be unlocked at the moment

  	// Every multiplier for curves <curve id, <curve property, value of the multiplier>>
  	private Dictionary<ECurveId, Dictionary<ECurveProperty, float>> m_PrecomputedBuffMultiplier;

	private int m_NbRerolls = 0;

 	/// <summary>
 	/// Order matters. Configs must exist before Load maps saved buff types to them, and Reset
 	/// creates the dictionaries that Load clears and fills.
 	/// </summary>
 	protected override void Init() {
		InitConfigs();
		SaveManager.Instance.Register(this, ApplicationConfig.ManagerId.BuffManager.ToString(), this);
		SaveManager.Instance.Reset(this);
		SaveManager.Instance.Load(this);
		m_Initialized = true;
 	}

	private void InitConfigs () {
       m_BuffConfigs   = Resources.LoadAll<BuffConfig>(BUFF_CONFIG_PATH).ToList();
       // Local dictionnary
       m_BuffDic       = new Dictionary<ECurveId, BuffConfig>();
       foreach (BuffConfig buffConf in m_BuffConfigs) {
           // If two configs share a curve id, the last one loaded wins.
           m_BuffDic[buffConf.m_CurveId] = buffConf;
       }
	}

	#region ISavable
	public void OnSaveToCloud(string a_GuidSave) {}
	public string OnLoadToCloud() {
		string ret = string.Empty;
		return ret;
	}

  /// <summary>
  /// Layout: level count, then pairs of (buff type, level), then offer count, then buff types, then
  /// reroll count. Entries are stored by EBuff value, so those enum values must stay stable across
  /// saves.
  /// </summary>
  public void OnSaveToFile(System.IO.BinaryWriter a_BinWriter) {

    // --- Buffs --- //
    a_BinWriter.Write(m_BuffLevel.Count);
    foreach (KeyValuePair<ECurveId, int> buffPair in m_BuffLevel) {
      a_BinWriter.Write((int)m_BuffDic[buffPair.Key].m_Buff.m_BuffType);
      a_BinWriter.Write(buffPair.Value);
    }

    // --- Available random buffs --- //
    a_BinWriter.Write(m_RandomAvailableBuffs.Count);
    for (int i = 0 ; i < m_RandomAvailableBuffs.Count ; ++i) {
      a_BinWriter.Write((int)m_RandomAvailableBuffs[i].m_Buff.m_BuffType);
    }

	a_BinWriter.Write(m_NbRerolls);

  }

  /// <summary>
  /// Saved buff types with no matching config are skipped. Every config sharing a type receives the
  /// level. IAP_DOUBLE_JUICE is never restored into the offer.
  /// </summary>
  public void OnLoadFromFile(System.IO.BinaryReader a_BinReader, int a_Version) {

    // --- Buffs --- //
    m_BuffLevel.Clear();
    int listLength = a_BinReader.ReadInt32();
    for (int i = 0 ; i < listLength ; ++i) {
      EBuff eBuff = (EBuff)a_BinReader.ReadInt32();
      int level = a_BinReader.ReadInt32();
      // We must find the config corresponding to the buff ID
      for (int j = 0 ; j < m_BuffConfigs.Count ; ++j) {
        if (m_BuffConfigs[j].m_Buff.m_BuffType == eBuff) {
          if (level > 0) {
            m_BuffLevel[m_BuffConfigs[j].m_CurveId] = level;
          }
        }
      }
    }

    // --- Available random buffs --- //
    listLength = a_BinReader.ReadInt32();
    m_RandomAvailableBuffs.Clear();
    for (int i = 0 ; i < listLength ; ++i) {
      EBuff eBuff = (EBuff)a_BinReader.ReadInt32();
      for (int j = 0 ; j < m_BuffConfigs.Count ; ++j) {
        if (m_BuffConfigs[j].m_Buff.m_BuffType == eBuff 
            && m_BuffConfigs[j].m_Buff.m_CurveId != ECurveId.IAP_DOUBLE_JUICE)
        {
          m_RandomAvailableBuffs.Add(m_BuffConfigs[j]);
        }
      }
    }

    RefreshBuffs();

		// Version 0 files end before the reroll count, so it restarts at 0.
		if (a_Version >= 1) {
			m_NbRerolls = a_BinReader.ReadInt32();
		} else {
			m_NbRerolls = 0;
		}

  }

  public void OnResetData()
  {
	// The dictionaries must exist before RefreshBuffs iterates them.
	m_TemporaryBuffs = new Dictionary<Buff, int>();
    m_BuffLevel = new Dictionary<ECurveId, int>();
    m_PrecomputedBuffMultiplier = new Dictionary<ECurveId, Dictionary<ECurveProperty, float>>();
    RefreshBuffs();
	m_NbRerolls = 0;
  }

	public int GetSaveVersion() { return SAVE_VERSION; }

  public void CleanDataForAppVersionUpgrade(ApplicationVersion a_StartingVersion, ApplicationVersion a_TargetVersion) {
    // For this target version, all buff progress and the current offer are wiped.
    if (a_TargetVersion.IsVersion(1, 1, 0, 0)) {
      InitConfigs();
      m_TemporaryBuffs = new Dictionary<Buff, int>();
      m_BuffLevel   = new Dictionary<ECurveId, int>();
      m_PrecomputedBuffMultiplier = new Dictionary<ECurveId, Dictionary<ECurveProperty, float>>();
	  m_RandomAvailableBuffs.Clear();
    }
  }
	#endregion
  
  	protected void OnDestroy () {
  		if (m_BuffLevel != null) {
  			m_BuffLevel.Clear();
  			m_BuffLevel = null;
  		}
  		if (m_TemporaryBuffs != null) {
  			m_TemporaryBuffs.Clear();
  			m_TemporaryBuffs = null;
  		}
  		if (m_PrecomputedBuffMultiplier != null) {
  			m_PrecomputedBuffMultiplier.Clear();
  			m_PrecomputedBuffMultiplier = null;
  		}
  		

  		if (SaveManager.IsInstantiated) { SaveManager.Instance.Unregister(this); }

  		base.OnDestroy();
  	}

    //------------------------------- METHODS --------------------------------
    
    /**
     * Precompute the multiplier resulting of all our buffs on all curves.
     * **/
    public void RefreshBuffs () {

      // Clear the previous multiplier
      foreach (KeyValuePair<ECurveId, Dictionary<ECurveProperty, float>> entry in m_PrecomputedBuffMultiplier) {
        // Inner dictionaries are emptied, not removed, so a curve key can remain with no
        // properties.
        entry.Value.Clear();
      }

      // Get the multiplier of every curves for each buff purchased
      foreach (KeyValuePair<ECurveId, int> entry in m_BuffLevel) {
        BuffConfig buffConf = m_BuffDic[entry.Key];
        Buff buff = buffConf.m_Buff;

        // If it's the first buff of this type, add it to the dictionary
        if (!m_PrecomputedBuffMultiplier.ContainsKey(buff.m_AffectedCurveId)) {
          m_PrecomputedBuffMultiplier.Add(buff.m_AffectedCurveId, new Dictionary<ECurveProperty, float>());
        }
        if (!m_PrecomputedBuffMultiplier[buff.m_AffectedCurveId].ContainsKey(buff.m_AffectedCurveProperty)) {
          m_PrecomputedBuffMultiplier[buff.m_AffectedCurveId].Add(buff.m_AffectedCurveProperty, 0.0f);
        }

        // Contributions to the same curve and property add up, e.g. buffs giving 0.5 and 0.25
        // store 0.75. The value uses the Buff's own m_CurveId at the stored level.
        m_PrecomputedBuffMultiplier[buff.m_AffectedCurveId][buff.m_AffectedCurveProperty] += FormulaManager.Instance.GetFloatValue(buff.m_CurveId, ECurveProperty.MULTIPLIER, entry.Value);
      }

      // Get the multiplier of every curves for each temporary buff purchased
      foreach (KeyValuePair<Buff, int> entry in m_TemporaryBuffs) {
        Buff buff = entry.Key;

        // If it's the first buff of this type, add it to the dictionary
        if (!m_PrecomputedBuffMultiplier.ContainsKey(buff.m_AffectedCurveId)) {
          m_PrecomputedBuffMultiplier.Add(buff.m_AffectedCurveId, new Dictionary<ECurveProperty, float>());
        }
        if (!m_PrecomputedBuffMultiplier[buff.m_AffectedCurveId].ContainsKey(buff.m_AffectedCurveProperty)) {
          m_PrecomputedBuffMultiplier[buff.m_AffectedCurveId].Add(buff.m_AffectedCurveProperty, 0.0f);
        }

        m_PrecomputedBuffMultiplier[buff.m_AffectedCurveId][buff.m_AffectedCurveProperty] += FormulaManager.Instance.GetFloatValue(buff.m_CurveId, ECurveProperty.MULTIPLIER, entry.Value);
      }

      // Fired on every refresh, including after load, reset and temporary buff changes.
      OnBuffRefreshed.Invoke();
    }


	/**
	 * Return every buff that have not been unlocked.
	 * **/
	private List<BuffConfig> GetLockedBuffListCopy() {
		List<BuffConfig> result = new List<BuffConfig>();
		for (int i = 0 ; i < m_BuffConfigs.Count ; ++i) {
		  if (!m_BuffLevel.ContainsKey(m_BuffConfigs[i].m_CurveId)
		      && m_BuffConfigs[i].m_CurveId != ECurveId.IAP_DOUBLE_JUICE) {
		    result.Add(m_BuffConfigs[i]);
		  }
		}
		return result;
	}
    
    /**
     * Get the multiplier of this property on this curve.
     * **/
    public float GetCurveMultiplier(ECurveId aCurveId, ECurveProperty aCurveProperty, float aDefault = 1) {
        float result = 1.0f;
        bool useDefault = true;
      
      // Curve multiplier
      if (m_PrecomputedBuffMultiplier.ContainsKey(aCurveId) && m_PrecomputedBuffMultiplier[aCurveId].ContainsKey(aCurveProperty)) {
        result      *= m_PrecomputedBuffMultiplier[aCurveId][aCurveProperty];
        useDefault  = false;
      }

      // Multiplier for every curves
      if (m_PrecomputedBuffMultiplier.ContainsKey(ECurveId.INVALID_ALL) && m_PrecomputedBuffMultiplier[ECurveId.INVALID_ALL].ContainsKey(aCurveProperty)) {
        result      *= m_PrecomputedBuffMultiplier[ECurveId.INVALID_ALL][aCurveProperty];
        useDefault = false;
      }
      
      // Generic multiplier for damage
      if (aCurveProperty == ECurveProperty.INVALID 
          || aCurveProperty == ECurveProperty.DAMAGE
          || aCurveProperty == ECurveProperty.FORCE)
      {
        // Curve multiplier
        if (m_PrecomputedBuffMultiplier.ContainsKey(aCurveId) && m_PrecomputedBuffMultiplier[aCurveId].ContainsKey(ECurveProperty.DPS_AND_DAMAGE)) {
          result      *= m_PrecomputedBuffMultiplier[aCurveId][ECurveProperty.DPS_AND_DAMAGE];
          useDefault  = false;
        }

        // Multiplier for every curves
        if (m_PrecomputedBuffMultiplier.ContainsKey(ECurveId.INVALID_ALL) && m_PrecomputedBuffMultiplier[ECurveId.INVALID_ALL].ContainsKey(ECurveProperty.DPS_AND_DAMAGE)) {
          result      *= m_PrecomputedBuffMultiplier[ECurveId.INVALID_ALL][ECurveProperty.DPS_AND_DAMAGE];
          useDefault  = false;
        }
      }

      if (ECurveIdUtil.CurveIsMonster(aCurveId) && aCurveId != ECurveId.ALL_MONSTERS) {
        result *= GetCurveMultiplier(ECurveId.ALL_MONSTERS, aCurveProperty, 1);

        useDefault  = false;
      }

      // Use default?
      if (useDefault) {
        result = aDefault;
      }

      return result; 
    }



  //------------------------- BUFF UNLOCK/UPGRADE --------------------------
  
    /**
     * Get every currently unlocked buffs, <config name, level>
     * **/
     public Dictionary<ECurveId, int> GetUnlockedBuff() {
       // Returns the live dictionary. Changes made through it skip RefreshBuffs and saving.
       return m_BuffLevel;
     }


  //------------------------ RANDOM BUFF UNLOCK ----------------------------

    /**
     * Return the next randomly picked list of buffs available for unlocking
     * **/
    public List<BuffConfig> GetRandomBuffsToUnlock() {
      if (m_RandomAvailableBuffs == null || m_RandomAvailableBuffs.Count == 0) {
        // When no locked buffs remain, the offer stays empty, so every call rerolls, increments
        // m_NbRerolls and saves.
        return RerollBuffs();
      }
      return m_RandomAvailableBuffs;
    }

	public int GetRerollBuffPrice() {
		// The reroll count is the curve level, so a player who has never rerolled pays the level 0
		// price.
		return FormulaManager.Instance.GetIntValue(ECurveId.BUFF_REROLL_PRICE, ECurveProperty.PRICE_HARD_CURRENCY, m_NbRerolls);
	}

	public bool CanPayReroll() {
		// With MAX_AVAILABLE_UNLOCK_BUFF locked buffs or fewer, a reroll would offer the same set.
		bool ret = GetLockedBuffListCopy().Count > MAX_AVAILABLE_UNLOCK_BUFF;
		return ret;
	}

    /**
     * Randomly pick new buffs for unlocking, and return the list
     * **/
    public List<BuffConfig> RerollBuffs () {

      m_RandomAvailableBuffs.Clear();

      // Make a copy of locked buff list (to keep the integrity of original list)
	  List<BuffConfig> lockedBuffs = GetLockedBuffListCopy();

      // Picks without replacement, so the offer never holds duplicates.
      int maxBuffs = Mathf.Min(MAX_AVAILABLE_UNLOCK_BUFF, lockedBuffs.Count);
      for (int i = 0 ; i < maxBuffs ; ++i) {
        // The int overload excludes the max value, so the index stays in range.
        int randomValue = Random.Range(0, lockedBuffs.Count);
        
        BuffConfig newRandomBuff = lockedBuffs[randomValue];
        m_RandomAvailableBuffs.Add(newRandomBuff);

        lockedBuffs.RemoveAt(randomValue);
      }

	  // Also counts rerolls triggered by a paid unlock or by an empty offer.
	  m_NbRerolls++;

		// We save to make sure the reroll is saved.
		SaveManager.Instance.Save(this);

      return m_RandomAvailableBuffs;
    }

    /**
     * Return the cost of unlocking the next buff
     * **/
    public int GetUnlockBuffPrice () {
      // Counts unlocked artefacts with a level above 0, plus one. Example: two unlocked means the
      // price is read at level 3.
      int nbBuffUnlocked = m_BuffLevel.Where(buff => buff.Value > 0 && IsArtefact(buff.Key)).Count() + 1;
      int result = FormulaManager.Instance.GetIntValue(ECurveId.BUFF_UNLOCK_PRICE, ECurveProperty.PRICE_PRESTIGE, nbBuffUnlocked);
      return result;
    }

	public bool IsArtefact (ECurveId aBuffCurve) {
		return aBuffCurve != ECurveId.IAP_DOUBLE_JUICE;
	}

    /**
     * Return false if the buff x is already unlocked, or if the player hasn't 
     * the necessary prestige points.
     * **/
    public bool CanUnlockBuff (BuffConfig aBuff, bool aFreeUnlock = false) {
		// Any entry blocks the unlock, whatever its level.
		if (m_BuffLevel.ContainsKey(aBuff.m_CurveId)) {
			return false;
		}
		int price = aFreeUnlock ? 0 : GetUnlockBuffPrice();
		return CurrencyManager.Instance.PrestigePoint >= price;
    }

    /**
     * Try to unlock the buff x, and remove the prestige points from the player.
     * If the player can't unlock this buff, nothing happens.
     * Otherwise, the buff is added into the list of unlocked buffs, with the 
     * default level.
     * **/
    public void UnlockBuff (BuffConfig aBuff, bool aFreeUnlock = false) {

      // Verify if the player can unlock this buff
      if (!CanUnlockBuff(aBuff, aFreeUnlock)) {
        return;
      }
	  
	  
      if (!aFreeUnlock) {
        // Read before the buff is added, so the price uses the count before this unlock.
        int price = GetUnlockBuffPrice();
        CurrencyManager.Instance.RemovePrestigePoint(price);
      }

      // Unlock the buff at level 1
      m_BuffLevel.Add(aBuff.m_CurveId, 1);

      // Update the multiplier
      RefreshBuffs();

      // Refresh buff for display
      if (!aFreeUnlock) {
        // A free unlock keeps the current offer. A paid unlock replaces it.
        RerollBuffs();
      }

      SaveManager.Instance.Save(this);

      OnBuffUnlocked.Invoke(aBuff);
    }

    /**
     * Return true if the buff has already been unlocked.
     * **/
    public bool IsBuffUnlocked (BuffConfig aBuff) {
      return m_BuffLevel.ContainsKey(aBuff.m_CurveId);
    }
    


  //---------------------------- BUFF UPGRADE ------------------------------
    public int GetBuffLevel (ECurveId aCurve) {
      if (m_BuffDic.ContainsKey(aCurve)) {
        return GetBuffLevel(m_BuffDic[aCurve]);
      }
      return 0;
    }
    /**
     * Get the level actually unlocked on this buff.
     * **/
    public int GetBuffLevel (BuffConfig aBuff) {
      if (!IsBuffUnlocked(aBuff)) return 0;
      return m_BuffLevel[aBuff.m_CurveId];
    }

    /**
     * Get the maximum level of this buff.
     * **/
    public int GetBuffMaxLevel (BuffConfig aBuff) {
      return FormulaManager.Instance.GetCurveMaxLevel(aBuff.m_CurveId);
    }
    
    /**
     * Verify if the current level of the buff is the maximum.
     * **/
    public bool IsBuffMaxLevel (BuffConfig aBuff) {
      if (!IsBuffUnlocked(aBuff)) { return false; }
      int maximumLevel = FormulaManager.Instance.GetCurveMaxLevel(aBuff.m_CurveId);
      int currentLevel = GetBuffLevel(aBuff);
      return currentLevel >= maximumLevel;
    }

    /**
     * Return the cost for unlocking or upgrading the buff, depending upon if it's unlocked.
     * **/
    public int GetUpgradeBuffPrice (BuffConfig aBuff) {

      // Throws if the buff has no entry. CanUpgradeBuff checks the key before calling this.
      int oldLevel = m_BuffLevel[aBuff.m_CurveId];

      int result = FormulaManager.Instance.GetIntValue(aBuff.m_CurveId, ECurveProperty.PRICE_PRESTIGE, oldLevel);

      // Trick : if the buff isn't unlocked, return minimum cost
      if (m_BuffLevel[aBuff.m_CurveId] <= 0) {
        result = GetUnlockBuffPrice();
      }
      return result;
    }
    
    /**
     * Verify if the player can pay the upgrade of this buff.
     * **/
    public bool CanUpgradeBuff (BuffConfig aBuff) {
      // Verify if the buff is unlocked
      if (!m_BuffLevel.ContainsKey(aBuff.m_CurveId)) { return false; }

      // Verify if the player has enough prestige
      int price = GetUpgradeBuffPrice(aBuff);
      // Affordability is checked before max level. Both checks must pass.
      if (CurrencyManager.Instance.PrestigePoint < price) { return false; }

      // Verify if the buff has reach its maximum value
      return GetBuffLevel(aBuff) < FormulaManager.Instance.GetCurveMaxLevel(aBuff.m_CurveId);
    }

    /**
     * Try to upgrade a buff. Return true if the buff has been upgraded, false otherwise.
     * **/
    public bool UpgradeBuff (BuffConfig aBuff) {
      // Can we upgrade this buff ?
      if (!CanUpgradeBuff(aBuff)) { return false; }
      
      // Withdraw prestige points
      int price = GetUpgradeBuffPrice(aBuff);
      CurrencyManager.Instance.RemovePrestigePoint(price);

      // Increment buff level (if needed)
      if (!m_BuffLevel.ContainsKey(aBuff.m_CurveId)) {
        m_BuffLevel.Add(aBuff.m_CurveId, 0);
      }
      m_BuffLevel[aBuff.m_CurveId]++;

      RefreshBuffs();

      SaveManager.Instance.Save(this);

      OnBuffUpgraded.Invoke();
      return true;
    }

    public bool Contains (ECurveId aCurve) {
      return m_BuffLevel.ContainsKey(aCurve);
    }

    public BuffConfig GetBuff (ECurveId aCurve) {
      // Throws for an unknown curve, unlike GetBuffLevel(ECurveId), which returns 0.
      return m_BuffDic[aCurve];
    }

    public void AddTemporaryBuff (Buff aBuff, int aLevel) {
      // Adding the same buff again is ignored. It keeps its first level until removed.
      if (m_TemporaryBuffs.ContainsKey(aBuff)) {
        return;
      }

      m_TemporaryBuffs.Add(aBuff, aLevel);
      RefreshBuffs();
    }

    public void RemoveTemporaryBuff (Buff aBuff) {
      if (!m_TemporaryBuffs.ContainsKey(aBuff)) {
        return;
      }

      m_TemporaryBuffs.Remove(aBuff);
      RefreshBuffs();
    }
 }

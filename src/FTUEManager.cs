/*
 * Owns every FTUE instance, persists them through SaveManager and decides which one runs. Requests
 * collect in a pending list during the frame, and LateUpdate starts the highest-priority one,
 * marks it active and drops the rest. RequestStartFTUE refuses new requests until OnFTUEOver
 * clears the active FTUE and raises m_OnFTUECompleted. Save, load and reset walk m_AllFTUE in the
 * order Init built it, so that order is part of the save format.
 */
using FrimaEngine;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// Pairs a requested FTUE with the priority LateUpdate compares; higher numbers win.
/// </summary>
public class PrioritizedFTUE
{
    public FTUE m_FTUE;
    public int m_Priority;

    public PrioritizedFTUE()
    {
    }
}

[FrimaManager()]
public class FTUEManager : MonoSingleton<FTUEManager>, ISavable
{
	/// <summary>
	/// Returned by GetSaveVersion. OnLoadFromFile branches on versions at or below 0 and above 4.
	/// </summary>
	private const int SAVE_VERSION = 9;
	
    // FTUE
    public FTUEMonster m_MonsterFTUE;
    public FTUEPlanet1Boss m_BossFTUE;
    public FTUEPlanet1Face1Wave1 m_Planet1Face1Wave1FTUE;
    public FTUEPlanet1Face2Wave1 m_Planet1Face2Wave1FTUE;
    public FTUEPlanet1Face2Wave2 m_Planet1Face2Wave2FTUE;
    public FTUEPlanet1Face3 m_Planet1Face3FTUE;
    public FTUEPlanet2Intro m_Planet2IntroFTUE;
    public FTUEWaitForFace6 m_WaitForFace6FTUE;
    public FTUEIntroFingerPowerup m_IntroFingerPowerupFTUE;
    public FTUEIntroMonsterPowerup m_IntroMonsterPowerupFTUE;
    public FTUEIntroArmageddonPowerup m_IntroArmageddonPowerupFTUE;
    public FTUEIntroPrestige m_IntroPrestige;
    public FTUEArtifacts m_Artifacts;
    public FTUEShopHelp m_ShopHelp;
    public FTUEFrenzyBar m_FrenzyBar;
    public FTUEMegaBoss m_MegaBossFTUE;
    public FairyFTUE m_FairyFTUE;
    public FTUEPlanetBossBlocked m_BossBlockedFTUE;
    public FTUEPrestigeChoice m_PrestigeChoiceFTUE;
    public FTUEFaceSelector m_FaceSelectorFTUE;
    public FTUEPlanet1Face4 m_Planet1Face4FTUE;
    public FTUEDailyQuests m_DailyQuestFTUE;
    public FTUETapFirstMob m_TapFirstMob;

    // Rest
    public string m_FeedBack    = string.Empty;
    public bool m_CanDisplayUpgrade = true;

    // Private
    List<FTUE> m_AllFTUE = new List<FTUE>();
    /// <summary>
    /// Set from LateUpdate's start until the same FTUE reports it is over. While it is set,
    /// RequestStartFTUE ignores requests.
    /// </summary>
    FTUE m_ActiveFtue = null;
    List<PrioritizedFTUE> m_PendingFTUEList = new List<PrioritizedFTUE>();
	
    public List<WaveConfig> m_FTUEFingerWaves;

    // Statics
    public static FrimaEvent<FTUE> m_OnFTUECompleted;
    bool m_Initialized = false;

    public bool Initialized
    {
        get { return m_Initialized; }
    }

    protected override void Init()
    {
        GameManager.ManagersCreated.Register(OnGameManagersCreated, this);

        // This sequence fixes the save layout. Planet1Face2Wave2 comes before Planet1Face2Wave1
        // here, unlike the field order. Reordering or inserting entries shifts every later FTUE's
        // data in existing saves.
        m_AllFTUE.Add(m_MonsterFTUE);
        m_AllFTUE.Add(m_BossFTUE);
        m_AllFTUE.Add(m_Planet1Face1Wave1FTUE);
        m_AllFTUE.Add(m_Planet1Face2Wave2FTUE);
        m_AllFTUE.Add(m_Planet1Face2Wave1FTUE);
        m_AllFTUE.Add(m_Planet1Face3FTUE);
        m_AllFTUE.Add(m_Planet2IntroFTUE);
        m_AllFTUE.Add(m_WaitForFace6FTUE);
        m_AllFTUE.Add(m_IntroFingerPowerupFTUE);
        m_AllFTUE.Add(m_IntroMonsterPowerupFTUE);
        m_AllFTUE.Add(m_IntroArmageddonPowerupFTUE);
        m_AllFTUE.Add(m_IntroPrestige);
        m_AllFTUE.Add(m_Artifacts);
        m_AllFTUE.Add(m_ShopHelp);
        m_AllFTUE.Add(m_FrenzyBar);
        m_AllFTUE.Add(m_MegaBossFTUE);
        m_AllFTUE.Add(m_FairyFTUE);
        m_AllFTUE.Add(m_BossBlockedFTUE);
        m_AllFTUE.Add(m_PrestigeChoiceFTUE);
        m_AllFTUE.Add(m_FaceSelectorFTUE);
        m_AllFTUE.Add(m_Planet1Face4FTUE);
        m_AllFTUE.Add(m_DailyQuestFTUE);
        m_AllFTUE.Add(m_TapFirstMob);
        SaveManager l_Saver = MonoSingleton<SaveManager>.Instance;
        l_Saver.Register(this, ApplicationConfig.ManagerId.FTUEManager.ToString(), this);
        // Reset runs before Load so that anything the saved data lacks, such as fields an older
        // version has no room for, keeps its default.
        l_Saver.Reset(this);
        l_Saver.Load(this);
        m_CanDisplayUpgrade = true;

        m_Initialized = true;
    }

    protected void OnDestroy()
    {
        // Checked so that Instance is not requested when no SaveManager exists during teardown.
        if (MonoSingleton<SaveManager>.IsInstantiated)
        {
            MonoSingleton<SaveManager>.Instance.Unregister(this);
        }
        base.OnDestroy();
    }

    void LateUpdate()
    {
        if (m_PendingFTUEList.Count == 0)
        {
            return;
           
        }


        // Ties keep the earliest request, because only a strictly higher priority replaces it; for
        // requests A(0), B(2), C(2) this starts B. The other requests are discarded, not retried,
        // so their owners must request again.
        PrioritizedFTUE highestFTUE = m_PendingFTUEList[0];
        foreach (PrioritizedFTUE pftue in m_PendingFTUEList)
        {
            if (pftue.m_Priority > highestFTUE.m_Priority)
            {
                highestFTUE = pftue;
            }
        }

        highestFTUE.m_FTUE.RegisterOnFTUEOver(OnFTUEOver);
        // The FTUE is marked active and the list cleared before StartFTUE. An FTUE that ends
        // inside StartFTUE is therefore still matched in OnFTUEOver, and requests made meanwhile
        // are refused.
        m_ActiveFtue = highestFTUE.m_FTUE;
        
        m_PendingFTUEList.Clear();
        highestFTUE.m_FTUE.StartFTUE(); //  Start FTUE after to make sure nothing changes it
    }

    public void OnLoadFromFile(BinaryReader reader, int version)
    {
        // Data at version 0 or lower starts with an extra int32, which is read and discarded.
        if (version <= 0)
        {
            reader.ReadInt32();
        }
		for (int i = 0; i < m_AllFTUE.Count; i++)
        {
            m_AllFTUE[i].Load(reader, version);
        }
        // Feedback text exists only from version 5 on. Older saves keep the empty string set by
        // the reset.
        if (version > 4)
        {
            m_FeedBack = reader.ReadString();
        } 
    }

    public void OnSaveToFile(BinaryWriter writer)
    {
        for (int i = 0; i < m_AllFTUE.Count; i++)
        {
            m_AllFTUE[i].Save(writer);
        }
        // Always written, matching the current layout with no leading int.
        writer.Write(m_FeedBack);
    }

    public void OnResetData()
    {
        for (int i = 0; i < m_AllFTUE.Count; i++)
        {
            m_AllFTUE[i].ResetGame();
        }
        m_FeedBack = string.Empty;
    }

	public int GetSaveVersion() { return SAVE_VERSION; }

    public void CleanDataForAppVersionUpgrade(ApplicationVersion a_StartingVersion, ApplicationVersion a_TargetVersion)
    {
        if (a_TargetVersion.IsVersion(1, 1, 0, 0))
        {
            for (int i = 0; i < m_AllFTUE.Count; i++)
            {
                m_AllFTUE[i].ResetGame();
            }
            m_FeedBack = string.Empty;
        }
    }

    #region FTUE

    public bool HasCompletedEarlyGameFtues
    {
        get {
            for (int i = 0; i < m_AllFTUE.Count; i++)
            {
                FTUE f = m_AllFTUE[i];
                // Only FTUEs flagged early-game matter. With none flagged, or an empty list, the
                // result is true.
                if (f.IsEarlyGameFtue && !f.IsComplete)
                {
                    return false;
                }
            }
            return true;
        }
    }

    public bool IsPastFirstLevel
    {
        get { return MonoSingleton<StarManager>.Instance.FurthestAccesibleFace > 1; }
    }

	public bool CanDisplayQuickUpgrade
	{
		get { return m_Planet1Face2Wave2FTUE.CanDisplayQuickUpgrade || MonoSingleton<AnalyticsManager>.Instance.MaxFaceLevel > 2; }
	}

	public bool CanDisplayFairy
	{
        get { return MonoSingleton<AnalyticsManager>.Instance.MaxFaceLevel > 6; }
	} 

    public bool CanDisplayUpgradeMenu
    {
        get { return m_CanDisplayUpgrade; }
    }

    public float RageModifier
    {
        get {
            return m_FrenzyBar.RageModifier;
        }
    }

    public bool HasActiveFtue
    {
        get { return m_ActiveFtue != null; }
    }

    public void RequestStartFTUE(FTUE a_Ftue, int a_Priority = 0)
    {
        // Requests made while an FTUE is active are dropped, not queued. Otherwise the same FTUE
        // may be queued several times.
        if (HasActiveFtue)
        {
            return;
        }

        PrioritizedFTUE pending = new PrioritizedFTUE();
        pending.m_FTUE = a_Ftue;
        pending.m_Priority = a_Priority;

        m_PendingFTUEList.Add(pending);
    }

    void OnFTUEOver(FTUE a_Ftue)
    {
        // Always unhooks, but only the active FTUE's end raises m_OnFTUECompleted and frees the
        // slot.
        a_Ftue.UnregisterOnFTUEOver(OnFTUEOver);
        if (a_Ftue == m_ActiveFtue) // Make sure I get Complete event from the active FTUE
        {
            m_OnFTUECompleted.Invoke(a_Ftue);
            m_ActiveFtue = null;
        }
    }

    void OnGameManagersCreated()
    {
        for (int i = 0; i < m_AllFTUE.Count; i++)
        {
            m_AllFTUE[i].OnGameManagersCreated();
        }
    }

    public void Save()
    {
        MonoSingleton<SaveManager>.Instance.Save(this);
        // Spawn state is saved too, when a SpawnManager exists.
        if (MonoSingleton<SpawnManager>.IsInstantiated)
            MonoSingleton<SpawnManager>.Instance.Save();
    }
    #endregion

    public void UpdateTutosToShow(List<InterractiveObject> aInterractiveObject)
    {
        // Only the monster FTUE reacts to newly visible interactive objects.
        m_MonsterFTUE.UpdateTutosToShow(aInterractiveObject);
    }

    #region ISaveToCloud

    public void OnSaveToCloud(string a_GuidSave)
    {

    }

    public string OnLoadToCloud()
    {
        string l_NewGuidSave = string.Empty;

        return l_NewGuidSave;
    }

    #endregion
}

/*
 * Records which monster stillframes the player has already seen and stores that list through
 * SaveManager. ShowStillframe looks for the first monster in a wave that is unlocked and still
 * unseen, and shows its stillframe in a bubble. Only one stillframe can be shown at a time. When
 * the bubble closes, OnStillframeClosed marks that stillframe as seen, clears the current one and
 * saves.
 */
using UnityEngine;
using System.Collections.Generic;
using FrimaEngine;

[FrimaManager]
public class StillframeManager : MonoSingleton<StillframeManager>, ISavable
{
    private const int SAVE_VERSION = 0;

    public MobsEvent<StillframeDefinition> OnStillFrameDisplayed;

    public StillframeConfig m_Config;

    /// <summary>
    /// Non-null while a stillframe bubble is open. It blocks further calls to ShowStillframe until
    /// the bubble closes.
    /// </summary>
    private StillframeDefinition m_CurrentDef;
    private List<EStillframe> m_SeenStillframe;
    private bool m_Active;

    protected override void Init()
    {
        m_SeenStillframe = new List<EStillframe>();

        SaveManager.Instance.Register(this, ApplicationConfig.ManagerId.StillframeManager.ToString(), this);
        SaveManager.Instance.Reset(this);
        SaveManager.Instance.Load(this);
    }

    public void OnSaveToFile(System.IO.BinaryWriter a_BinWriter)
    {
        int lSeenCount = m_SeenStillframe.Count;
        // Layout is a count followed by each stillframe id as an int. OnLoadFromFile reads them
        // back in the same order.
        a_BinWriter.Write(lSeenCount);
        for (int i = 0; i < lSeenCount; i++)
        {
            a_BinWriter.Write((int)m_SeenStillframe[i]);
        }
    }

    public void OnLoadFromFile(System.IO.BinaryReader a_BinReader, int a_Version)
    {
        m_SeenStillframe.Clear();
        int lSeenCount = a_BinReader.ReadInt32();
        for (int i = 0; i < lSeenCount; i++)
        {
            m_SeenStillframe.Add((EStillframe)a_BinReader.ReadInt32());
        }
    }

    public void OnSaveToCloud(string a_GuidSave)
    {
    }

    public string OnLoadToCloud()
    {
        string lDataString = string.Empty;
        return lDataString;
    }

    public void OnResetData()
    {
        m_SeenStillframe = new List<EStillframe>();
    }

    public int GetSaveVersion()
    {
        return SAVE_VERSION;
    }

    public void CleanDataForAppVersionUpgrade(ApplicationVersion a_StartingVersion, ApplicationVersion a_TargetVersion)
    {
        // Matching this target version wipes the seen list, so every stillframe can show again.
        if (a_TargetVersion.IsVersion(1, 1, 0, 0)) // This will reset all stillframes
        {
            m_SeenStillframe.Clear();
        }
    }

    public bool HasSeen(ECurveId aCurveId)
    {
        // Returns false when the config is missing or is not a monster config.
        MonsterConfig lInfo = UpgradeManager.Instance.GetUpgradeConfig(aCurveId) as MonsterConfig;
        if (lInfo != null)
        {
            return m_SeenStillframe.Contains(lInfo.m_StillframeId);
        }
        return false;
    }

    public bool ShowStillframe(WaveConfig aWaveConfig, bool a_CanShow = true)
    {
        if (m_CurrentDef != null)
        {
            return false;
        }

        List<UpgradableConfig> lSortedMonsters = UpgradeManager.Instance.GetMonsterConfigs();
        // Works on a copy of the range, so removing entries below leaves the manager's list
        // untouched.
        List<UpgradableConfig> lMonster = lSortedMonsters.GetRange(0, lSortedMonsters.Count);
        for (int i = 0; i < lMonster.Count; i++)
        {
            MonsterConfig lConfig = lMonster[i] as MonsterConfig;
            if (!lConfig.Unlocked || 
                 m_SeenStillframe.Contains(lConfig.m_StillframeId))
            {
                lMonster.RemoveAt(i);
                // Steps back after each removal so the entry that moved into this slot is still
                // checked.
                i--;
            }
        }
        if (lMonster.Count == 0)
        {
            return false;
        }

        MonsterConfig lFoundConfig = null;
        for (int i = 0; i < aWaveConfig.m_ObjectSpawnData.Count; i++)
        {
            ObjectSpawnData lData = aWaveConfig.m_ObjectSpawnData[i];
            // Walls, spawn points and end points have no monster, so they are skipped.
            if (lData.m_Object == EInterractiveObject.DEFAULT_WALL ||
                 lData.m_Object == EInterractiveObject.WALL_STRAIGHT ||
                 lData.m_Object == EInterractiveObject.WALL_STRAIGHT_SHORT ||
                 lData.m_Object == EInterractiveObject.SPAWN_POINT ||
                 lData.m_Object == EInterractiveObject.END_POINT)
            {
                continue;
            }
            ECurveId lMonsterCurveId = InterractiveObjectManager.GetCurveIdByInterractiveObject(lData.m_Object);
            // Takes the first spawn object whose monster is still a candidate. Later objects in
            // the wave are not checked.
            lFoundConfig = lMonster.Find(x => x.m_CurveId == lMonsterCurveId) as MonsterConfig;
            if (lFoundConfig != null)
            {
                break;
            }
        }

        // This will only show the first one found
        if (lFoundConfig != null)
        {
            StillframeDefinition lDef = m_Config.GetStillframeDefById(lFoundConfig.m_StillframeId);
            // The seen list is checked again because candidates were filtered by monster id, while
            // this check uses the definition's own id.
            if (lDef != null && !m_SeenStillframe.Contains(lDef.m_StillframeId))
            {
                m_CurrentDef = lDef;
                m_Active = true;
                BubbleScreenManager.Instance.ShowTextImageBubble(m_CurrentDef, OnStillframeClosed);
                OnStillFrameDisplayed.Invoke(m_CurrentDef);
                return true;
            }
        }
        return false;
    }

    public void OnStillframeClosed(BubbleScreenManager.TextImageBubbleInfo infos)
    {
        // Unhooks itself from this bubble's close callback so one bubble cannot mark more than
        // once. It requires m_CurrentDef to still be set.
        infos.m_OnClose -= OnStillframeClosed;
        if (!m_SeenStillframe.Contains(m_CurrentDef.m_StillframeId))
        {
            m_SeenStillframe.Add(m_CurrentDef.m_StillframeId);
        }
        m_CurrentDef = null;
        m_Active = false;
        SaveManager.Instance.Save(this);
    }

    public bool Active
    {
        get
        {
            return m_Active;
        }
    }

    protected void OnDestroy()
    {
        if (SaveManager.IsInstantiated)
        {
            SaveManager.Instance.Unregister(this);
        }
        base.OnDestroy();
    }
}

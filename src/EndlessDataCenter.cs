/*
 * Persists one integer, m_LegacyFaceLevel, through SaveManager as an ISavable and exposes it
 * read-only, next to a constant face-level ID string. Init starts a coroutine that yields each
 * frame until FormulaManager reports Initialized, then registers and loads, falling back to
 * SaveManager.Reset. OnResetData leaves the value as it is, while any call to
 * CleanDataForAppVersionUpgrade sets it back to 1, whatever the versions.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using FrimaEngine;

[FrimaManager]
public class EndlessDataCenter : MonoSingleton<EndlessDataCenter>, ISavable
{
    private const int SAVE_VERSION = 0;
    
    private int m_LegacyFaceLevel = 1;

    public string CurrentFaceLevelID
    {
        get { return "Level"; }
    }

    public int LegacyFaceLevel
    {
        get { return m_LegacyFaceLevel; }
    }

    protected override void Init()
    {
        // The coroutine runs alongside Init, so the registration and loading below do not wait for
        // it.
        StartCoroutine(WaitForManagers());
        SaveManager.Instance.Register(this, ApplicationConfig.ManagerId.EndlessDataManager.ToString(), this);
        if (!SaveManager.Instance.Load(this))
        {
            SaveManager.Instance.Reset(this);
        }
    }

    public void OnSaveToCloud(string a_GuidSave)
    {
    }

    public string OnLoadToCloud()
    {
        string saveData = string.Empty;

        return saveData;
    }
    
    private IEnumerator WaitForManagers()
    {
        while (!FormulaManager.Instance.Initialized)
        {
            yield return null;
        }
    }

    public void OnSaveToFile(BinaryWriter a_BinWriter)
    {
        a_BinWriter.Write(m_LegacyFaceLevel);
    }

    public void OnLoadFromFile(BinaryReader a_BinReader, int a_Version)
    {
        m_LegacyFaceLevel = a_BinReader.ReadInt32();
    }

    public void OnResetData()
    {
    }

    public int GetSaveVersion()
    {
        return SAVE_VERSION;
    }

    public void CleanDataForAppVersionUpgrade(ApplicationVersion a_StartingVersion, ApplicationVersion a_TargetVersion)
    {
        m_LegacyFaceLevel = 1;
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

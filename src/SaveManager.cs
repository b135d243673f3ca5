using FrimaEngine;
using Pelrotix.Impl.Json;
 	 	 
using System;
using System.Collections.Generic;
 	 	 
using UnityEngine;

/// <summary>
/// Keeps each registration in three collections at once (the list, the by-handler map and the by-id
/// map) and registers the handler's file callbacks with ProfileManager under its save id.
/// ProfileManager does the actual file work. An entry whose Component has been destroyed is
/// unregistered by the next call that reaches it.
/// </summary>
public class SaveManager : MonoSingleton<SaveManager>
{
    /// <summary>
    /// Always true.
    /// </summary>
    public static bool LogSaves
    {
        get { return true; }
    }

    /// <summary>
    /// RegisterInternal and UnregisterInternal are the only writers of these three collections, so
    /// an entry is in all of them or in none. A handler can hold only one id: Register checks only
    /// the id, and Dictionary.Add throws when the same handler comes again.
    /// </summary>
    private List<RegisteredSaveHandlerData> m_AllRegisteredSaveHandlers = new List<RegisteredSaveHandlerData>();
    private Dictionary<ISavable, RegisteredSaveHandlerData> m_RegisteredSaveHandlersByItf = new Dictionary<ISavable, RegisteredSaveHandlerData>();
    private Dictionary<string, RegisteredSaveHandlerData> m_RegisteredSaveHandlersByName = new Dictionary<string, RegisteredSaveHandlerData>();

    /// <summary>
    /// Written only by Register and never cleared by UnregisterInternal, so Registered reports any
    /// id ever passed to Register.
    /// </summary>
    private Dictionary<string, System.Action<string>> m_CloudSaveFunction;
    private Dictionary<string, System.Func<string>> m_CloudLoadFunction;

    private class RegisteredSaveHandlerData
    {
        public string m_SaveId;
        public ISavable m_SaveHandler;
        public Component m_Component;

        /// <summary>
        /// True from RegisterInternal until UnregisterInternal.
        /// </summary>
        public bool m_IsRegisteredInternal;
    }

    protected void OnDestroy()
    {
        // Unregister all registered handlers
        for (int i = m_AllRegisteredSaveHandlers.Count - 1; i >= 0; --i)
        {
            // Walks backwards because UnregisterInternal removes the entry from the list being
            // walked; a forward walk would skip every other entry.
            UnregisterInternal(m_AllRegisteredSaveHandlers[i]);
        }

        base.OnDestroy();
    }

    protected override void Init()
    {
        // Register and Registered dereference these maps, so they throw if called before Init has
        // run.
        m_CloudSaveFunction = new Dictionary<string, System.Action<string>>();
        m_CloudLoadFunction = new Dictionary<string, System.Func<string>>();
    }

    public bool Registered(string a_SaveID)
    {
        return m_CloudLoadFunction.ContainsKey(a_SaveID);
    }

    /// <summary>
    /// Registers a handler and then call the user provided methods to save/load/reset the given Component)
    /// </summary>
    /// <param name="a_SaveHandler">The handler which will be called when saving/loading/resetting the Component</param>
    /// <param name="a_SaveId">The unique Id used while saving/loading/resetting the Component</param>
    /// <param name="a_Component">The Component</param>
    public void Register(ISavable a_SaveHandler, string a_SaveId, Component a_Component)
    {
        // A repeated id is ignored without error and the first handler stays registered.
        RegisteredSaveHandlerData l_SaveHandlerData = GetRegisteredSaveHandler(a_SaveId);
        if (l_SaveHandlerData != null)
        {
            return;
        }

        l_SaveHandlerData = new RegisteredSaveHandlerData()
            {
                m_SaveId = a_SaveId,
                m_SaveHandler = a_SaveHandler,
                m_Component = a_Component,
                m_IsRegisteredInternal = false,
            };

        // The cloud delegates are stored only after the internal registration has succeeded.
        RegisterInternal(l_SaveHandlerData);
        m_CloudLoadFunction[a_SaveId] = a_SaveHandler.OnLoadToCloud;
        m_CloudSaveFunction[a_SaveId] = a_SaveHandler.OnSaveToCloud;
    }

    /// <summary>
    /// Unregisters a save handler
    /// </summary>
    /// <param name="a_SaveHandler">The handler to unregister</param>
    public void Unregister(ISavable a_SaveHandler)
    {
        RegisteredSaveHandlerData l_SaveHandlerData = GetRegisteredSaveHandler(a_SaveHandler);
        if (l_SaveHandlerData == null)
        {
            return;
        }

        UnregisterInternal(l_SaveHandlerData);
    }

    /// <summary>
    /// Unregisters a savehandler based on its name
    /// </summary>
    /// <param name="a_SaveId">The handler's name</param>
    public void Unregister(string a_SaveId)
    {
        RegisteredSaveHandlerData l_SaveHandlerData = GetRegisteredSaveHandler(a_SaveId);
        if (l_SaveHandlerData == null)
        {
            return;
        }

        UnregisterInternal(l_SaveHandlerData);
    }

    /// <summary>
    /// Saves data to a file (using the Save Handler)
    /// </summary>
    /// <param name="a_SaveHandler">The handler which will save the data</param>
    /// <returns>True if the save was successfull</returns>
    public bool Save(ISavable a_SaveHandler)
    {
        // Saving is refused until GameManager exists and has finished initializing. Load and Reset
        // have no such gate.
        if (!GameManager.IsInstantiated || !GameManager.Instance.m_Initialized)
        {
            return false;
        }

        RegisteredSaveHandlerData l_SaveHandlerData = GetRegisteredSaveHandler(a_SaveHandler);
        if (l_SaveHandlerData == null)
        {
            return false;
        }

        // Unity's == reports a destroyed Component as null, so the handler is dropped here instead
        // of saved, and the call returns false.
        if (l_SaveHandlerData.m_Component == null)
        {
            UnregisterInternal(l_SaveHandlerData);
            return false;
        }

        // Only SUCCESS maps to true; every other ESaveResult gives false.
        return SaveInternal(l_SaveHandlerData) == ESaveResult.SUCCESS;
    }

    /// <summary>
    /// Loads data from a file (using the Save Handler)
    /// </summary>
    /// <param name="a_SaveHandler">The handler which will load the data</param>
    /// <returns>(True) when the file doesn't exist or was loaded succesfully</returns>
    public bool Load(ISavable a_SaveHandler)
    {
        RegisteredSaveHandlerData l_SaveHandlerData = GetRegisteredSaveHandler(a_SaveHandler);
        if (l_SaveHandlerData == null)
        {
            return false;
        }

        if (l_SaveHandlerData.m_Component == null)
        {
            UnregisterInternal(l_SaveHandlerData);
            return false;
        }

        // Only LOAD_SUCCESS maps to true; every other ELoadResult gives false.
        return LoadInternal(l_SaveHandlerData) == ELoadResult.LOAD_SUCCESS;
    }

    /// <summary>
    /// Calls the SaveHandler.Reset method on the given Save Handler
    /// </summary>
    /// <param name="a_SaveHandler">The handler which will reset the data</param>
    public void Reset(ISavable a_SaveHandler)
    {
        RegisteredSaveHandlerData l_SaveHandlerData = GetRegisteredSaveHandler(a_SaveHandler);
        if (l_SaveHandlerData == null)
        {
            return;
        }

        if (l_SaveHandlerData.m_Component == null)
        {
            UnregisterInternal(l_SaveHandlerData);
            return;
        }

        ResetInternal(l_SaveHandlerData);
    }

    /// <summary>
    /// Saves data to a file (using the Save Handler)
    /// </summary>
    /// <param name="a_SaveId">The handler's name which will save the data</param>
    /// <returns>True if the save was successfull</returns>
    public bool Save(string a_SaveId)
    {
        if (!GameManager.IsInstantiated || !GameManager.Instance.m_Initialized)
        {
            return false;
        }

        RegisteredSaveHandlerData l_SaveHandlerData = GetRegisteredSaveHandler(a_SaveId);
        if (l_SaveHandlerData == null)
        {
            return false;
        }

        if (l_SaveHandlerData.m_Component == null)
        {
            UnregisterInternal(l_SaveHandlerData);
            return false;
        }

        return SaveInternal(l_SaveHandlerData) == ESaveResult.SUCCESS;
    }

    /// <summary>
    /// Loads data from a file (using the Save Handler)
    /// </summary>
    /// <param name="a_SaveId">The handler's name which will load the data</param>
    /// <returns>(True) when the file doesn't exist or was loaded succesfully</returns>
    public bool Load(string a_SaveId)
    {
        RegisteredSaveHandlerData l_SaveHandlerData = GetRegisteredSaveHandler(a_SaveId);
        if (l_SaveHandlerData == null)
        {
            return false;
        }

        if (l_SaveHandlerData.m_Component == null)
        {
            UnregisterInternal(l_SaveHandlerData);
            return false;
        }

        return LoadInternal(l_SaveHandlerData) == ELoadResult.LOAD_SUCCESS;
    }

    /// <summary>
    /// Calls the SaveHandler.Reset method on the given Save Handler
    /// </summary>
    /// <param name="a_SaveId">The handler's name which will reset the data</param>
    public void Reset(string a_SaveId)
    {
        RegisteredSaveHandlerData l_SaveHandlerData = GetRegisteredSaveHandler(a_SaveId);
        if (l_SaveHandlerData == null)
        {
            return;
        }

        if (l_SaveHandlerData.m_Component == null)
        {
            UnregisterInternal(l_SaveHandlerData);
            return;
        }

        ResetInternal(l_SaveHandlerData);
    }

    /// <summary>
    /// Saves All files for all registered savehandlers
    /// </summary>
    public void SaveAll()
    {
        // Reads GameManager.Instance without the IsInstantiated check used by Save.
        if (!GameManager.Instance.m_Initialized)
        {
            return;
        }

        // Backwards for the same reason as OnDestroy: UnregisterInternal can remove the current
        // entry. Per-handler results are ignored.
        for (int i = m_AllRegisteredSaveHandlers.Count - 1; i >= 0; --i)
        {
            RegisteredSaveHandlerData l_SaveHandlerData = m_AllRegisteredSaveHandlers[i];
            if (l_SaveHandlerData.m_Component == null)
            {
                UnregisterInternal(l_SaveHandlerData);
            }
            else
            {
                SaveInternal(l_SaveHandlerData);
            }
        }
    }

    /// <summary>
    /// Loads All files and files for all registered savehandlers
    /// </summary>
    public void LoadAll()
    {
        for (int i = m_AllRegisteredSaveHandlers.Count - 1; i >= 0; --i)
        {
            RegisteredSaveHandlerData l_SaveHandlerData = m_AllRegisteredSaveHandlers[i];
            if (l_SaveHandlerData.m_Component == null)
            {
                UnregisterInternal(l_SaveHandlerData);
            }
            else
            {
                LoadInternal(l_SaveHandlerData);
            }
        }
    }

    public void CloudSaveAll()
    {
        if (!GameManager.Instance.m_Initialized)
            return;
    }

    public bool CloudLoadAll()
    {
        bool l_SuccessLoad = false;

        return l_SuccessLoad;
    }

    /// <summary>
    /// Resets All data fom all registered Savehandlers
    /// </summary>
    public void ResetAll()
    {
        for (int i = m_AllRegisteredSaveHandlers.Count - 1; i >= 0; --i)
        {
            RegisteredSaveHandlerData l_SaveHandlerData = m_AllRegisteredSaveHandlers[i];
            if (l_SaveHandlerData.m_Component == null)
            {
                UnregisterInternal(l_SaveHandlerData);
            }
            else
            {
                ResetInternal(l_SaveHandlerData);
            }
        }
    }

    /// <summary>
    /// TryGetValue throws ArgumentNullException on a null key, so a null handler or id throws
    /// instead of returning null.
    /// </summary>
    private RegisteredSaveHandlerData GetRegisteredSaveHandler(ISavable a_SaveHandler)
    {
        RegisteredSaveHandlerData l_SaveHandlerData;
        if (!m_RegisteredSaveHandlersByItf.TryGetValue(a_SaveHandler, out l_SaveHandlerData))
        {
            return null;
        }

        return l_SaveHandlerData;
    }

    private RegisteredSaveHandlerData GetRegisteredSaveHandler(string a_SaveId)
    {
        RegisteredSaveHandlerData l_SaveHandlerData;
        if (!m_RegisteredSaveHandlersByName.TryGetValue(a_SaveId, out l_SaveHandlerData))
        {
            return null;
        }

        return l_SaveHandlerData;
    }

    /// <summary>
    /// ProfileManager is called first, so if it throws, none of the local collections are touched.
    /// The save version is read once, here.
    /// </summary>
    private void RegisterInternal(RegisteredSaveHandlerData a_SaveHandlerData)
    {
        ProfileManager.InstanceQuick.Register(                              a_SaveHandlerData.m_SaveId
                                          , a_SaveHandlerData.m_SaveHandler.OnLoadFromFile
                                          , a_SaveHandlerData.m_SaveHandler.OnSaveToFile
                                          , a_SaveHandlerData.m_SaveHandler.OnResetData
                                          , a_SaveHandlerData.m_SaveHandler.GetSaveVersion());
        a_SaveHandlerData.m_IsRegisteredInternal = true;
        m_AllRegisteredSaveHandlers.Add(a_SaveHandlerData);
        m_RegisteredSaveHandlersByItf.Add(a_SaveHandlerData.m_SaveHandler, a_SaveHandlerData);
        m_RegisteredSaveHandlersByName.Add(a_SaveHandlerData.m_SaveId, a_SaveHandlerData);
    }

    /// <summary>
    /// Safe to call for an entry already removed: List.Remove and Dictionary.Remove return false
    /// rather than throwing.
    /// </summary>
    private void UnregisterInternal(RegisteredSaveHandlerData a_SaveHandlerData)
    {
        ProfileManager.InstanceQuick.Unregister(a_SaveHandlerData.m_SaveId);
        a_SaveHandlerData.m_IsRegisteredInternal = false;
        m_AllRegisteredSaveHandlers.Remove(a_SaveHandlerData);
        m_RegisteredSaveHandlersByItf.Remove(a_SaveHandlerData.m_SaveHandler);
        m_RegisteredSaveHandlersByName.Remove(a_SaveHandlerData.m_SaveId);
    }

    private ESaveResult SaveInternal(RegisteredSaveHandlerData a_SaveHandlerData)
    {
        return ProfileManager.InstanceQuick.SaveDataToFile(a_SaveHandlerData.m_SaveId);
    }

    private ELoadResult LoadInternal(RegisteredSaveHandlerData a_SaveHandlerData)
    {
        return ProfileManager.InstanceQuick.LoadDataFromFile(a_SaveHandlerData.m_SaveId);
    }

    private void ResetInternal(RegisteredSaveHandlerData a_SaveHandlerData)
    {
        ProfileManager.InstanceQuick.ResetDataFile(a_SaveHandlerData.m_SaveId);
    }
}

/*
 * Shows a two-slide tutorial when the face selector opens after the player has progressed far
 * enough. When the managers are created, an event registration routes each popup opening to
 * OnFaceSelectorOpen. That method stores the popup, checks the planet and face numbers, asks the
 * FTUE manager to start this step and pauses the popup. Closing the bubble unpauses the popup with
 * the stored pause id. Complete then marks the step done, drops the registration, saves and sends
 * the event, all only the first time.
 */
using System.IO;
using FrimaEngine;
using UnityEngine;

[System.Serializable]
public class FTUEFaceSelector : FTUEBaseStep, FTUE
{
    /// <summary>
    /// Progression thresholds: the planet number must be at least PLANET_NUMBER and the face number
    /// at least FACE_NUMBER.
    /// </summary>
    public static int PLANET_NUMBER = 2;
    public static int FACE_NUMBER = 5;

    /// <summary>
    /// Stops a second registration and lets UnregisterEvents skip when nothing is registered.
    /// </summary>
    private bool m_IsRegistered = false;
    private bool m_IsComplete = false;

    private FaceSelectorPopup m_Popup;
    /// <summary>
    /// Id returned by Pause, kept so that the same pause can be undone when the bubble closes.
    /// </summary>
    private int m_FaceSelectorPauseId;

    private System.Action<FTUE> m_OnFTUEOverDel = (val) => { };

    #region FTUE implementation
    public bool IsComplete
    {
        get
        {
            return m_IsComplete;
        }
    }

    public bool IsEarlyGameFtue
    {
        get { return true; }
    }

    public void Save(BinaryWriter aWriter)
    {
        aWriter.Write(m_IsComplete);
    }

    public void Load(BinaryReader aReader, int aVersion)
    {
        // Saves before version 7 do not hold this flag, so the step restarts as incomplete.
        if (aVersion >= 7)
        {
            m_IsComplete = aReader.ReadBoolean(); ;
        }
        else
        {
            m_IsComplete = false;
        }
    }

    public void ResetGame()
    {
        m_IsComplete = false;
    }

    public void OnGameManagersCreated()
    {
        if (!m_IsComplete && ! m_IsRegistered)
        {
            FaceSelectorPopup.m_OnFaceSelectorOpen.Register(OnFaceSelectorOpen, this);

            m_IsRegistered = true;
        }
    }

    public void StartFTUE()
    {
        ShowTexts();
    }

    public void RegisterOnFTUEOver(System.Action<FTUE> aCallback)
    {
        m_OnFTUEOverDel += aCallback;
    }
    
    public void UnregisterOnFTUEOver(System.Action<FTUE> aCallback)
    {
        m_OnFTUEOverDel -= aCallback;
    }
    #endregion
    #region private methods
    private void OnFaceSelectorOpen(FaceSelectorPopup a_Popup, FaceSelectorInfos a_Infos)
    {
        // The popup is stored before the completion check, so every opening replaces it, even
        // after the step is done.
        m_Popup = a_Popup;

        if (IsComplete)
            return;

        PlayerProgression progression = MonoSingleton<LevelManager>.Instance.PlayerProgression;
        // Example: planet 2 and face 5 pass both thresholds, unless 5 equals
        // FTUEPlanetBossBlocked.FACE_NUMBER, because that face number is always excluded.
        if (progression.m_PlanetNumber >= PLANET_NUMBER && progression.m_FaceNumber >= FACE_NUMBER && progression.m_FaceNumber != FTUEPlanetBossBlocked.FACE_NUMBER)
        {
            MonoSingleton<FTUEManager>.Instance.RequestStartFTUE(this, 0);
            // We have to pause the faceselector because we are currently in virtual time so whatever pause will have an effect
            m_FaceSelectorPauseId = m_Popup.Pause();
        }
    }

    private void ShowTexts()
    {
        string[] Texts = new string[]
        {
            FrimaEngine.MonoSingleton<LocManager>.Instance.GetString (LocData.SECTION_TUTORIAL_POPUP, "TUTORIAL_POPUP_FTUE_FACE_SELECTOR_1"),
            FrimaEngine.MonoSingleton<LocManager>.Instance.GetString (LocData.SECTION_TUTORIAL_POPUP, "TUTORIAL_POPUP_FTUE_FACE_SELECTOR_3")
        };
        
        BubbleScreenManager.TextBubbleCreationInfo CreationInfo = new BubbleScreenManager.TextBubbleCreationInfo()
        {
            m_Texts = Texts,
            m_Position = TextBubblePosition.Bottom,
            m_OnClose = OnBubbleComplete
        };
        FrimaEngine.MonoSingleton<BubbleScreenManager>.Instance.ShowTextBubble(CreationInfo);
    }

    void OnBubbleComplete(BubbleScreenManager.TextBubbleInfo info)
    {
        info.m_OnClose -= this.OnBubbleComplete;

        // A Unity object reference that is destroyed tests false, so the unpause is skipped for a
        // popup that no longer exists.
        if (m_Popup)
            m_Popup.Unpause(m_FaceSelectorPauseId);
        
        this.Complete();
    }

    private void UnregisterEvents()
    {
        if (m_IsRegistered)
        {
            FaceSelectorPopup.m_OnFaceSelectorOpen.Unregister(OnFaceSelectorOpen);

            m_IsRegistered = false;
        }
    }

    private void Complete()
    {
        // Listeners are notified on every call. The flag, unregistration, save and event happen
        // only on the first call.
        m_OnFTUEOverDel((FTUE)this);
        if (!IsComplete)
        {
            m_IsComplete = true;
            UnregisterEvents();
            MonoSingleton<FTUEManager>.Instance.Save();

            SendEvent();
        }
    }
    #endregion
}

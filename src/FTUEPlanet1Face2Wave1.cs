/*
 * Asks the player for a name on planet 1, and completion is read from PlayerProfile.IsNameValid
 * rather than stored. While the name is invalid, each wave start raises the step event and, from
 * face 2 on, requests the step from FTUEManager. StartFTUE stops listening, saves, and shows two
 * bubbles in sequence, the second one addressing the player by name. Closing the second bubble
 * notifies the over listeners.
 */
using FrimaEngine;

[System.Serializable]
public class FTUEPlanet1Face2Wave1 : FTUEBaseStep, FTUE
{
    public bool IsComplete
    {
        get { return MonoSingleton<PlayerProfile>.Instance.IsNameValid; }
    }

    public bool IsEarlyGameFtue
    {
        get { return true; }
    }

    /// <summary>
    /// Save and Load keep one boolean in the stream, matching the version check, but IsComplete
    /// does not depend on it.
    /// </summary>
    public void Save(System.IO.BinaryWriter aWriter)
    {
        aWriter.Write(m_UnusedBool);
    }

    bool m_UnusedBool;

    /// <summary>
    /// The initial no-op delegate keeps the invocation in OnSecondBubbleComplete from hitting null.
    /// </summary>
    private System.Action<FTUE> m_OnFTUEOverDel = delegate(FTUE val) { };

    public void Load(System.IO.BinaryReader aReader, int aVersion)
    {
        if (aVersion >= 1)
        {
            m_UnusedBool = aReader.ReadBoolean();
        }
    }

    public void ResetGame()
    {}

    public void OnGameManagersCreated()
    {
        if (!MonoSingleton<PlayerProfile>.Instance.IsNameValid)
        {
            MonoSingleton<SpawnManager>.Instance.OnWavesStarted.Register(OnSpawnStarted, this);
        }
    }

    public void StartFTUE()
    {
        // Unregistering first keeps later wave starts from requesting the step again.
        MonoSingleton<SpawnManager>.Instance.OnWavesStarted.Unregister(OnSpawnStarted);

        string[] stringList = new string[2];
        stringList[0] = MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_TUTORIAL_POPUP, "TUTORIAL_POPUP_FTUE_PLANET_1_FACE_2_WAVE_1_1");
        // The second page joins two strings with a '|' separator into one entry.
        stringList[1] = MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_TUTORIAL_POPUP, "TUTORIAL_POPUP_FTUE_PLANET_1_FACE_2_WAVE_1_2")
            + '|' + MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_TUTORIAL_POPUP, "TUTORIAL_POPUP_FTUE_PLANET_1_FACE_2_WAVE_1_2A");

        // Progress is saved before this bubble opens, and again before the second one.
        MonoSingleton<FTUEManager>.Instance.Save();
        MonoSingleton<SpawnManager>.Instance.Save();

        var creationInfo = new BubbleScreenManager.TextBubbleCreationInfo
        {
            m_Texts = stringList,
            m_Position = TextBubblePosition.Top,
            m_RequestNameIndex = 1,
            m_OnClose = OnBubbleComplete
        };
        MonoSingleton<BubbleScreenManager>.Instance.ShowTextBubble(creationInfo);
    }

    public void RegisterOnFTUEOver(System.Action<FTUE> aCallback)
    {
        m_OnFTUEOverDel += aCallback;
    }

    public void UnregisterOnFTUEOver(System.Action<FTUE> aCallback)
    {
        m_OnFTUEOverDel -= aCallback;
    }

    private void OnSpawnStarted()
    {
        if (!IsComplete)
        {
            SendEvent();

            // Face numbers below 2 raise the event but request nothing; face 1, for example, waits
            // for a later wave start.
            int faceNb = MonoSingleton<LevelManager>.Instance.PlayerProgression.m_FaceNumber;

            if (faceNb >= 2)
            {
                MonoSingleton<FTUEManager>.Instance.RequestStartFTUE(this, 0);
            }
        }
    }

    private void OnBubbleComplete(BubbleScreenManager.TextBubbleInfo info)
    {
        info.m_OnClose -= OnBubbleComplete;

        var texts = new string[] 
        {
            MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_TUTORIAL_POPUP, "TUTORIAL_POPUP_FTUE_PLANET_1_FACE_2_WAVE_1_3", MonoSingleton<PlayerProfile>.Instance.PlayerName),
        };
        
        MonoSingleton<FTUEManager>.Instance.Save();
        MonoSingleton<SpawnManager>.Instance.Save();

        var creationInfo = new BubbleScreenManager.TextBubbleCreationInfo
        {
            m_Texts = texts,
            m_Position = TextBubblePosition.Top,
            m_RequestNameIndex = 1,
            m_OnClose = OnSecondBubbleComplete
        };
        MonoSingleton<BubbleScreenManager>.Instance.ShowTextBubble(creationInfo);
    }

    private void OnSecondBubbleComplete(BubbleScreenManager.TextBubbleInfo info)
    {
        info.m_OnClose -= OnSecondBubbleComplete;
        m_OnFTUEOverDel(this);
    }
}

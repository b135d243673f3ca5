/*
 * Shows a tutorial bubble after a boss flees, at most once per session, and pauses the game while
 * the bubble is open. OnGameManagersCreated subscribes to the boss-fled and session-changed
 * events. OnBossFled asks FTUEManager to start this step when its conditions hold, and closing the
 * bubble fires the over-callbacks and unpauses. One in-memory flag, cleared by a new session or a
 * game reset, keeps the help from repeating, and nothing is saved.
 */
using UnityEngine;
using System.IO;
using FrimaEngine;

public class FTUEShopHelp : FTUEBaseStep, FTUE
{
    /// <summary>
    /// Set when the bubble is shown. While set, OnBossFled will not request the step again;
    /// OnSessionChanged, ResetGame or ResetFtue clears it.
    /// </summary>
    private bool m_HelpedThisSession;

    /// <summary>
    /// Starts as an empty lambda so it can be invoked without a null check even when no listener
    /// has registered.
    /// </summary>
    private System.Action<FTUE> m_OnFTUEOverDel = (val) => { };

    #region FTUE impl.
    /// <summary>
    /// Always reports complete, so repetition is governed by the session flag rather than by
    /// completion state.
    /// </summary>
    public bool IsComplete
    {
        get { return true; }
    }

    public bool IsEarlyGameFtue
    {
        get { return false; }
    }

    /// <summary>
    /// Nothing is persisted, so after a restart the session flag starts false and the help can show
    /// again.
    /// </summary>
    public void Save(System.IO.BinaryWriter aWriter)
    {
    }

    public void Load(System.IO.BinaryReader aReader, int aVersion)
    {
    }

    public void ResetGame()
    {
        m_HelpedThisSession = false;
    }

    public void OnGameManagersCreated()
    {
        MonoSingleton<SpawnManager>.Instance.m_BossFled.Register(OnBossFled, this);
        MonoSingleton<AnalyticsManager>.Instance.m_SessionChanged.Register(OnSessionChanged, this);
    }

    public void StartFTUE()
    {
        string displayString = MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_TUTORIAL_POPUP, "TUTORIAL_SHOP_HELP_0");

        BubbleScreenManager.TextBubbleCreationInfo creationInfo = new BubbleScreenManager.TextBubbleCreationInfo()
        {
            m_Texts = new string[] { displayString },
            m_Position = TextBubblePosition.Bottom,
            m_OnClose = (varX) =>
            {
                m_OnFTUEOverDel(this);

                // Uses the same pause reason string as the pause call in StartFTUE, pairing this
                // unpause with that pause.
                MonoSingleton<GameManager>.Instance.Paused(false, "FTUE_BOSS_FLED");
            },
        };

        // Pauses before the bubble appears; the matching unpause happens only in the bubble's
        // close callback.
        MonoSingleton<GameManager>.Instance.Paused(true, "FTUE_BOSS_FLED");
        MonoSingleton<BubbleScreenManager>.Instance.ShowTextBubble(creationInfo);

        m_HelpedThisSession = true;
    }

    public void RegisterOnFTUEOver(System.Action<FTUE> aCallback)
    {
        m_OnFTUEOverDel += aCallback;
    }

    public void UnregisterOnFTUEOver(System.Action<FTUE> aCallback)
    {
        m_OnFTUEOverDel -= aCallback;
    }

    private void OnBossFled()
    {
        // Requests the step only when no quit button is up, help has not been shown this session,
        // the face level is above 6 and no prestige is running. For example, a boss fleeing at
        // face level 6 does nothing.
        if (!MonoSingleton<GameManager>.Instance.AnyQuitButton &&
            !m_HelpedThisSession &&
            MonoSingleton<LevelManager>.Instance.FaceLevel > 6 &&
            !MonoSingleton<PrestigeManager>.Instance.isDoingPrestige)
        {
            MonoSingleton<FTUEManager>.Instance.RequestStartFTUE(this, 0);
        }
    }

    private void OnSessionChanged()
    {
        m_HelpedThisSession = false;
    }

    [ContextMenu("asdasd")]
    public void ResetFtue()
    {
        m_HelpedThisSession = false;
    }
    #endregion
}

/*
 * Teaches the frenzy button. When rage allows a frenzy during a wave, the step waits until the
 * game is unpaused and then requests its start. It shows intro text, then forces a click on the
 * frenzy button and completes on that click. Shared state ties the coroutines and callbacks
 * together: the started flag that stops repeated requests, the finger screen, the forced bubble
 * and the click delegate that OnFrenzyPressed removes. Any frenzy activation also completes the
 * step, and RageModifier returns a factor based on completion and face level.
 */
using System.Collections;
using System.IO;
using FrimaEngine;
using UnityEngine;

public class FTUEFrenzyBar : FTUEBaseStep, FTUE
{
    /// <summary>
    /// Pause key lifted in OnFrenzyPressed. The intro bubble also uses a separate "FTUE_FRENZY"
    /// key.
    /// </summary>
    private const string m_PauseName = "Ftue-FrenzyBar";

    private const int FTUE_FACE_LEVEL = 8;
    
    public FrimaEngine.ScreenManager.Layer m_PiercedBlockerLayer;

    //Screen of the finger pointing the frenzy button
    private UIScreen m_FingerScreen;
    /// <summary>
    /// Bubble whose button is hidden. OnFrenzyPressed hides it, so the click on the frenzy button
    /// is what ends the step.
    /// </summary>
    private UIScreen m_ForceClickBubble;

    private EventDelegate m_EventDelegate;

    private bool m_IsComplete = false;

    //To make sure the ftue are not set spammed
    private bool m_FtueIsStarted = false;

    private System.Action<FTUE> m_OnFTUEOverDel = (val) => { };

    public float RageModifier
    {
        get
        {
            // After completion the factor is 1. Before that, face level 8 or more gives 25 and
            // lower levels give 0. For example, face 7 returns 0f and face 9 returns 25.
            if (m_IsComplete)
                return 1f;

            if (MonoSingleton<LevelManager>.Instance.FaceLevel >= FTUE_FACE_LEVEL)
                return 25;
            if (MonoSingleton<LevelManager>.Instance.FaceLevel < FTUE_FACE_LEVEL)
                return 0f;

            return 1f;
        }
    }

    #region FTUE Implementation
    public bool IsComplete
    {
        get { return m_IsComplete; }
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
        if (aVersion >= 1)
        {
            m_IsComplete = aReader.ReadBoolean();
        }
    }

    public void ResetGame()
    {
        m_IsComplete = false;
    }

    public void OnGameManagersCreated()
    {
        if (!m_IsComplete)
        {
            MonoSingleton<FrenzyManager>.Instance.FrenzyActivated.Register(OnFrenzyActivated, this);
            MonoSingleton<FrenzyManager>.Instance.CurrentRageChanged.Register(OnRageChanged, this);
        }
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
    #region Private methods
    void OnFrenzyActivated()
    {
        // Any frenzy activation, even one outside the tutorial flow, completes the step.
        Complete();
    }

    void OnRageChanged()
    {
        if (m_IsComplete)
            return;

        // The started flag stops repeated rage changes from starting more waiting coroutines.
        if (MonoSingleton<FrenzyManager>.Instance.CanActivateFrenzy() && MonoSingleton<SpawnManager>.Instance.IsAnyEnemyActiveInWave && ! m_FtueIsStarted)
        {
            if (MonoSingleton<GameManager>.Instance.IsGamePaused
                || MonoSingleton<ObjectiveManager>.Instance.Completed
                || MonoSingleton<GameManager>.Instance.m_IsDoingTransition)
            {
                // While the game is paused, the objective is completed or a transition is running,
                // rage is set one below its maximum and nothing starts. A later rage change runs
                // this check again.
                MonoSingleton<FrenzyManager>.Instance.SetRageToMaxMinusX(1);
            }
            else
            {
                StartCoroutine(WaitGameUnpaused());
            }
        }
    }

    //We need to wait for the GameManager to be unpaused to show the Ftue
    IEnumerator WaitGameUnpaused()
    {
        // Set before waiting, so rage changes during the wait cannot start a second coroutine. If
        // a prestige is running after the wait, the coroutine ends without a request and the flag
        // stays set.
        m_FtueIsStarted = true;
        while (MonoSingleton<GameManager>.Instance.IsGamePaused || MonoSingleton<ObjectiveManager>.Instance.Completed)
        {
            yield return null;
        }
        
        if(MonoSingleton<PrestigeManager>.Instance.isDoingPrestige)
            yield break;
        
        MonoSingleton<FTUEManager>.Instance.RequestStartFTUE(this, 0);
    }
    #endregion
    #region Public methods
    public void StartFTUE()
    {
        m_FtueIsStarted = true;
        MonoSingleton<GameManager>.Instance.Paused(true, m_PauseName);
        string text0 = MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_TUTORIAL_POPUP, "TUTORIAL_FRENZY_INTRO_0");
        string text1 = MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_TUTORIAL_POPUP, "TUTORIAL_FRENZY_INTRO_1");
        
        string[] texts = new string[] { text0, text1 };
        // On close, the face selector is allowed again, the "FTUE_FRENZY" pause is lifted and the
        // click phase starts. The m_PauseName pause stays on until the button is pressed.
        BubbleScreenManager.TextBubbleCreationInfo CreationInfo = new BubbleScreenManager.TextBubbleCreationInfo()
        {
            m_Texts = texts,
            m_Position = TextBubblePosition.Bottom,
            m_OnClose = (bubbleInfo) => { MonoSingleton<SpawnManager>.Instance.m_FTUEAllowsFaceSelector = true; MonoSingleton<GameManager>.Instance.Paused(false, "FTUE_FRENZY"); StartCoroutine(OnBubbleDone()); }
        };

        // The face selector is blocked and a second pause key is set before the bubble appears.
        // The bubble's close handler undoes both.
        MonoSingleton<SpawnManager>.Instance.m_FTUEAllowsFaceSelector = false;
        MonoSingleton<GameManager>.Instance.Paused(true, "FTUE_FRENZY"); // block the faceselector
        MonoSingleton<BubbleScreenManager>.Instance.ShowTextBubble(CreationInfo);
    }

    IEnumerator OnBubbleDone()
    {

        UIButtonMob Button = MonoSingleton<GameManager>.Instance.m_GameUI.m_FrenzyHUD.m_FrenzyButton;

        Transform buttonTransform = MonoSingleton<GameManager>.Instance.m_GameUI.m_FrenzyHUD.m_FrenzyButton.transform;
        // Only this button can be clicked until OnFrenzyPressed clears the restriction.
        UIButtonMob.m_OnlyClickableButton = Button;

        // The delegate is kept in a field so that OnFrenzyPressed can remove this exact instance.
        m_EventDelegate = new EventDelegate(OnFrenzyPressed);
        Button.onClick.Add(m_EventDelegate);
        PiercedBlockerInfo blockerInfo = new PiercedBlockerInfo();
        blockerInfo.m_Transform = buttonTransform;

        // Shows the pierced blocker around the button on the layer set in the inspector.
        MonoSingleton<ScreenManagerMobs>.Instance.ShowScreen(ScreenEnumMapper.GetValue(EScreen.PiercedBlocker), blockerInfo, m_PiercedBlockerLayer);

        Camera mainCamera = MonoSingleton<GameManager>.Instance.m_GameUI.m_ScreenCameras[0];
        FingerScreenInfo fingerInfo = new FingerScreenInfo(EFingerType.PointingFinger, mainCamera, buttonTransform, 37, true);
        fingerInfo.mActivateBlockers = false;
        Coroutine<UIScreen> fingerShowRoutine = MonoSingleton<ScreenManagerMobs>.Instance.ShowAndGetScreen(ScreenEnumMapper.GetValue(EScreen.FingerScreen), fingerInfo);
        // Waits for the finger screen to finish showing, so its instance can be stored and hidden
        // later.
        yield return fingerShowRoutine.coroutine;
        m_FingerScreen = fingerShowRoutine.Value;

        string text0 = MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_TUTORIAL_POPUP, "TUTORIAL_FRENZY_CLICK_0");

        string[] texts = new string[] { text0}; 

        // When the bubble is created, its button is hidden and its own blocker disabled, so the
        // only way forward is pressing frenzy. The screen is kept for OnFrenzyPressed to hide.
        BubbleScreenManager.TextBubbleCreationInfo info = new BubbleScreenManager.TextBubbleCreationInfo()
        {
            m_Texts = texts,
            m_Position = TextBubblePosition.Bottom,
            m_OnClose = (bubbleInfo) => { m_IsComplete = true; },
            m_OnCreation = (x) =>
                {
                    BubbleTextScreen screen = x as BubbleTextScreen;
                    screen.HideButton();
                    screen.SetBlocker(false);
                    m_ForceClickBubble = screen;
                }
        };

        MonoSingleton<BubbleScreenManager>.Instance.ShowTextBubble(info);
    }

    void OnFrenzyPressed()
    {

        // Teardown order: clear the click restriction, hide the finger, detach the delegate, hide
        // the blocker and bubble, lift the pause, then complete.
        UIButtonMob.m_OnlyClickableButton = null;

        if (m_FingerScreen)
        {
            MonoSingleton<ScreenManagerMobs>.Instance.HideScreen(m_FingerScreen);
            m_FingerScreen = null;
        }
        UIButtonMob Button = MonoSingleton<GameManager>.Instance.m_GameUI.m_FrenzyHUD.m_FrenzyButton;

        Button.onClick.Remove(m_EventDelegate);
        MonoSingleton<ScreenManagerMobs>.Instance.HideScreen(ScreenEnumMapper.GetValue(EScreen.PiercedBlocker));

        MonoSingleton<ScreenManagerMobs>.Instance.HideScreen(m_ForceClickBubble);
        MonoSingleton<GameManager>.Instance.Paused(false, m_PauseName);

        Complete();
    }

    void Complete()
    {
        m_OnFTUEOverDel((FTUE)this);
        if (!m_IsComplete)
        {
            SendEvent();
        }
        m_IsComplete = true;
        // Clearing the started flag lets a later rage change start the tutorial again once the
        // completed flag is reset.
        m_FtueIsStarted = false;
    }

    [ContextMenu("Clear FTUE")]
    void ResetFtue()
    {
        m_IsComplete = false;
        m_FtueIsStarted = false;
        UIButtonMob.m_OnlyClickableButton = null;

        if (m_FingerScreen)
        {
            MonoSingleton<ScreenManagerMobs>.Instance.HideScreen(m_FingerScreen);
            m_FingerScreen = null;
        }
    }
    #endregion
}

using System;
using System.Collections.Generic;

using FrimaEngine;
using UnityEngine;

/// <summary>
/// Main class for the feedback system. Calls every feedback needs that happened during a level so you don't have to instantiate a new control screen everytime you want to add a feedback.
/// <para> Queues the feedbacks to show so they don't appear at the same time on the screen.</para>
/// </summary>
public class GameFeedbackManager : MonoSingleton<GameFeedbackManager>, IManager
{
    /// <summary>
    /// Has init already been loaded.
    /// </summary>
    private bool m_Initialized;
    /// <summary>
    /// List of all feedback to show.
    /// </summary>
    private List<GameFeedbackData> m_FeedbackList;
    /// <summary>
    /// Is feedback currently active.
    /// </summary>
    private bool m_FeedbackActive;
    /// <summary>
    /// Static reference of GameFeedbackScreen.
    /// </summary>
    private static GameFeedbackScreen m_FeedbackScreen;
    /// <summary>
    /// Static reference of the CurrencyFX screen.
    /// </summary>
    private static CurrencyFX m_CurrencyFeedbackScreen;

    /// <summary>
    /// Called because the singleton <see cref="MonoSingleton{T}"/> is a monobehavior inheritor.
    /// </summary>
    protected override void Init()
    {

    }

    /// <summary>
    /// Initializes the manager and loads the screens.
    /// </summary>
    public void InitManager()
    {
        // IsBusy, ShowPerfect and CleanupBeforeSceneClosure use this list, so InitManager must run
        // before any of them.
        m_FeedbackList = new List<GameFeedbackData>();

        // This is set before LoadScreens runs, so Initialized being true does not mean the screens
        // are ready yet.
        m_Initialized = true;

        // The screens load over later frames, so calls that reach m_FeedbackScreen or
        // m_CurrencyFeedbackScreen (IsBusy, ShowCurrencyFx, queued feedbacks) need LoadScreens to
        // have finished first.
        StartCoroutine(LoadScreens());
    }

    /// <summary>
    /// Determine if the currency screen is over and if we have no feedback to show.
    /// </summary>
    public bool IsBusy
    {
        get
        {
            // The feedback on screen has already been removed from the list, so it does not count
            // here; only pending feedbacks and a busy currency screen make this true.
            return m_FeedbackList.Count > 0 || m_CurrencyFeedbackScreen.IsBusy;
        }
    }

    /// <summary>
    /// Coroutine to load the two needed screen.
    /// </summary>
    private System.Collections.IEnumerator LoadScreens()
    {
        //If no screen have been fetch already.
        if (!m_FeedbackScreen)
        {
            //Geting the screen.
            Coroutine<UIScreen> feedbackScreenRoutine = MonoSingleton<ScreenManagerMobs>.Instance.ShowAndGetScreen(ScreenEnumMapper.GetValue(EScreen.GameFeedback));
            // Value is read only after the coroutine has yielded its result.
            yield return feedbackScreenRoutine;
            //Instantiate it.
            m_FeedbackScreen = feedbackScreenRoutine.Value.GetComponent<GameFeedbackScreen>();
        }

        // The screen references are static and kept across manager instances. Unity's bool check
        // on a destroyed object gives false, so a screen is fetched again only when it is missing
        // or destroyed.
        if (!m_CurrencyFeedbackScreen)
        {
            //Geting the screen.
            Coroutine<UIScreen> currencyFeedbackScreen = MonoSingleton<ScreenManagerMobs>.Instance.ShowAndGetScreen(ScreenEnumMapper.GetValue(EScreen.CurrencyFX));
            yield return currencyFeedbackScreen;
            //Instantiate it.
            m_CurrencyFeedbackScreen = currencyFeedbackScreen.Value.GetComponent<CurrencyFX>();
        }
    }

    /// <summary>
    /// <seealso cref="IManager"/>.
    /// </summary>
    public void CleanupBeforeSceneClosure()
    {
        m_FeedbackList.Clear();
    }

    /// <summary>
    /// Create the data needed to show the perfect feedback.
    /// </summary>
    private ObjectiveFeedbackData CreatePerfectData()
    {
        ObjectiveFeedbackData objFeedbackData = new ObjectiveFeedbackData();

        objFeedbackData.m_Title = MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_POPUP, "POPUP_FEEDBACK_PERFECT");
        objFeedbackData.m_YouGet = MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_POPUP, "POPUP_FEEDBACK_YOU_GET");
        string CharactersLearnText = MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_POPUP, "POPUP_FEEDBACK_PERFECT");
        return objFeedbackData;
    }

    /// <summary>
    /// Shows the perfect feedback.
    /// </summary>
    public void ShowPerfect()
    {
        GameFeedbackData objFeedbackData = new GameFeedbackData();
        PerfectFeedbackData perfectData = new PerfectFeedbackData();
        perfectData.m_ObjectiveFeedbackData = CreatePerfectData();

        objFeedbackData.specificData = perfectData;
        // The queue moves on only when the screen calls this callback; a feedback that never calls
        // it stops every later one.
        objFeedbackData.closeCallback = OnFeedbackDone;

        m_FeedbackList.Add(objFeedbackData);
        // Shows the feedback in the same frame if none is active; otherwise UpdateManager picks it
        // up once the current one closes.
        TryPlayNextFeedback();
    }

    /// <summary>
    /// Add the data to show the different currency feedbacks.
    /// </summary>
    public void ShowCurrencyFx(PrestigeGain gain, Action aCallback = null)
    {
        // Only the callback is set; every other parameter keeps its default value.
        CurrencyFxParams param = new CurrencyFxParams()
        {
            m_Callback = aCallback,
        };

        m_CurrencyFeedbackScreen.ShowCurrencyFX(gain, param);
    }
    /// <summary>
    /// Add the data to show the different currency feedbacks.
    /// </summary>
    public void ShowCurrencyFx(JuiceGain gain, Action aCallback = null, bool aForceVisual = false)
    {
        CurrencyFxParams param = new CurrencyFxParams()
        {
            m_Callback = aCallback,
        };

        m_CurrencyFeedbackScreen.ShowCurrencyFX(gain, param, aForceVisual);
    }
    /// <summary>
    /// Add the data to show the different currency feedbacks.
    /// </summary>
    public void ShowCurrencyFx(HardCurrencyGain gain, Action aCallback = null)
    {
        CurrencyFxParams param = new CurrencyFxParams()
        {
            m_Callback = aCallback,
        };

        m_CurrencyFeedbackScreen.ShowCurrencyFX(gain, param);
    }
    /// <summary>
    /// Add the data to show the different currency feedbacks.
    /// </summary>
    public void ShowCurrencyFx(StarGain gain, Action aCallback = null)
    {
        CurrencyFxParams param = new CurrencyFxParams()
        {
            m_Callback = aCallback,
        };

        m_CurrencyFeedbackScreen.ShowCurrencyFX(gain, param);
    }


    /// <summary>
    /// Add the data to show the different currency feedbacks.
    /// </summary>
    public void ShowCurrencyFx(PrestigeGain gain, CurrencyFxParams aParams)
    {
        m_CurrencyFeedbackScreen.ShowCurrencyFX(gain, aParams);
    }
    /// <summary>
    /// Add the data to show the different currency feedbacks.
    /// </summary>
    public void ShowCurrencyFx(JuiceGain gain, CurrencyFxParams aParams)
    {
        // Passes false for force visual, which matches the default of the callback overload.
        m_CurrencyFeedbackScreen.ShowCurrencyFX(gain, aParams, false);
    }
    /// <summary>
    /// Add the data to show the different currency feedbacks.
    /// </summary>
    public void ShowCurrencyFx(HardCurrencyGain gain, CurrencyFxParams aParams)
    {
        m_CurrencyFeedbackScreen.ShowCurrencyFX(gain, aParams);
    }
    /// <summary>
    /// Add the data to show the different currency feedbacks.
    /// </summary>
    public void ShowCurrencyFx(StarGain gain, CurrencyFxParams aParams)
    {
        m_CurrencyFeedbackScreen.ShowCurrencyFX(gain, aParams);
    }
    /// <summary>
    /// <seealso cref="MonoBehaviour.OnDestroy"/>.
    /// </summary>
    protected void OnDestroy()
    {
        base.OnDestroy();
        m_Initialized = false;
    }

    /// <summary>
    /// <seealso cref="IManager"/>.
    /// </summary>
    public bool Initialized
    {
        get
        {
            return m_Initialized;
        }
    }

    /// <summary>
    /// <seealso cref="IManager"/>.
    /// </summary>
    public void UpdateManager(float aDeltaTime)
    {
        // Polled every update so a queued feedback starts on the first update after
        // OnFeedbackDone.
        TryPlayNextFeedback();
    }

    /// <summary>
    /// Show the next feedback in the feedback list if there are no current active feedback.
    /// </summary>
    private void TryPlayNextFeedback()
    {
        if (!m_FeedbackActive && m_FeedbackList.Count > 0)
        {
            // Show before removing so the head entry is still in the list when it is passed; the
            // flag then blocks further feedbacks until OnFeedbackDone clears it.
            m_FeedbackScreen.ShowFeedback(m_FeedbackList[0]);
            m_FeedbackList.RemoveAt(0);
            m_FeedbackActive = true;
        }
    }

    /// <summary>
    /// Callback sent to feedback screen to come back on the game manager.
    /// </summary>
    public void OnFeedbackDone()
    {
        m_FeedbackActive = false;
    }

    /// <summary>
    /// <seealso cref="IManager"/>.
    /// </summary>
    public void CleanManager()
    {
        m_Initialized = false;
    }
}

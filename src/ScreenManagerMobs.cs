/*
 * Wraps ScreenManager so that its ShowScreen and ShowAndGetScreen methods raise the fullscreen
 * blocker until a load finishes, and keeps the screens that stay loaded for the session. Init
 * starts PreloadPermanentScreens, which loads the blocker first and then the language, transition,
 * loading and options screens, storing and deactivating each one. The show and hide methods for
 * those screens assume this preload has completed. ShowScreen overloads release their blocker id
 * through a callback built by CombineCallbacks, while ShowAndGetScreen releases it from
 * WaitForScreen. The remaining methods drive the level selector and objective screen through
 * coroutines and a tween.
 */
using System;
using System.Collections;
using DG.Tweening;
using FrimaEngine;
using UnityEngine;

[FrimaManager]
public class ScreenManagerMobs : MonoSingleton<ScreenManagerMobs>
{
    #region --- Members

    /// <summary>
    /// These fields are filled by PreloadPermanentScreens and stay null until their own load
    /// completes.
    /// </summary>
    OptionScreen m_OptionScreen;
    LanguageScreen m_LanguageScreen;
    InterPlanetTransition m_InterplanetTransition;
    LoadingScreen m_LoadingScreen;
    FullscreenBlocker m_FullscreenBlocker;

    /// <summary>
    /// Holds the running objective-screen coroutine so that a new request can stop an earlier one.
    /// </summary>
    Coroutine m_ShowingObjScreen;

    #endregion

    #region --- Methods

    protected override void Init()
    {
        StartCoroutine(PreloadPermanentScreens());
    }

    IEnumerator PreloadPermanentScreens()
    {
        // The blocker is loaded directly through ScreenManager and awaited first. The wrapped
        // ShowScreen calls below call ShowFullscreenBlocker, which returns -1 and shows nothing
        // while m_FullscreenBlocker is null.
        Coroutine<UIScreen> routine = ScreenManager.Instance.ShowAndGetScreen(ScreenEnumMapper.GetValue(EScreen.FullscreenBlocker));
        yield return routine.coroutine;
        m_FullscreenBlocker = routine.Value.GetComponent<FullscreenBlocker>();

        // These three loads are started without waiting. Each field is set only when its callback
        // runs, so it stays null until then.
        MonoSingleton<ScreenManagerMobs>.Instance.ShowScreen(ScreenEnumMapper.GetValue(EScreen.Language), (UIScreen x) =>
        {
            m_LanguageScreen = x.GetComponent<LanguageScreen>();
            m_LanguageScreen.gameObject.SetActive(false);
        });

        MonoSingleton<ScreenManagerMobs>.Instance.ShowScreen(ScreenEnumMapper.GetValue(EScreen.InterPlanetTransition), (UIScreen x) =>
        {
            m_InterplanetTransition = x.GetComponent<InterPlanetTransition>();
            m_InterplanetTransition.gameObject.SetActive(false);
        });

        MonoSingleton<ScreenManagerMobs>.Instance.ShowScreen(ScreenEnumMapper.GetValue(EScreen.Loading), (UIScreen x) =>
        {
            m_LoadingScreen = x.GetComponent<LoadingScreen>();
            m_LoadingScreen.gameObject.SetActive(false);
        });

        // The options screen is awaited, so the coroutine ends only after it is stored and hidden.
        Coroutine<UIScreen> optionRoutine = MonoSingleton<ScreenManagerMobs>.Instance.ShowAndGetScreen(ScreenEnumMapper.GetValue(EScreen.Option));
        yield return optionRoutine.coroutine;
        m_OptionScreen = optionRoutine.Value.GetComponent<OptionScreen>();
        m_OptionScreen.gameObject.SetActive(false);                            
    }

    public void ShowLanguagePopup()
    {
        m_LanguageScreen.Show();
    }

    /// <summary>
    /// Does nothing while the options screen has not finished loading.
    /// </summary>
    public void SetOptionsSource(EScreen aSource)
    {
        if (m_OptionScreen != null)
        {
            m_OptionScreen.m_SourceScreen = aSource;
        }
    }

    public void ShowOptions()
    {
        m_OptionScreen.Show();
    }

    public void HideOptions()
    {
        m_OptionScreen.Hide();
    }

    public OptionScreen GetOptionScreen()
    {
        return m_OptionScreen;
    }

    // InterPlanetTransition
    public void ShowInterPlanetTransition()
    {
        m_InterplanetTransition.Show();
    }

    public void HideInterPlanetTransitionInstant()
    {
        m_InterplanetTransition.SlowHide(1.0f);
    }

    public bool IsInterPlanetTransitionActive()
    {
        return m_InterplanetTransition.IsActive();
    }

    // LoadingScreen
    public int ShowLoadingScreen()
    {
        return m_LoadingScreen.Show();
    }

    public void HideLoadingScreen(int a_Id)
    {
        m_LoadingScreen.Hide(a_Id);
    }

    public void ForceHideLoadingScreen()
    {
        m_LoadingScreen.ForceHide();
    }

    public bool IsLoadingScreenShown()
    {
        return m_LoadingScreen.IsShown;
    }

    // FullscreenBlocker
    [ContextMenu("ShowFullscreenBlocker")]
    public int ShowFullscreenBlocker()
    {
        if (m_FullscreenBlocker != null)
            return m_FullscreenBlocker.Show();
        return -1;
    }

    public void HideFullscreenBlocker(int aId)
    {
        if (m_FullscreenBlocker != null)
            m_FullscreenBlocker.Hide(aId);
    }

    /// <summary>
    /// Each overload that takes or builds a callback raises the blocker at call time and lowers it
    /// when ScreenManager invokes the callback.
    /// </summary>
    public Coroutine ShowScreen(RData aScreen, Action<UIScreen> aCallback)
    {
        aCallback = CombineCallbacks(aCallback);
        return ScreenManager.Instance.ShowScreen(aScreen, aCallback);
    }

    public Coroutine ShowScreen(RData aScreen)
    {
        return ShowScreen(aScreen, null);
    }

    public Coroutine ShowScreen(RData aScreen, Action<UIScreen> aCallback, ScreenManager.Layer aLayer)
    {
        aCallback = CombineCallbacks(aCallback);
        return ScreenManager.Instance.ShowScreen(aScreen, aCallback, aLayer);
    }

    public Coroutine ShowScreen(RData aScreen, object aInfos, Action<UIScreen> aCallback, ScreenManager.Layer aLayer)
    {
        aCallback = CombineCallbacks(aCallback);
        return ScreenManager.Instance.ShowScreen(aScreen, aInfos, aCallback, aLayer);
    }

    public Coroutine ShowScreen(RData aScreen, object aInfos, ScreenManager.Layer aLayer)
    {
        return ShowScreen(aScreen, aInfos, null, aLayer);
    }

    /// <summary>
    /// Uses ScreenManager's overload without a layer argument; the built callback only lowers the
    /// blocker.
    /// </summary>
    public Coroutine ShowScreen(RData aScreen, object aInfos)
    {
        Action<UIScreen> fullscreenCallback = CombineCallbacks(null);
        return ScreenManager.Instance.ShowScreen(aScreen, aInfos, fullscreenCallback);
    }

    /// <summary>
    /// Shows the blocker now and returns aCallback with a handler appended that hides that same id,
    /// or just that handler when aCallback is null. For example, a caller callback A becomes A
    /// followed by hide(id), and a multicast delegate runs them in that order.
    /// </summary>
    private Action<UIScreen> CombineCallbacks(Action<UIScreen> aCallback)
    {
        int id = ShowFullscreenBlocker();

        if (aCallback == null)
        {
            aCallback = delegate (UIScreen x)
            {
                HideFullscreenBlocker(id);
            };
        }
        else
        {
            aCallback += delegate (UIScreen x)
            {
                HideFullscreenBlocker(id);
            };
        }

        return aCallback;
    }

    /// <summary>
    /// Unlike ShowScreen, this releases the blocker by polling the routine in WaitForScreen rather
    /// than through a callback. The caller gets the same routine to wait on and read Value from.
    /// </summary>
    public Coroutine<UIScreen> ShowAndGetScreen(RData aData, object aInfo = null)
    {
        Coroutine<UIScreen> routine = ScreenManager.Instance.ShowAndGetScreen(aData, aInfo);
        StartCoroutine(WaitForScreen(routine));
        return routine;
    }

    IEnumerator WaitForScreen(Coroutine<UIScreen> aCoroutine)
    {
        int id = ShowFullscreenBlocker();
        while (!aCoroutine.isDone)
            yield return null;
        HideFullscreenBlocker(id);
    }

    public Coroutine HideScreen(RData aData)
    {
        return ScreenManager.Instance.HideScreen(aData);
    }

    public Coroutine HideScreen(UIScreen aScreen)
    {
        return ScreenManager.Instance.HideScreen(aScreen);
    }

    public void HideScreenLayer(ScreenManager.Layer aLayer)
    {
        ScreenManager.Instance.HideScreenLayer(aLayer);
    }

    /// <summary>
    /// With aShow true, it loads the main selector and waits for it before fading. With false, it
    /// only fetches an already loaded selector, and nothing happens if that is absent or not a
    /// MainLevelSelector.
    /// </summary>
    public void ShowLevelSelector(float aFadeInSec = 2.5f, bool aShow = true)
    {
        StartCoroutine(ShowLevelSelectorRoutine(aFadeInSec, aShow));
    }

    IEnumerator ShowLevelSelectorRoutine(float aFadeTime, bool aShow)
    {
        MainLevelSelector mainLevelScreen = null;

        if (aShow)
        {
            Coroutine<UIScreen> screenRoutine = MonoSingleton<ScreenManagerMobs>.Instance.ShowAndGetScreen(ScreenEnumMapper.Value[EScreen.MainSelector]);
            while (!screenRoutine.isDone)
                yield return null;

            mainLevelScreen = screenRoutine.Value as MainLevelSelector;
        }
        else
        {
            mainLevelScreen = ScreenManager.Instance.GetScreen(ScreenEnumMapper.Value[EScreen.MainSelector]) as MainLevelSelector;
        }

        if (mainLevelScreen != null)
        {
            mainLevelScreen.StartFadeIn(aFadeTime, aShow);
        }
    }

    public void ShowNewObjectiveScreen(NewObjectiveScreen.FaceCompletion aOldProgression, NewObjectiveScreen.FaceCompletion aNewProgression = null)
    {
        // Stops a still-pending request so that only the latest progressions reach the screen.
        if (m_ShowingObjScreen != null)
            StopCoroutine(m_ShowingObjScreen);

        m_ShowingObjScreen = StartCoroutine(StartShowObjScreen(aOldProgression, aNewProgression));
    }

    IEnumerator StartShowObjScreen(NewObjectiveScreen.FaceCompletion aOldProgression, NewObjectiveScreen.FaceCompletion aNewProgression)
    {
        Coroutine<UIScreen> screenRoutine = ShowAndGetScreen(ScreenEnumMapper.Value[EScreen.NewObjectiveScreen]);
        while (!screenRoutine.isDone)
            yield return null;
        
        NewObjectiveScreen myScreen = screenRoutine.Value as NewObjectiveScreen;
        
        if (myScreen != null)
        {
            myScreen.SetCompletions(aOldProgression, aNewProgression);
            myScreen.StartIntro();
        }

        // Cleared so that a later call does not try to stop this finished coroutine.
        m_ShowingObjScreen = null;
        yield return null;
    }

    public void HideNewObjectiveScreen()
    {
        NewObjectiveScreen myScreen = ScreenManager.Instance.GetScreen(ScreenEnumMapper.Value[EScreen.NewObjectiveScreen]) as NewObjectiveScreen;

        if (myScreen != null)
        {
            // Starts the blur and sets the animator's ScreenIn to false. The screen itself is
            // hidden one second later through a DOTween sequence rather than at once.
            MonoSingleton<GameManager>.Instance.BlurIn(0f, 1, MonoSingleton<CameraManager>.Instance.m_BlurDelays["Objective Out"]);
            myScreen.m_ScreenAnimator.SetBool("ScreenIn", false);

            Sequence sequence = DOTween.Sequence();
            sequence.AppendInterval(1.0f);
            sequence.AppendCallback(() =>
            {
                HideScreen(myScreen);
            });

            sequence.Play();
        }
    }

    #endregion
}

/*
 * Runs a modal screen where the player picks, with a slider, how many planets to buy with current
 * stars, and sees the prestige reward left over for each choice; the game stays paused while it is
 * open. A state machine orders the flow: INIT plays entry animations and fades in, a title
 * animation event moves to FTUE, which either runs the tutorial or goes straight to USER_CHOICE,
 * the buy button leads through REMOVE_STERS to FINISH, and the back button leads to QUIT. Animator
 * events and tutorial callbacks advance the tutorial steps. Exiting raises OnPrestigeChoiceMade or
 * OnPrestigeChoiceQuit, fades out, hides the screen, unpauses and removes the back-button entry,
 * first waiting for a scene load when no juice is left over.
 */
using DG.Tweening;
using FrimaEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PrestigeChoiceScreen : UIScreen
{
  public UIPanel m_Panel;
  public MultiSpriteBehavior m_KingMeshRenderer;
  public List<NewBuffScreenAnimationTriggerItem> m_InOutObjects;
  public List<NewBuffScreenAnimationTriggerItem> m_FtueReadyObjects;

  public GameObject m_Blocker;

  public UISliderController m_Slider;
  public UILabel m_PlanetLabel;
  public UILabel m_JuiceLabel;
  public UILabel m_PriceLabel;
  /// <summary>
  /// Star cost per buy count, indexed by the count picked on the slider; filled once in Start.
  /// </summary>
  private List<int> m_PlanetPrices;
  private int m_BuyablePlanetCount;
  /// <summary>
  /// Recomputed on each slider change; DelayedFinish reads the buy count and the juice leftover
  /// when it reports the choice.
  /// </summary>
  private int m_SelectedBuyCount;
  private int m_SelectedPlanetStarCost;
  private int m_SelectedJuiceLeftover;
  /// <summary>
  /// Set by DelayedFinish when no juice is left over; while set, the next scene load finishes
  /// closing the screen, and WaitLevelWasLoaded clears it.
  /// </summary>
  private bool m_WaitingForPlanetTransition;

  public UILabel m_StarCountLabel;
  public UILabel m_PrestigeCountLabel;

  /// <summary>
  /// Both callbacks default to empty lambdas so they can be invoked without a null check; the int
  /// passed is the selected buy count.
  /// </summary>
  public Action<PrestigeChoiceScreen, int> OnPrestigeChoiceMade = (PrestigeChoiceScreen screen, int boughtPlanet) => { };
  public Action<PrestigeChoiceScreen> OnPrestigeChoiceQuit = (PrestigeChoiceScreen screen) => { };

  /// <summary>
  /// King mumble timing for tutorial slides: the first 3 words are covered by a 17-frame intro, and
  /// every further 2 words add 30 frames (see OnFTUESlideDisplayed).
  /// </summary>
  private static readonly int WORDS_PER_MUMBLE_INTRO_OUTRO = 3;
  private static readonly int WORDS_PER_MUMBLE_LOOP = 2;
  private static readonly int MUMBLE_INTRO_TICKS = 17;
  private static readonly int MUMBLE_LOOP_TICKS = 30;

  private static readonly float REMOVE_STARS_TWEEN_TIME = 0.75f;

  private Sequence m_AlphaInSequence;
  private float m_OverallAlpha;

  private StateMachine m_SM;
  private MultiSprite m_KingMultisprite;

  private FTUEPrestigeChoice m_Ftue;

  private Coroutine m_KingMumbleCoroutine;

  /// <summary>
  /// The same key is passed when pausing in Start and when unpausing on exit, so the unpause
  /// matches this screen's pause.
  /// </summary>
  private static readonly string PAUSE_ID = "PrestigeChoiceScreenPause";

  public Animator m_KingAnimator;
  public Animator m_PlanetAnimator;
  public Animator m_JuiceAnimator;

  public AnimationEventReceiver m_TitleAnimListener;
  public AnimationEventReceiver m_PlanetAnimListener;
  public AnimationEventReceiver m_JuiceAnimListener;

  private void Start()
  {
    MonoSingleton<GameManager>.Instance.Paused(true, PrestigeChoiceScreen.PAUSE_ID);

    BackButtonManager.Add(this, new Func<bool>(this.OnBackPhysicalButtonClicked));

    m_Slider.OnSliderChangeDel += OnSliderChangeValue;

    // Expects at least one price, since the last entry is read right below. When the last price
    // equals the current star count, the slider's first argument is one lower; the other arguments
    // are the same in both branches.
    m_PlanetPrices = MonoSingleton<PrestigeManager>.Instance.GetPossibleBuyPlanetCostList();
    m_BuyablePlanetCount = m_PlanetPrices.Count;
    // if enough stars to buy the next one, we have 1 state less than planets
    if(m_PlanetPrices[m_BuyablePlanetCount - 1] == MonoSingleton<StarManager>.Instance.CurrentStars)
    {
      m_Slider.Init(m_BuyablePlanetCount - 2, 0, m_BuyablePlanetCount - 1, m_BuyablePlanetCount - 1, false);
    }
    else
    {
      m_Slider.Init(m_BuyablePlanetCount - 1, 0, m_BuyablePlanetCount - 1, m_BuyablePlanetCount - 1, false);
    }    

    m_StarCountLabel.text = MonoSingleton<StarManager>.Instance.CurrentStars.ToString();
    m_PrestigeCountLabel.text = MonoSingleton<CurrencyManager>.Instance.PrestigePoint.ToString();

    m_PriceLabel.text = MonoSingleton<StarManager>.Instance.CurrentStars.ToString();

    // Reads the renderer's non-public m_MultiSprite field through reflection so SetOverallAlpha
    // can drive the _Alpha property of its material; this depends on that field name.
    m_KingMultisprite = m_KingMeshRenderer.GetType().GetField("m_MultiSprite", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(m_KingMeshRenderer) as MultiSprite;

    m_Ftue = MonoSingleton<FTUEManager>.Instance.m_PrestigeChoiceFTUE;
    // An unfinished tutorial blocks the back button until its TEACH_JUICEBAX step ends in
    // OnFTUEStepOver.
    if(!m_Ftue.IsComplete)
    {
      BackButtonManager.AddBackButtonBlocker(this);
    }

    // Listeners are registered before the state machine starts, because the Title_In_Over event
    // from INIT's animations is what advances to FTUE.
    RegisterAnimEventListeners();

    InitStateMachine();
  }

  private void OnEnable()
  {
    // Subscribed only while enabled; the handler acts only when a planet transition is awaited.
    UnityEngine.SceneManagement.SceneManager.sceneLoaded += OnLevelFinishedLoading;
  }

  private void OnDisable()
  {
    UnityEngine.SceneManagement.SceneManager.sceneLoaded -= OnLevelFinishedLoading;
  }

  protected void OnDestroy()
  {
    m_Slider.OnSliderChangeDel -= OnSliderChangeValue;
  }

  public void OnBuyBtnClicked()
  {
    // The blocker and the locked slider stop further input while the exit sequence runs; only
    // entering FTUE or USER_CHOICE turns the blocker off again.
    m_Blocker.SetActive(true);
    m_Slider.AllowChanges = false;
    m_SM.SetState(PrestigeChoiceState.REMOVE_STERS);
  }

  public void OnBackBtnClicked()
  {
    // Same input lock as the buy path, followed by the QUIT exit.
    m_Blocker.SetActive(true);
    m_Slider.AllowChanges = false;
    m_SM.SetState(PrestigeChoiceState.QUIT);
  }

  private void AlphaIn()
  {
    SetOverallAlpha(0f);
    this.m_AlphaInSequence = DOTween.Sequence();
    this.m_AlphaInSequence.Append(DOTween.To(() => this.GetOverallAlpha,
      new DG.Tweening.Core.DOSetter<float>(this.SetOverallAlpha), 1f, 0.3f));
  }

  private void AlphaOut()
  {
    // Kills a running fade-in so two tweens don't write alpha at once; the fade-out tween reads
    // its start value from m_OverallAlpha.
    if(m_AlphaInSequence != null)
    {
      m_AlphaInSequence.Kill();
    }
    m_Panel.alpha = 1f;
    DOTween.Sequence().Append(DOTween.To(() => this.GetOverallAlpha, new DG.Tweening.Core.DOSetter<float>(this.SetOverallAlpha), 0f, 0.3f)).OnComplete(delegate ()
    {
      // The exit coroutines wait 0.31 s, just past this 0.3 s fade, and then hide the screen
      // through ScreenManagerMobs as well.
      ScreenManager.Instance.HideScreen(this);
    });
  }

  private float GetOverallAlpha
  {
    get
    {
      return m_OverallAlpha;
    }
  }

  /// <summary>
  /// Single setter used by both fade tweens, keeping the king's material, the panel and the cached
  /// value in step.
  /// </summary>
  private void SetOverallAlpha(float aAlpha)
  {
    m_KingMultisprite.GetMaterial().SetFloat("_Alpha", aAlpha);
    m_Panel.alpha = aAlpha;
    m_OverallAlpha = aAlpha;
  }

  #region STATE_MACHINE

  /// <summary>
  /// Each state has only an enter action; transitions come from button handlers, animation events,
  /// tutorial callbacks and tween completions.
  /// </summary>
  private void InitStateMachine()
  {
    this.m_SM = new StateMachine();
    // Add States
    this.m_SM.AddState(PrestigeChoiceState.INIT, StateMachine.TypeActionState.OnEnter, OnEnter_Init_State);
    this.m_SM.AddState(PrestigeChoiceState.FTUE, StateMachine.TypeActionState.OnEnter, OnEnter_FTUE_State);
    this.m_SM.AddState(PrestigeChoiceState.USER_CHOICE, StateMachine.TypeActionState.OnEnter, OnEnter_UserChoice_State);
    this.m_SM.AddState(PrestigeChoiceState.REMOVE_STERS, StateMachine.TypeActionState.OnEnter, OnEnter_RemoveStars_State);
    this.m_SM.AddState(PrestigeChoiceState.FINISH, StateMachine.TypeActionState.OnEnter, OnEnter_Finish_State);
    this.m_SM.AddState(PrestigeChoiceState.QUIT, StateMachine.TypeActionState.OnEnter, OnEnter_Quit_State);
    // Set first state
    this.m_SM.SetState(PrestigeChoiceState.INIT);
  }

  private void OnEnter_Init_State()
  {
    NewBuffScreenAnimationTriggerItem.PlayIn(m_InOutObjects);
    AlphaIn();
    // Tutorial-only objects stay hidden until the tutorial is done; OnFTUEStepOver plays them in
    // at its last step.
    if(m_Ftue.IsComplete)
    {
      NewBuffScreenAnimationTriggerItem.PlayIn(m_FtueReadyObjects);
    }
  }

  private void OnEnter_FTUE_State()
  {
    // Reached from the Title_In_Over event; input unlocks here whether or not the tutorial runs.
    m_Blocker.SetActive(false);
    if(m_Ftue.IsComplete)
    {
      m_SM.SetState(PrestigeChoiceState.USER_CHOICE);
      return;
    }

    // The tutorial reports each slide shown (to size the mumble) and each step's end through these
    // callbacks.
    m_Ftue.StartFTUE(OnFTUEStepOver, OnFTUESlideDisplayed);
  }

  private void OnEnter_UserChoice_State()
  {
    m_Blocker.SetActive(false);
  }

  private void OnEnter_RemoveStars_State()
  {
    // Counts the star label from the current stars down to 0 over REMOVE_STARS_TWEEN_TIME with
    // OutExpo easing, playing the roll sound on every update, then enters FINISH. Only the label
    // changes here.
    Sequence s = DOTween.Sequence();
    s.Append(
      DOTween.To(
        (float qte) => { int intQte = (int)qte; m_StarCountLabel.text = intQte.ToString(); MonoSingleton<AudioManager>.Instance.PlaySound(ESFXs.UI_Screen_CurrencieRoll.ToString(), 1f, 0f, 0f); },
        (float)MonoSingleton<StarManager>.Instance.CurrentStars,
        0f,
        REMOVE_STARS_TWEEN_TIME
      ).SetEase(Ease.OutExpo)
    ).OnComplete(delegate () { m_SM.SetState(PrestigeChoiceState.FINISH); });
  }

  private void OnEnter_Finish_State()
  {
    AudioController.Play(ESFXs.SFX_GUI_Select_Button_GoBackArtifactMenu.ToString());
    NewBuffScreenAnimationTriggerItem.PlayOut(m_InOutObjects);
    NewBuffScreenAnimationTriggerItem.PlayOut(m_FtueReadyObjects);
    // FINISH and QUIT play the same sound and out animations and differ only in the coroutine they
    // start.
    StartCoroutine(DelayedFinish());
  }

  private void OnEnter_Quit_State()
  {
    AudioController.Play(ESFXs.SFX_GUI_Select_Button_GoBackArtifactMenu.ToString());
    NewBuffScreenAnimationTriggerItem.PlayOut(m_InOutObjects);
    NewBuffScreenAnimationTriggerItem.PlayOut(m_FtueReadyObjects);
    StartCoroutine(DelayedQuit());
  }
  #endregion

  #region FTUE
  private void OnFTUEStepOver(PrestigeChoiceFTUEStep a_Step)
  {
    // Each step end stops any running mumble and sends MumbleOut; ResetTrigger first clears a
    // pending MumbleIn so the animator can't consume it afterwards.
    if(m_KingMumbleCoroutine != null)
    {
      CoroutineExtensions.SafeStop(m_KingMumbleCoroutine, this);
    }

    m_KingAnimator.ResetTrigger(MumbleInTriggerName);
    m_KingAnimator.SetTrigger(MumbleOutTriggerName);

    switch(a_Step)
    {
      // Steps chain through animation events: INTRO brings the planet in, its In_Over sets Active,
      // and Active_In_Over calls NextStep; TEACH_PLANET turns the planet off, and its
      // Active_Out_Over brings the juice in, which repeats the pattern; TEACH_JUICEBAX ends the
      // tutorial.
      case PrestigeChoiceFTUEStep.INTRO:
        m_PlanetAnimator.SetTrigger(InTriggerName);
        break;
      case PrestigeChoiceFTUEStep.TEACH_PLANET:
        m_PlanetAnimator.ResetTrigger(ActiveTriggerName);
        m_PlanetAnimator.SetTrigger(ActiveOffTriggerName);
        break;
      case PrestigeChoiceFTUEStep.TEACH_JUICEBAX:
        // Ends the tutorial: unblocks the back button, marks it complete, shows the tutorial-only
        // objects and hands control to the player.
        BackButtonManager.RemoveBackButtonBlocker(this);
        m_Ftue.Complete();
        m_JuiceAnimator.ResetTrigger(ActiveTriggerName);
        m_JuiceAnimator.SetTrigger(ActiveOffTriggerName);
        NewBuffScreenAnimationTriggerItem.PlayIn(m_FtueReadyObjects);
        m_SM.SetState(PrestigeChoiceState.USER_CHOICE);
        break;
      default:
        break;
    }
  }

  private void OnFTUESlideDisplayed(int a_WordCount)
  {
    if(m_KingMumbleCoroutine != null)
    {
      CoroutineExtensions.SafeStop(m_KingMumbleCoroutine, this);
    }

    // Example: 10 words gives 7, then 7/2 = 3 loops of 30 plus 17 intro frames = 107 frames.
    // Integer division truncates, and under 3 words the total goes negative (1 word gives -13), so
    // the coroutine sends MumbleOut at once.
    a_WordCount -= WORDS_PER_MUMBLE_INTRO_OUTRO;
    int mumbleTicks = (a_WordCount / WORDS_PER_MUMBLE_LOOP) * MUMBLE_LOOP_TICKS;
    mumbleTicks += MUMBLE_INTRO_TICKS;

    m_KingMumbleCoroutine = StartCoroutine(KingMumbleCoroutine(mumbleTicks));
  }

  private IEnumerator KingMumbleCoroutine(int a_MumbleTicks)
  {
    m_KingAnimator.ResetTrigger(MumbleOutTriggerName);
    m_KingAnimator.SetTrigger(MumbleInTriggerName);

    int tickCount = 0;
    // Each yield waits one frame, so a_MumbleTicks counts frames, not seconds.
    while(tickCount < a_MumbleTicks)
    {
      ++tickCount;
      yield return 0;
    }

    m_KingAnimator.ResetTrigger(MumbleInTriggerName);
    m_KingAnimator.SetTrigger(MumbleOutTriggerName);
  }
  #endregion

  #region ANIMATION

  /// <summary>
  /// Trigger names are hashed once so Animator calls skip the string lookup.
  /// </summary>
  private static readonly int InTriggerName = Animator.StringToHash("In");
  public static readonly int OutTriggerName = Animator.StringToHash("Out");
  public static readonly int ActiveTriggerName = Animator.StringToHash("Active");
  public static readonly int ActiveOffTriggerName = Animator.StringToHash("ActiveOff");
  public static readonly int MumbleInTriggerName = Animator.StringToHash("MumbleIn");
  public static readonly int MumbleOutTriggerName = Animator.StringToHash("MumbleOut");

  private void RegisterAnimEventListeners()
  {
    m_TitleAnimListener.m_Event.Register(OnTitleAnimEvent, this);
    m_PlanetAnimListener.m_Event.Register(OnPlanetAnimEvent, this);
    m_JuiceAnimListener.m_Event.Register(OnJuiceAnimEvent, this);
  }

  private void UnregisterAnimEventListeners()
  {
    m_TitleAnimListener.m_Event.Unregister(OnTitleAnimEvent);
    m_PlanetAnimListener.m_Event.Unregister(OnPlanetAnimEvent);
    m_JuiceAnimListener.m_Event.Unregister(OnJuiceAnimEvent);
  }

  private void OnTitleAnimEvent(string a_Event)
  {
    switch(a_Event)
    {
      case "Title_In_Over":
        m_SM.SetState(PrestigeChoiceState.FTUE);
        break;
      default:
        break;
    }
  }

  private void OnPlanetAnimEvent(string a_Event)
  {
    switch(a_Event)
    {
      case "In_Over":
        // In_Over starts the Active animation only while the tutorial is incomplete; after
        // completion nothing follows it.
        if(!m_Ftue.IsComplete)
        {
          m_PlanetAnimator.SetTrigger(ActiveTriggerName);
          AudioController.Play(ESFXs.SFX_GUI_Select_Artifact_InMenu.ToString());
        }
        break;
      case "Active_In_Over":
        m_Ftue.NextStep();
        break;
      case "Active_Out_Over":
        m_JuiceAnimator.SetTrigger(InTriggerName);
        break;
      default:
        break;
    }
  }

  private void OnJuiceAnimEvent(string a_Event)
  {
    switch(a_Event)
    {
      case "In_Over":
        if(!m_Ftue.IsComplete)
        {
          m_JuiceAnimator.SetTrigger(ActiveTriggerName);
          AudioController.Play(ESFXs.SFX_GUI_Select_Artifact_InMenu.ToString());
        }
        break;
      case "Active_In_Over":
        m_Ftue.NextStep();
        break;
      case "Active_Out_Over":
        // The juice's off animation starts nothing further; the TEACH_JUICEBAX step has already
        // moved to USER_CHOICE.
        break;
      default:
        break;
    }
  }
  #endregion

  private void OnSliderChangeValue(int a_SliderIdx)
  {
    // The label shows the raw slider index, while the price lookup uses the adjusted count below.
    m_PlanetLabel.text = a_SliderIdx.ToString();
    // we might have 1 state less than planets if we can buy the next one
    if(a_SliderIdx == m_BuyablePlanetCount)
    {
      // An index equal to the number of prices would be out of range, so it maps to the last
      // price: with 3 prices, index 3 gives buy count 2 and m_PlanetPrices[2].
      m_SelectedBuyCount = a_SliderIdx - 1;
    }
    else
    {
      m_SelectedBuyCount = a_SliderIdx;
    }
    m_SelectedPlanetStarCost = m_PlanetPrices[m_SelectedBuyCount];
    // Leftover juice is the prestige reward for the stars left after paying; for example, 500
    // stars minus a 300 cost rates 200 stars. Only AmountGained is kept.
    m_SelectedJuiceLeftover = MonoSingleton<PrestigeManager>.Instance.CalculatePrestigePointRewardByStar(MonoSingleton<StarManager>.Instance.CurrentStars - m_SelectedPlanetStarCost, true).AmountGained;
    m_JuiceLabel.text = m_SelectedJuiceLeftover.ToString();
  }

  private bool OnBackPhysicalButtonClicked()
  {
    OnBackBtnClicked();
    // Always reports the press as consumed after starting the normal back path.
    return true;
  }

  private IEnumerator DelayedFinish()
  {
    // With no leftover juice, the rest of the close waits for a scene load and the end of the
    // inter-planet transition (see WaitLevelWasLoaded).
    if(m_SelectedJuiceLeftover <= 0)
    {
      m_WaitingForPlanetTransition = true;
    }

    if(!m_WaitingForPlanetTransition)
    {
      // The choice is reported first, then 0.85 s passes before the fade.
      OnPrestigeChoiceMade(this, m_SelectedBuyCount);
      yield return new WaitForSeconds(0.85f);
      AlphaOut();
      yield return new WaitForSeconds(0.31f);
      MonoSingleton<ScreenManagerMobs>.Instance.HideScreen(this);
      MonoSingleton<GameManager>.Instance.Paused(false, PrestigeChoiceScreen.PAUSE_ID);
      BackButtonManager.Remove(this);
    }
    else
    {
      // Here the choice is reported only after the wait, and the coroutine ends without hiding the
      // screen.
      yield return new WaitForSeconds(0.85f);
      OnPrestigeChoiceMade(this, m_SelectedBuyCount);
    }
  }

  private void OnLevelFinishedLoading(UnityEngine.SceneManagement.Scene scene, UnityEngine.SceneManagement.LoadSceneMode mode)
  {
    if(m_WaitingForPlanetTransition)
    {
      StartCoroutine(WaitLevelWasLoaded());
    }
  }

  private IEnumerator WaitLevelWasLoaded()
  {
    // Polls once per frame until the transition ends, then fades and closes like the normal exit;
    // clearing the flag keeps later scene loads from running this again.
    while(MonoSingleton<ScreenManagerMobs>.Instance.IsInterPlanetTransitionActive())
    {
      yield return null;
    }
    AlphaOut();
    yield return new WaitForSeconds(0.31f);
    m_WaitingForPlanetTransition = false;
    MonoSingleton<ScreenManagerMobs>.Instance.HideScreen(this);
    MonoSingleton<GameManager>.Instance.Paused(false, PrestigeChoiceScreen.PAUSE_ID);
    BackButtonManager.Remove(this);
  }

  private IEnumerator DelayedQuit()
  {
    // Quitting reports at once, with no buy count, then runs the same fade and cleanup as
    // DelayedFinish.
    OnPrestigeChoiceQuit(this);
    yield return new WaitForSeconds(0.85f);
    AlphaOut();
    yield return new WaitForSeconds(0.31f);
    MonoSingleton<ScreenManagerMobs>.Instance.HideScreen(this);
    MonoSingleton<GameManager>.Instance.Paused(false, PrestigeChoiceScreen.PAUSE_ID);
    BackButtonManager.Remove(this);
  }
}

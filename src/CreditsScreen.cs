/*
 * Shows the credits screen and controls how it opens and closes. On start it fills the role labels
 * with localized text, pauses the game under its own pause name, fades the panel in and registers
 * a back-button handler. The back button and the animator's "credits_ended" event both close the
 * screen through CloseScreen, which fades the panel out and asks the screen manager to hide it.
 * Destroying the screen lifts the pause.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using FrimaEngine;

public class CreditsScreen : UIScreen
{
  private const string EVENT_CLOSE = "credits_ended";
  /// <summary>
  /// Start passes this name to pause the game and OnDestroy passes it to unpause, so the two calls
  /// pair up.
  /// </summary>
  private const string PAUSE_NAME = "CreditsScreen_pause";

  public UIPanel m_Panel;
  public float m_AlphaSpeed;
  public Animator m_Animator;

  /// <summary>
  /// Set once the fade-out starts. A second close request, such as the back button plus the
  /// animation event, then does not start a second CloseRoutine.
  /// </summary>
  private bool m_IsClosing;
  private AnimationEventReceiver m_AnimEventReceiver;

  public List<UILabel> m_Roles;

  /// <summary>
  /// Kept so CloseRoutine can stop an unfinished fade-in before fading out; otherwise both
  /// coroutines would write alpha in the same frames.
  /// </summary>
  private Coroutine m_OpenRoutine;

  void Start()
  {
    Localize();

    m_AnimEventReceiver = GetComponentInChildren<AnimationEventReceiver>();
    m_AnimEventReceiver.m_Event.Register(OnAnimationEvent, this);

    m_OpenRoutine = StartCoroutine(OpenRoutine());

    // The singleton may no longer exist, for example while the scene is being torn down, so its
    // presence is checked before pausing.
    if (MonoSingleton<GameManager>.IsInstantiated) MonoSingleton<GameManager>.Instance.Paused(true, PAUSE_NAME);

    BackButtonManager.Add(this, () =>
      {
        CloseScreen();
        return true;
      });
  }

  protected override void OnDestroy()
  {
    base.OnDestroy();

    if (MonoSingleton<GameManager>.IsInstantiated) MonoSingleton<GameManager>.Instance.Paused(false, PAUSE_NAME);
  }

  private void OnAnimationEvent(string aEvent)
  {
    if (aEvent == EVENT_CLOSE)
    {
      CloseScreen();
    }
  }

  public void CloseScreen()
  {
    if (false == m_IsClosing)
    {
      m_IsClosing = true;
      StartCoroutine(CloseRoutine());
    }

    // The back-button handler is removed on every call, even when a close is already under way.
    BackButtonManager.Remove(this);
  }

  IEnumerator OpenRoutine()
  {
    m_Animator.SetTrigger("In");
    m_Panel.alpha = 0;

    while (true)
    {
      float panelAlpha = m_Panel.alpha;
      // Alpha rises by m_AlphaSpeed per second; with a speed of 2 the panel is fully shown after
      // about half a second, and the routine ends on that frame.
      panelAlpha += Time.deltaTime * m_AlphaSpeed;
      m_Panel.alpha = panelAlpha;

      if (panelAlpha >= 1) yield break;

      yield return null;
    }
  }

  IEnumerator CloseRoutine()
  {
    m_OpenRoutine.SafeStop(this);

    while (m_Panel.alpha > 0)
    {
      float panelAlpha = m_Panel.alpha;
      panelAlpha -= Time.deltaTime * m_AlphaSpeed;
      m_Panel.alpha = panelAlpha;

      // HideScreen is requested on the frame alpha reaches zero or below; the while test then ends
      // the loop on the next pass.
      if (panelAlpha <= 0) MonoSingleton<ScreenManagerMobs>.Instance.HideScreen(this);

      yield return null;
    }
  }

  private void Localize()
  {
    string[] keys =
    {
      "CREDITS_JOB_EXECUTIVE_PRODUCER",
      "CREDITS_JOB_PROJECT_MANAGERS",   
      "CREDITS_JOB_LEAD_GAME_DESIGNER",
      "CREDITS_JOB_GAME_LEVEL_DESIGNER",
      "CREDITS_JOB_LEAD_PROGRAMMER",
      "CREDITS_JOB_PROGRAMMERS",
      "CREDITS_JOB_ART_DIRECTOR",
      "CREDITS_JOB_LEAD_ARTIST",
      "CREDITS_JOB_INTERFACE_DESIGNERS",
      "CREDITS_JOB_LEAD_3D_ARTIST",
      "CREDITS_JOB_TECHNICAL_ARTIST",
      "CREDITS_JOB_2D_ANIMATOR",
      "CREDITS_JOB_3D_ANIMATOR",
      "CREDITS_JOB_QA_TESTERS",
      "CREDITS_JOB_VP_FRIMA_ORIGINALS",
      "CREDITS_JOB_MARKETING_DIRECTOR",
      "CREDITS_JOB_BRAND_MANAGER",
      "CREDITS_JOB_MARKETING_GRAPHIC_DESIGNER",
      "CREDITS_JOB_PUBLISHING_COORDINATOR",
      "CREDITS_JOB_COMMUNITY_MANAGER",
      "CREDITS_SECTION_EDITORIAL_TEAM",
      "CREDITS_JOB_CEO",
      "CREDITS_JOB_CTO",
      "CREDITS_JOB_VP_CREATION",
      "CREDITS_JOB_GAME_DESIGN_DIRECTOR",
      "CREDITS_JOB_SENIOR_ART_DIRECTOR",
      "CREDITS_JOB_TECHNICAL_DIRECTOR",
      "CREDITS_SECTION_GAME_ON_AUDIO",
      "CREDITS_GAME_ON_AUDIO_DIRECTOR",
      "CREDITS_GAME_ON_SOUND_DESIGN",
      "CREDITS_GAME_ON_MUSIC",
      "CREDITS_JOB_SPECIAL_THANKS",
      "CREDITS_FMC"
    };

    // Label i receives key i, so m_Roles must follow the order of the key array and hold no more
    // entries than there are keys; any extra keys are ignored.
    for (var lLoop = 0; lLoop < m_Roles.Count; lLoop++)
    {
      m_Roles[lLoop].text = MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_CREDITS, keys[lLoop]);
    }
  }
}

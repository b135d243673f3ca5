/*
 * HUD for the frenzy meter. Once the manager is initialized, each Update fills the bar from
 * current and max rage, sets the animator's Ready bool, and hides the background while a frenzy
 * can be activated. ActivateFrenzy asks the manager to activate; on success it plays the click
 * animation and sends two analytics events. Start registers an end-of-frenzy callback, and
 * OnDestroy removes it if the manager still exists.
 */
using FrimaEngine;
using System.Collections.Generic;
using UnityEngine;

public class FrenzyHUD : FrimaEngine.UnityBehaviour
{
    public UIProgressBar m_FrenzyBar;
    public UIButtonMob m_FrenzyButton;
    public Animator m_Animator;
    public UISprite m_Background;

    /// <summary>
    /// Hashed once at construction, so animator calls use ids instead of strings.
    /// </summary>
    private readonly int ReadyBoolName = Animator.StringToHash("Ready");
    private readonly int ClicTriggerName = Animator.StringToHash("Clic");
    private readonly int ActiveBoolName = Animator.StringToHash("Active");

    void Start()
    {
        FrenzyManager.Instance.FrenzyEnded.Register(OnFrenzyEnded, this);
        if (FrenzyManager.Instance.IsFrenzyActive)
        {
            // Shows the background if a frenzy is already running at start; Update sets it again
            // on each frame.
            m_Background.gameObject.SetActive(true);
        }
    }

    protected void OnDestroy()
    {
        base.OnDestroy();
        if (FrenzyManager.IsInstantiated)
        {
            FrenzyManager.Instance.FrenzyEnded.Unregister(OnFrenzyEnded);
        }
    }

    private void Update()
    {
        if (!FrenzyManager.IsInstantiated || !FrenzyManager.Instance.Initialized)
            return;

        // Fill is the current rage as a fraction of max; for example, 30 of 60 gives 0.5.
        m_FrenzyBar.value = FrenzyManager.Instance.CurrentRage / FrenzyManager.Instance.MaxRage;

        bool canActivateFrenzy = FrenzyManager.Instance.CanActivateFrenzy();

        m_Animator.SetBool(ReadyBoolName, canActivateFrenzy);
        m_Background.gameObject.SetActive(!canActivateFrenzy);
    }

    private void OnFrenzyEnded()
    {
        m_Animator.ResetTrigger(ActiveBoolName);
    }

    public void ActivateFrenzy()
    {
        if (FrenzyManager.Instance.CanActivateFrenzy())
        {
            // The feedback and analytics run only when the manager reports that activation
            // succeeded.
            if (FrenzyManager.Instance.ActivateFrenzy())
            {
                m_Animator.ResetTrigger(ReadyBoolName);
                m_Animator.SetTrigger(ClicTriggerName);

                var infos = new Dictionary<string, object>();
                infos.Add(AnalyticsManager.Instance.PlayerPersonaID, AnalyticsManager.Instance.PlayerPersona);
                infos.Add(AnalyticsManager.Instance.SessionPlayedID, AnalyticsManager.Instance.SessionPlayed);
                infos.Add(AnalyticsManager.Instance.PerfectWaveRatioID, AnalyticsManager.Instance.GetPerfectWaveRatio());
                ReportingUtil.SendEvent("FrenzyBar_TimesUsed", infos, true);

                infos = new Dictionary<string, object>();
                infos.Add(AnalyticsManager.Instance.PlayerPersonaID, AnalyticsManager.Instance.PlayerPersona);
                infos.Add(AnalyticsManager.Instance.SpenderPersonaID, AnalyticsManager.Instance.SpenderPersona);
                // The delay stat is rounded to a whole number before it is reported.
                infos.Add("Time", Mathf.RoundToInt(FrenzyManager.Instance.DelayAfterCooldownStat));
                infos.Add(AnalyticsManager.Instance.PerfectWaveRatioID, AnalyticsManager.Instance.GetPerfectWaveRatio());
                ReportingUtil.SendEvent("FrenzyBar_DelayAfterFullCooldown", infos, true);
            }
        }
    }

    public void ShowFrenzy()
    {
        // Showing and hiding only set the animator's "In" bool; the animator states do the visible
        // work.
        m_Animator.SetBool("In", true);
    }

    public void HideFrenzy()
    {
        m_Animator.SetBool("In", false);
    }
}

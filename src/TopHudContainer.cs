/*
 * Drives the top HUD: the objective percentage label and juice bar, a row of star animators with
 * fill bars, and the in/out animation of the whole bar. UpdateObjective refreshes the label and
 * bar when ObjectiveManager's values differ from the cached ones, then refreshes the stars on
 * every call. ShowBar and HideBar also subscribe and unsubscribe OnMobFled, so each MobFinished
 * event forces a label refresh. Hiding is delayed by m_HideDelay through a coroutine, which any
 * new visibility call cancels.
 */
using System.Collections;
using System.Collections.Generic;
using FrimaEngine;
using UnityEngine;


public class TopHudContainer : MonoBehaviour
{
    #region members

    #region serialized

    public AbstractJuiceBar m_ObjectiveJuiceBar;
    public UILabel m_JuiceText;

    public GameObject m_ObjectiveContainer;

    public Animator m_Animator;
    public UIButtonMob m_OptionButton;
    public float m_HideDelay = 1f;


    public List<Animator> m_Stars;
    public List<AnimationEventReceiver> m_AnimationEventReceiver;

    public List<UISprite> m_Bars;

    #endregion
    /// <summary>
    /// Hashed once so the animator triggers are set by id.
    /// </summary>
    private readonly int InTriggerName = Animator.StringToHash("in");
    private readonly int OutTriggerName = Animator.StringToHash("out");
    private Coroutine m_HideCoroutine;
    /// <summary>
    /// Per-star on/off state, so that LostStar is set only when a star changes state rather than on
    /// every update.
    /// </summary>
    [HideInInspector] public List<bool> m_StarsIsOn;

    /// <summary>
    /// Cached values that UpdateObjective compares against ObjectiveManager before calling
    /// ForceUpdate; -1 marks that nothing has been cached yet.
    /// </summary>
    private MobUnit m_LastUpdatedCurrentObjectiveValue = new MobUnit(-1);
    private MobUnit m_LastUpdatedMaxObjectiveValue = new MobUnit(-1);

    #endregion

    #region methods

    public void UpdateObjective()
    {
        if (m_ObjectiveContainer != null && m_ObjectiveContainer.activeSelf
            && MonoSingleton<ObjectiveManager>.IsInstantiated)
        {
            if (m_LastUpdatedCurrentObjectiveValue != MonoSingleton<ObjectiveManager>.Instance.CurrentJuiceQuantity ||
                m_LastUpdatedMaxObjectiveValue != MonoSingleton<ObjectiveManager>.Instance.JuiceQuota)
            {
                ForceUpdate();
            }

            m_LastUpdatedCurrentObjectiveValue = (MobUnit)(double)MonoSingleton<ObjectiveManager>.Instance.ObjectiveCompletionSur100;
            m_LastUpdatedMaxObjectiveValue = (MobUnit)100d;
        }

        UpdateStars();
    }

    private void ForceUpdate()
    {
        // The label shows the completion followed by a percent sign, and the bar takes the same
        // value scaled to 0..1. For example, 45 gives "45%" and 0.45.
        string text = string.Format("{0}%", MonoSingleton<ObjectiveManager>.Instance.ObjectiveCompletionSur100);

        m_JuiceText.text = text;
        m_ObjectiveJuiceBar.SetBarPercentage(
            MonoSingleton<ObjectiveManager>.Instance.ObjectiveCompletionSur100 / 100f);
    }

    /// <summary>
    /// Each star i below NbOfStars gets its bar filled with RatioToLoseStar(i) and leaves the lost
    /// state. Every other star gets an empty bar and the lost state. With 3 stars and NbOfStars at
    /// 2, star 2 is emptied and its LostStar is set true once.
    /// </summary>
    private void UpdateStars()
    {
        int curStarCount = 3;
        float ratio = 1f;

        curStarCount = MonoSingleton<ObjectiveManager>.Instance.NbOfStars;

        // Rebuilt with all entries off when the list is missing or shorter than m_Stars, so the
        // next pass turns the held stars on.
        if (m_StarsIsOn == null || m_StarsIsOn.Count < m_Stars.Count)
        {
            m_StarsIsOn = new List<bool>();
            for (int i = 0; i < m_Stars.Count; i++)
            {
                m_StarsIsOn.Add(false);
            }
        }

        for (int i = 0; i < m_Stars.Count; i++)
        {
            ratio = MonoSingleton<ObjectiveManager>.Instance.RatioToLoseStar(i);

            if (curStarCount > i)
            {
                m_Bars[i].fillAmount = ratio;

                if (!m_StarsIsOn[i])
                {
                    m_Stars[i].SetBool("LostStar", false);
                    m_StarsIsOn[i] = true;
                }
            }
            else if (curStarCount <= i)
            {
                m_Bars[i].fillAmount = 0f;

                if (m_StarsIsOn[i])
                {
                    m_Stars[i].SetBool("LostStar", true);
                    m_StarsIsOn[i] = false;
                }
            }
        }
    }

    private void OnMobFled(Mob aMob)
    {
        ForceUpdate();
    }

    public void ShowBar()
    {
        SetBarVisibility(true);

        MonoSingleton<MobManager>.Instance.MobFinished.Register(OnMobFled, this);
    }

    public void HideBar()
    {
        SetBarVisibility(false);

        MonoSingleton<MobManager>.Instance.MobFinished.Unregister(OnMobFled);
    }

    private IEnumerator DelayedHide()
    {
        yield return new WaitForSeconds(m_HideDelay);

        m_Animator.ResetTrigger(InTriggerName);
        m_Animator.SetTrigger(OutTriggerName);
    }

    public void SetBarVisibility(bool visibility)
    {
        // Any pending delayed hide is cancelled first, so a show right after a hide is not undone
        // by it.
        m_HideCoroutine.SafeStop(this);

        if (visibility)
        {
            m_Animator.ResetTrigger(OutTriggerName);
            m_Animator.SetTrigger(InTriggerName);
        }
        else
        {
            m_HideCoroutine = StartCoroutine(DelayedHide());
        }
    }

    public void SetTextContainerVisibility(bool aIsVisible)
    {
        m_ObjectiveContainer.gameObject.SetActive(aIsVisible);
    }

    void Awake()
    {
        m_JuiceText.text = string.Empty;

        // Each receiver's animation events go to OnAnimationEvent, which plays the star-lost sound
        // for its one known event.
        m_AnimationEventReceiver.ForEach(x => x.m_Event.Register(OnAnimationEvent, this));
    }

    void OnAnimationEvent(string aEvent)
    {
        switch (aEvent)
        {
            case "PlayStarLostSound": AudioController.Play(ESFXs.UI_losingAStar_Objective.ToString()); break;
            default: break;
        }
    }

    #endregion
}

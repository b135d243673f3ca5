/*
 * Drives one quick-upgrade button for a single upgrade curve: the first click opens its panel, and
 * a click while it is open buys the upgrade through UpgradeManager. m_IsShown and m_IsOpen decide
 * which Animator triggers fire, and each trigger is paired with resets of the opposing ones. Cost,
 * level and tint are refreshed on UpgradeManager events, after Show, and by a LateUpdate poll
 * every two seconds. Update pulses a closed widget whose upgrade is affordable and closes a panel
 * left open for 2.5 seconds.
 */
using UnityEngine;
using FrimaEngine;
using DG.Tweening;
using System;

public class QuickUpgradeWidget : UnityBehaviour {

    public	GameObject  m_Panel;
    public UISprite     m_Icon;
    public UILabel      m_CostLabel;
    public UILabel      m_LevelLabel;
    public UIButtonMob  m_ShowButton;
    public UIButtonMob  m_UpgradeButton;

    public Color m_EnabledTint = new Color(1f,1f,1f,1f);
    public Color m_DisabledTint = new Color(0.5f,0.5f,0.5f,1.0f);

    private const float UPDATE_INTERVAL = 2f;

    /// <summary>
    /// Set by Show with any curve other than INVALID_ALL.
    /// </summary>
    private ECurveId    m_CurveId;
    private bool        m_IsOpen;
    private bool        m_IsShown;
    /// <summary>
    /// Time.time of the last UpdateInfo, read by the LateUpdate poll.
    /// </summary>
    private float       m_LastUpdateTime;
    private Animator m_Anim;

    readonly int ANIM_SHOW          = Animator.StringToHash("show");
    readonly int ANIM_HIDE          = Animator.StringToHash("hide");
    readonly int ANIM_PANEL_OPEN    = Animator.StringToHash("openPanel");
    readonly int ANIM_PANEL_CLOSE   = Animator.StringToHash("closePanel");
    readonly int ANIM_PANEL_READY   = Animator.StringToHash("Ready");

    private System.Action m_OnOpen;
    private System.Action m_OnUpgrade;

    /// <summary>
    /// Seconds the panel has stayed open; reset on close and after each purchase.
    /// </summary>
    private float m_OpenTime;

	void Awake () {
        // Subscribed here and unsubscribed in OnDestroy if the manager still exists.
        MonoSingleton<UpgradeManager>.Instance.OnObjectUpgraded += OnUpgrade;
        MonoSingleton<UpgradeManager>.Instance.OnUpgradeUnlocked += OnUnlock;

        m_Anim = GetComponent<Animator>();
	}

    protected void OnDestroy()
    {
        base.OnDestroy();

        if (MonoSingleton<UpgradeManager>.IsInstantiated)
        {
            MonoSingleton<UpgradeManager>.Instance.OnObjectUpgraded -= OnUpgrade;
            MonoSingleton<UpgradeManager>.Instance.OnUpgradeUnlocked -= OnUnlock;
        }    
    }

    public void Show(ECurveId aCurve, System.Action aOnOpen, System.Action aOnUpgrade)
    {
        // The callbacks are replaced on every call, even when the widget is already shown.
        m_OnOpen = aOnOpen;
        m_OnUpgrade = aOnUpgrade;

        // INVALID_ALL deactivates the widget and returns before m_CurveId changes.
        gameObject.SetActive(aCurve != ECurveId.INVALID_ALL);
        if (aCurve == ECurveId.INVALID_ALL) return;

        m_CurveId = aCurve;
     
        string icon = MonoSingleton<UpgradeManager>.Instance.GetUpgradeConfig(aCurve).m_UIIconName;
        // Keeps the current icon when the config gives no icon name.
        if (!string.IsNullOrEmpty(icon))
        {
            m_Icon.spriteName = icon;
            m_Icon.MarkAsChanged();
        }

        UpdateInfo();

        // A repeat Show refreshes the info but does not replay the show animation.
        if (m_IsShown) return;
        m_IsShown = true;

        m_Anim.SetTrigger(ANIM_SHOW);
        // Animator triggers stay set until consumed, so stale panel triggers are cleared to keep
        // them from firing after the show state.
        m_Anim.ResetTrigger(ANIM_PANEL_OPEN);
        m_Anim.ResetTrigger(ANIM_PANEL_CLOSE);

        MonoSingleton<UpgradeManager>.Instance.AssureUnlock(m_CurveId);

    }

    public void Hide()
    {
        gameObject.SetActive(m_CurveId != ECurveId.INVALID_ALL);

        if (!m_IsShown) return;
        m_IsOpen = false;
        m_IsShown = false;

        m_Anim.SetTrigger(ANIM_HIDE);
        m_Anim.ResetTrigger(ANIM_PANEL_OPEN);
        m_Anim.ResetTrigger(ANIM_PANEL_CLOSE);
    }

    public void ClosePanel()
    {
        // The panel closes only if it is both open and shown.
        if (!m_IsOpen) return;
        if (!m_IsShown) return;

        m_Anim.SetTrigger(ANIM_PANEL_CLOSE);
        m_Anim.ResetTrigger(ANIM_PANEL_OPEN);

        m_IsOpen = false;
    }

    private void OpenPanel()
    {
        if (m_IsOpen) return;
        if (!m_IsShown) return;

        m_Anim.SetTrigger(ANIM_PANEL_OPEN);
        m_Anim.ResetTrigger(ANIM_PANEL_CLOSE);
        // Clears any pending Ready pulse so it does not play over the opened panel.
        m_Anim.ResetTrigger(ANIM_PANEL_READY);
        m_IsOpen = true;

        if (m_OnOpen != null) m_OnOpen.Invoke();
    }

    public void OnOpenClick()
    {
        if (m_IsOpen)
        {
         
            Upgrade();
        }
        else
        {
            OpenPanel();
        }
    }

    public void Upgrade()
    {

        // When the upgrade cannot be bought, the click closes the panel instead.
        if (!MonoSingleton<UpgradeManager>.Instance.CanUpgradeObject(m_CurveId))
        {
            ClosePanel();
            return;
        }

        MonoSingleton<UpgradeManager>.Instance.UpgradeObject(m_CurveId, false);
        // Invoked without a null check, so Show must have supplied a non-null upgrade callback.
        m_OnUpgrade();

        MonoSingleton<FXManager>.Instance.PlayAtComponent(EFX.CURRENCY_JUICE, m_Icon, PlayerProfile.MobQuality.LOW, false);
        PlayUpgradeSound();

        // Restarting the open timer keeps the panel open for another 2.5 s after each purchase.
        m_OpenTime = 0;
    }

    private void PlayUpgradeSound()
    {
        AudioController.Play(ESFXs.SFX_GUI_Select_Generic.ToString());
    }

    private void OnUpgrade(ECurveId aCurve, int aLevel, bool aFromPrestige)
    {
        UpdateInfo();
    }

    private void OnUnlock(ECurveId aCurve)
    {
        UpdateInfo();
    }


    public void UpdateInfo()
    {
        if (m_CurveId == ECurveId.INVALID_ALL) return;

        // Stamps the time so the LateUpdate poll waits a further two seconds.
        m_LastUpdateTime = Time.time;

        bool canUpgrade = MonoSingleton<UpgradeManager>.Instance.CanUpgradeObject(m_CurveId);

        SetTints(transform, canUpgrade);

        m_UpgradeButton.isEnabled = canUpgrade;
        m_CostLabel.text = MonoSingleton<UpgradeManager>.Instance.GetObjectUpgradePrice(m_CurveId).ToString();
        m_LevelLabel.text = MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_HUD, "HUD_LVL_QUICK_UPGRADE", MonoSingleton<UpgradeManager>.Instance.GetObjectLevel(m_CurveId).ToString());
    }

    private void SetTints(Transform parent, bool aCanUpgrade)
    {
        Color newTints = (aCanUpgrade) ? m_EnabledTint : m_DisabledTint;

        UIWidget[] widgets = transform.GetComponentsInChildren<UIWidget>(true);
        for (int i=0; i < widgets.Length; ++i)
        {
            // The show button keeps its own color.
            if (widgets[i] == m_ShowButton.GetComponent<UIWidget>()) continue;

            // Only RGB changes and each widget keeps its alpha; for example, a widget at alpha 0.3
            // becomes (0.5, 0.5, 0.5, 0.3) with the default disabled tint.
            Color newTint = newTints; newTint.a = widgets[i].color.a;
            widgets[i].color = newTint;
        }

        foreach (Transform child in parent)
        {
            SetTints(child, aCanUpgrade);
        }
    }

    private void LateUpdate()
    {
        if (Time.time - m_LastUpdateTime > UPDATE_INTERVAL)
        {
            UpdateInfo();
        }
    }

    private void Update()
    {
        UpdatePulseAnimation();
        UpdateMaximumOpenTime();
    }

    private void UpdatePulseAnimation()
    {
        if (UiConfig.ShouldWarn() && MonoSingleton<UpgradeManager>.Instance.CanUpgradeObject(m_CurveId) && !m_IsOpen)
        {
            
            // Fires every frame while the warning setting is on, the upgrade is affordable and the
            // panel is closed.
            m_Anim.SetTrigger(ANIM_PANEL_READY);
        }
    }

    // If the opened widget remains open for too long, close it.
    private void UpdateMaximumOpenTime()
    {
        if (m_IsOpen)
        {
            // The check comes before adding this frame's time, so the panel closes on the first
            // frame after the total reaches 2.5 s; the next frame finds it closed and resets the
            // timer.
            if (m_OpenTime >= 2.5f)
            {
                ClosePanel();
            }
            m_OpenTime += Time.deltaTime;
        }
        else
        {
            m_OpenTime = 0f;
        }
    }
}

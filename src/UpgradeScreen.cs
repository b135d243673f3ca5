/*
 * Drives a slide-in upgrade menu: a panel that tweens between two local X positions, pauses the
 * game while open, and switches among five section objects (monster, power-up, buff, shop, quest),
 * keeping their scroll lists and the selected buttons in step. Opening and closing go through
 * SetPanelOpenState, which updates the pause state, scroll cameras, blockers and back-button
 * handler, then passes the chosen section to ChangeSection. ChangeSection gates the shop on
 * internet access, retrying through authentication or a wait coroutine. Otherwise it selects one
 * button, sets the wallet currency and page title, and tells every section which one is current.
 * Availability and daily-quest events only set a flag, and LateUpdate then closes and reopens the
 * panel once to rebuild the current section. Breadcrumb badges and the periodic slide-bar shake
 * are recomputed from the sections and from pending server messages or news.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using com.garrarel.mobs.module.shop.template;
using DG.Tweening;
using FrimaEngine;
using UnityEngine;
using UnityEngine.SocialPlatforms;

public class UpgradeScreen : UIScreen
{
	/// <summary>
	/// Empty base type shared by the row payload classes below; it carries no data itself, and each
	/// subclass adds only the fields its kind of row needs.
	/// </summary>
	public class ScrollData
	{
	}

	public class UpgradableScrollData : ScrollData
	{
		public UpgradableConfig m_UpgradableConfig;

		public Action m_OnUpgrade;

		public Action m_Refresh;

		public bool m_ShowFinger;
	}

	public class ShopScrollData : ScrollData
	{
		public com.garrarel.mobs.module.shop.template.ShopArticleTemplate m_ShopArticle;

		public string m_NormalIconId = string.Empty;

		public string m_PromoIconId = string.Empty;

		public bool IsUniquePurchase()
		{
			// True only when an article exists, it has a reward, the reward type is 2 and the
			// template id equals the fixed id string; a null anywhere in the chain gives false
			// instead of throwing.
			return m_ShopArticle != null && m_ShopArticle.reward != null && m_ShopArticle.reward.rewardType == 2 && m_ShopArticle.reward.rewardTemplateId == "559bd49200e29d350000001c";
		}
	}

	public class PerkScrollData : ScrollData
	{
		public com.garrarel.mobs.module.shop.template.ShopArticleTemplate m_ShopArticle;

		public string m_NormalIconId = string.Empty;

		public string m_PromoIconId = string.Empty;
	}

	public class FacebookLikeScrollData : ScrollData
	{
		public Action m_ClickAction;
	}

	public class TitleScrollData : ScrollData
	{
		public string m_Title;

		public bool m_isSpecial;
	}

	public class QuestScrollData : ScrollData
	{
		public Quest m_Quest;

		public bool m_ShowFinger;
	}

	public class QuestPendingScrollData : ScrollData
	{
	}

	public class AchievementScrollData : ScrollData
	{
		public BaseAchievementData m_AchievementData;
	}

    /// <summary>
    /// None means "keep the current section" when passed to SetPanelOpenState; GetSectionFor throws
    /// for None and Leaderboard because neither has a section object.
    /// </summary>
    public enum UpgradeSection
    {
        Monster,
        PowerUps,
        Buff,
        Shop,
        Quest,
        Leaderboard,
        None,
    }

    private const int OPENED_POSITION = 0;

    /// <summary>
    /// The close tween moves the panel to this same X value, 1570, written as a literal in
    /// StartCloseAnimation.
    /// </summary>
    private const int CLOSED_POSITION = 1570;

    public UpgradeScreenMonsterSection m_MonsterSection;

    public UpgradeScreenPowerupSection m_PowerupSection;

    public UpgradeScreenArtifactSection m_BuffSection;

    public UpgradeScreenShopSection m_ShopSection;

    public UpgradeScreenQuestSection m_QuestSection;

    public RData m_BuffScrollContentRData;

    public RData m_TitleScrollContentRData;

    public RData m_DailyScrollContentRData;

    public RData m_SpecialQuestContentRData;

    public RData m_DailyPendingScrollContentRData;

    public RData m_ObjectiveScrollContentRData;

    public RData m_HCScrollContentRData;

    public RData m_MonsterScrollContentRData;

    public RData m_NewBuffScrollContentRData;

    public RData m_PerkScrollContentRData;

    public RData m_PowerupScrollContentRData;

    public RData m_PrestigeScrollContentRData;

    public RData m_FacebokLikeRData;

    public RData m_RemoveInterstitalRData;

    public UILabel m_PageTitle;

    public UILabel m_CurrencyLabel;

    public UISprite m_CurrencyIcon;

    public UIButtonMob m_PowerupButton;

    public UIButtonMob m_MonsterButton;

    public UIButtonMob m_BuffButton;

    public UIButtonMob m_ShopButton;

    public UIButtonMob m_AchievementButton;

    public UIButtonMob m_LeaderboardButton;

    public UIButtonMob m_NewsButton;

    public UISprite m_AchievementBtnIcon;

    public UISprite m_NewsBtnIcon;

    public GameObject m_InvisibleBlocker;

    public Transform m_OpenButtonIcon;

    public Transform m_AnimationPanel;

    public Ease m_OpenEase;

    public Ease m_CloseEase;

    public float m_OpenDuration;

    public Animator m_Animator;

    /// <summary>
    /// Audio clip names come from the enum member names through ToString, computed once per
    /// instance.
    /// </summary>
    private readonly string m_OpenSoundName = ESFXs.SFX_GUI_Select_PauseMenuSlideIn.ToString();

    private readonly string m_CloseSoundName = ESFXs.SFX_GUI_Select_PauseMenuSlideOut.ToString();

    /// <summary>
    /// Trigger names are hashed once, so In and Out can set and reset triggers by id.
    /// </summary>
    private readonly int m_InTriggerName = Animator.StringToHash("In");

    private readonly int m_OutTriggerName = Animator.StringToHash("Out");

    /// <summary>
    /// Last value set by SetPanelOpenState; it also gates the slide-bar recheck in Update and the
    /// deferred rebuild requested by the availability handlers.
    /// </summary>
    private bool m_IsPanelOpen;

    /// <summary>
    /// Starts on PowerUps; InitInfos may override it, and SetPanelOpenState keeps it when passed
    /// None, so reopening returns to the last section.
    /// </summary>
    private UpgradeSection m_CurrentSection = UpgradeSection.PowerUps;

    /// <summary>
    /// Set by In and cleared by Out; SetPanelOpenState refuses to open while this is false unless
    /// aForce is true.
    /// </summary>
    private bool m_IsIn;

    private float m_StartTime;

    private int m_MonsterToUnlock;

    public float m_SlideInShakeTotalDelay = 10f;

    private LastOpenAnimationType m_LastOpenType;

    private Tweener m_OpenCloseTween;

    public MobsEvent m_OnOpenButton;

    public MobsEvent m_OnPanelClosed;

    public WalletUI m_UpgradeScreenWallet;

    /// <summary>
    /// Countdown for the slide-bar badge check; Update reloads it from m_SlideInShakeTotalDelay
    /// each time it reaches zero while the panel is closed.
    /// </summary>
    private float m_SlideInShakeRemainingTime;

    /// <summary>
    /// Matches news whose template has newsType 1 or 4; news without a template never matches.
    /// Built in Awake and shared by the news button, its badge and the news viewer call.
    /// </summary>
    private Func<News, bool> m_LetterNewsFilter;
    /// <summary>
    /// Set by availability changes and RefreshPanelOpenState, then consumed in LateUpdate, so
    /// several requests in one frame cause a single rebuild.
    /// </summary>
    private bool m_ShouldRefreshSection;
    /// <summary>
    /// Seconds WaitForProductListAndDoAction waits for internet before it runs its action anyway.
    /// </summary>
    private static float WAIT_FOR_PING_TIMEOUT = 10f;
    /// <summary>
    /// isReconnecting marks that the next ChangeSection call is a retry; loadingReason holds the id
    /// returned by ShowLoading, or -1 when no loading indicator is held.
    /// </summary>
    private bool isReconnecting;
    private int loadingReason = -1;

	public bool IsPanelOpen
	{
		get
		{
			return m_IsPanelOpen;
		}
	}

	public UpgradeSection CurrentUpgradeSectionEnum
	{
		get
		{
			return m_CurrentSection;
		}
	}

	/// <summary>
	/// Null when no section is current; otherwise resolved through GetSectionFor, which throws for
	/// Leaderboard.
	/// </summary>
	public UpgradeScreenSection CurrentUpgradeSection
	{
		get
		{
			if (CurrentUpgradeSectionEnum == UpgradeSection.None)
			{
				return null;
			}
			return GetSectionFor(CurrentUpgradeSectionEnum);
		}
	}

	public UIScrollListMob CurrentScrollList
	{
		get
		{
			if (CurrentUpgradeSection != null)
			{
				return CurrentUpgradeSection.m_Scroll;
			}
			return null;
		}
	}

	public bool CanShowUpgradeScreen
	{
		get
		{
			// The conditions short-circuit left to right, so each IsInstantiated check stops that
			// manager's Instance from being read when the manager does not exist.
			return PrestigeManager.IsInstantiated && !PrestigeManager.Instance.isDoingPrestige && SpawnManager.IsInstantiated && SpawnManager.Instance.CanShowUpgradeScreen && GameManager.IsInstantiated && !GameManager.Instance.m_IsDoingTransition && FTUEManager.Instance.CanDisplayUpgradeMenu;
		}
	}

    public Transform m_GlowTop;
    public Transform m_GlowBottom;
    public UISprite m_BCSlideBar;

    public UISprite m_BCPowerUp;

    public UISprite m_BCMonster;

    public UISprite m_BCArtifact;

    public UISprite m_BCShop;

    public UISprite m_BCAchievement;

    public UISprite m_BCLeaderboard;

    public UISprite m_BCNews;

    public UISprite m_PlayPauseIcon;

    private void Awake()
    {
        // The panel stays hidden until the first-time flow allows the menu; until then
        // OnFTUEStepCompleted is subscribed so it can show the panel later.
        m_AnimationPanel.gameObject.SetActive(FTUEManager.Instance.CanDisplayUpgradeMenu);
        if (!FTUEManager.Instance.CanDisplayUpgradeMenu)
        {
            FTUEManager.m_OnFTUECompleted += OnFTUEStepCompleted;
        }
        // Registers itself on the GameManager and routes clicks on the shared menu blocker to
        // close the panel.
        GameManager.Instance.m_UpgradeScreen = this;
        EventDelegate.Add(GameManager.Instance.m_GameUI.m_UpgradeMenuBlocker.onClick, OnBlockerClicked);
        m_LetterNewsFilter = (News x) =>
        {
            if (x.m_Template != null)
            {
                return x.m_Template.newsType == 1 || x.m_Template.newsType == 4;
            }
            return false;
        };
        m_ShouldRefreshSection = false;
    }

    private void Update()
    {
        // While closed, the badge is rechecked every m_SlideInShakeTotalDelay seconds (10 by
        // default), which also shakes the button when anything is pending. The countdown keeps
        // running while open, so it is usually negative on close and triggers an immediate
        // recheck.
        if (!m_IsPanelOpen && m_SlideInShakeRemainingTime <= 0f)
        {
            m_SlideInShakeRemainingTime = m_SlideInShakeTotalDelay;
            RefreshSlideInBreadcrumb();
        }
        m_SlideInShakeRemainingTime -= Time.deltaTime;
    }

    private void LateUpdate()
    {
        // Closing with None keeps m_CurrentSection, so the reopen rebuilds the same section; with
        // aForce false, the reopen is skipped if Out was called since the panel opened.
        if (m_ShouldRefreshSection)
        {
            SetPanelOpenState(false, UpgradeSection.None, -1, false, false);
            SetPanelOpenState(true, m_CurrentSection, -1, false, false);
        }
        m_ShouldRefreshSection = false;
    }

    private void OnFTUEStepCompleted(FTUE step)
    {
        // Unsubscribes only once the menu is allowed, so earlier step completions leave the
        // handler waiting.
        if (FTUEManager.Instance.CanDisplayUpgradeMenu)
        {
            FTUEManager.m_OnFTUECompleted -= OnFTUEStepCompleted;
            m_AnimationPanel.gameObject.SetActive(FTUEManager.Instance.CanDisplayUpgradeMenu);
        }
    }

    public override void InitInfos(object aInfos)
    {
        base.InitInfos(aInfos);
        // Only an UpgradeSection payload changes the starting section; any other payload is
        // ignored here.
        if (aInfos is UpgradeSection)
        {
            m_CurrentSection = (UpgradeSection)aInfos;
        }
        // Availability changes and daily-quest changes share one handler, which only defers a
        // rebuild while the panel is open.
        AvailabilityManager.Instance.m_OnAvailabilitiesChanged.Register(AvailabilityManager_OnAvailabilityChange, this);
        QuestManager.Instance.m_OnDailiesChanged.Register(AvailabilityManager_OnAvailabilityChange, this);
        NewsManager.Instance.m_OnNewsShown.Register(NewsManager_OnNewsShown, this);
    }

    private void AvailabilityManager_OnAvailabilityChange()
    {
        if (m_IsPanelOpen)
        {
            m_ShouldRefreshSection = true;
        }
    }

    public void RefreshPanelOpenState()
    {
        if (m_IsPanelOpen)
        {
            m_ShouldRefreshSection = true;
        }
    }

    private void NewsManager_OnNewsShown()
    {
        RefreshSectionBreadcrumbs();
    }

    private void Start()
    {
        SetPanelOpenState(false, UpgradeSection.None);
        m_QuestSection.BreadcrumbChanged.Register(RefreshSectionBreadcrumbs, this);
    }

    protected void OnDestroy()
    {
        if (AvailabilityManager.IsInstantiated)
        {
            AvailabilityManager.Instance.m_OnAvailabilitiesChanged.Unregister(AvailabilityManager_OnAvailabilityChange);
        }
        if (NewsManager.IsInstantiated)
        {
            NewsManager.Instance.m_OnNewsShown.Unregister(NewsManager_OnNewsShown);
        }
        if (FTUEManager.IsInstantiated)
        {
            FTUEManager.m_OnFTUECompleted -= OnFTUEStepCompleted;
        }
        base.OnDestroy();
    }

    public void In()
    {
        // Resetting the opposite trigger first keeps a pending Out from firing after this In.
        m_Animator.ResetTrigger(m_OutTriggerName);
        m_Animator.SetTrigger(m_InTriggerName);
        m_IsIn = true;
    }

    public void Out()
    {
        // Out tolerates a missing or destroyed animator through Unity's bool conversion, unlike
        // In; m_IsIn is cleared either way.
        if ((bool)m_Animator)
        {
            m_Animator.ResetTrigger(m_InTriggerName);
            m_Animator.SetTrigger(m_OutTriggerName);
        }
        m_IsIn = false;
    }

    private void OnEnable()
    {
        // Only the Buff section is reselected when the object is re-enabled, which re-runs
        // SectionChanged on every section for it.
        if (m_CurrentSection == UpgradeSection.Buff)
        {
            ChangeSection(m_CurrentSection, -1, false);
        }
    }

    public void OnOpenButton()
    {
        // While opening is not allowed, the button can still close a panel that is already open.
        if (!CanShowUpgradeScreen && !IsPanelOpen)
        {
            return;
        }
        m_OnOpenButton.Invoke();
        SetPanelOpenState(!m_IsPanelOpen);
    }

    [ContextMenu("Close screen")]
    public void ClosePanel()
    {
        SetPanelOpenState(false);
    }

	public void SetPanelOpenState(bool aIsOpen, UpgradeSection aUpgradeSection = UpgradeSection.None, int aEnumTarget = -1, bool aShowFinger = false, bool aForce = false)
	{
		// Opening requires the panel to be animated in unless forced; closing is never blocked
		// here.
		if (aIsOpen && !m_IsIn && !aForce)
		{
			return;
		}
		m_IsPanelOpen = aIsOpen;
		// Shows the play icon while open and the pause icon while closed.
		m_PlayPauseIcon.spriteName = (m_IsPanelOpen ? "ico_upgradeMenu_play_ui" : "ico_upgradeMenu_pause_ui");
		m_PlayPauseIcon.SetDirty();
		// The game stays paused for as long as the panel is open, under this reason key.
		GameManager.Instance.Paused(m_IsPanelOpen, "UpgradeScreen-Pause");
		// Each section's scroll camera renders only while the panel is open.
		ForeachSection(delegate(UpgradeScreenSection x)
		{
			if ((bool)x.m_ScrollUICamera)
			{
				x.m_ScrollUICamera.enabled = m_IsPanelOpen;
			}
		});
		if (aUpgradeSection != UpgradeSection.None)
		{
			m_CurrentSection = aUpgradeSection;
		}
		// Shop falls back to PowerUps when there is no internet, so this method does not open onto
		// the shop without it; ChangeSection has its own shop gate with retry popups.
		if (m_CurrentSection == UpgradeSection.Shop && !CanShowShop())
		{
			m_CurrentSection = UpgradeSection.PowerUps;
		}
		if (m_IsPanelOpen)
		{
			SetGlowsPosition();
			In();
			ShowBlocker();
			// Cancels a ClearScrollList still scheduled by a close less than a second ago, so the
			// lists are not cleared after the reopen.
			CancelInvoke("ClearScrollList");
			StartOpenAnimation();
			ChangeSection((m_CurrentSection == UpgradeSection.None) ? UpgradeSection.PowerUps : m_CurrentSection, aEnumTarget, aShowFinger);
			m_InvisibleBlocker.SetActive(true);
			// The registered delegate closes the panel and returns true.
			BackButtonManager.Add(this, delegate
			{
				SetPanelOpenState(false);
				return true;
			});
		}
		else
		{
			StartCloseAnimation();
            // List clearing runs one second later, invoked by name; reopening before then cancels
            // it.
            Invoke("ClearScrollList", 1f);
            HideBlocker();
			ForeachSection(delegate(UpgradeScreenSection x)
			{
				x.HideScrollList();
			});
			m_InvisibleBlocker.SetActive(false);
			m_OnPanelClosed.Invoke();
			BackButtonManager.Remove(this);
		}
		RefreshNewsButtonState();
		RefreshQuestButtonState();
	}

    /// <summary>
    /// Aligns the top glow with the top of the power-up button's collider and the bottom glow with
    /// the bottom of the news button's collider, keeping each glow's X and setting world Z to 0.
    /// Any exception, such as a missing collider, leaves the glows where they were.
    /// </summary>
    private void SetGlowsPosition()
    {
        try
        {
            var buttonPos = this.m_PowerupButton;
            Collider buttonPoscol = buttonPos.GetComponent<Collider>();
            Bounds buttonBounds = buttonPoscol.bounds;
            m_GlowTop.position = new Vector3(m_GlowTop.position.x, buttonBounds.max.y, 0);
            buttonPos = this.m_NewsButton;
            buttonPoscol = buttonPos.GetComponent<Collider>();
            buttonBounds = buttonPoscol.bounds;
            m_GlowBottom.position = new Vector3(m_GlowBottom.position.x, buttonBounds.min.y, 0);
        }
        catch (System.Exception e)
        {
        }
    }

	/// <summary>
	/// Enables the quest button and tints its icon full white when enabled, or 128/255 grey at full
	/// alpha when disabled.
	/// </summary>
	private void RefreshQuestButtonState()
	{
		bool flag = QuestManager.Instance.GetAllActiveOrCompleteTimedQuest().Count > 0 || AvailabilityManager.Instance.m_QuestToCome.Count > 0;
		flag = true;
		m_AchievementButton.isEnabled = flag;
		if (flag)
		{
			m_AchievementBtnIcon.color = new Color(1f, 1f, 1f, 1f);
		}
		else
		{
			m_AchievementBtnIcon.color = new Color(0.5019608f, 0.5019608f, 0.5019608f, 1f);
		}
	}

    public void OnBlockerClicked()
    {
        SetPanelOpenState(false);
    }

	private static void ShowBlocker()
	{
		GameManager.Instance.m_GameUI.ShowBlocker(true);
	}

	private void HideBlocker()
	{
		GameManager.Instance.m_GameUI.ShowBlocker(false);
	}

	private void StartCloseAnimation()
	{
		if (m_OpenCloseTween != null && m_OpenCloseTween.IsActive() && m_LastOpenType != LastOpenAnimationType.Close)
		{
			m_OpenCloseTween.Kill();
		}
		m_OpenCloseTween.Kill();
		// Slides to local X 1570 over m_OpenDuration; when it finishes, CloseComplete rechecks the
		// slide-bar badge and clears the tween reference.
		m_OpenCloseTween = m_AnimationPanel.DOLocalMove(new Vector3(1570f, 0f, m_AnimationPanel.position.z), m_OpenDuration).SetEase(m_CloseEase).OnComplete(CloseComplete);
		AudioController.Play(m_CloseSoundName);
		m_LastOpenType = LastOpenAnimationType.Close;
	}

	private void CloseComplete()
	{
		RefreshSlideInBreadcrumb();
		m_OpenCloseTween = null;
	}

	private void StartOpenAnimation()
	{
		if (m_OpenCloseTween != null && m_OpenCloseTween.IsActive() && m_LastOpenType != 0)
		{
			m_OpenCloseTween.Kill();
		}
		// Slides to local X 0; the slide-bar badge is hidden while open because the individual
		// section badges show instead.
		m_OpenCloseTween = m_AnimationPanel.DOLocalMove(new Vector3(0f, 0f, m_AnimationPanel.position.z), m_OpenDuration).SetEase(m_OpenEase).OnComplete(OpenComplete);
		AudioController.Play(m_OpenSoundName);
		m_BCSlideBar.gameObject.SetActive(false);
		RefreshSectionBreadcrumbs();
		m_LastOpenType = LastOpenAnimationType.Open;
	}

	private void OpenComplete()
	{
		m_OpenCloseTween = null;
	}

	/// <summary>
	/// Shows each section's own badge and the news badge, and while closed also recomputes the
	/// combined slide-bar badge.
	/// </summary>
	public void RefreshSectionBreadcrumbs()
	{
		m_BCArtifact.gameObject.SetActive(m_BuffSection.ShowSectionBreadcrumb);
		m_BCShop.gameObject.SetActive(m_ShopSection.ShowSectionBreadcrumb);
		m_BCAchievement.gameObject.SetActive(m_QuestSection.ShowSectionBreadcrumb);
		RefreshNewsBreadcrumbs();
		if (!m_IsPanelOpen)
		{
			RefreshSlideInBreadcrumb();
		}
	}

	private void RefreshSlideInBreadcrumb()
	{
		// Any section or news notification shows the slide bar and fires the shake trigger;
		// otherwise the bar is hidden and no trigger fires.
		bool flag = BreadcrumbSlideBarAnyNotif;
		if (flag)
		{
			m_Animator.SetTrigger("buttonshake");
		}
		m_BCSlideBar.gameObject.SetActive(flag);
	}

	private bool BreadcrumbSlideBarAnyNotif
	{
		get
		{
			return m_BuffSection.ShowSectionBreadcrumb || m_ShopSection.ShowSectionBreadcrumb || m_QuestSection.ShowSectionBreadcrumb || IsNewsBreadcrumbsActive();
		}
	}

	public void OnClickShop()
	{
		ChangeSection(UpgradeSection.Shop);
	}

	public void OnClickPrestige()
	{
		ChangeSection(UpgradeSection.Buff);
	}

	public void OnClickMonster()
	{
		ChangeSection(UpgradeSection.Monster);
	}

	public void OnClickPowerups()
	{
		ChangeSection(UpgradeSection.PowerUps);
	}

	public void OnClickAchievement()
	{
		ChangeSection(UpgradeSection.Quest);
	}

	public void OnClickLeaderboard()
	{
		// Shows the platform leaderboard only when signed in; otherwise the click does nothing.
		// The current section is not changed either way.
		if (NativeApiManager.Instance.IsAuthenticated)
		{
			Social.ShowLeaderboardUI();
		}
	}

    public void OnClickNews()
    {
        // News counts as present when the server has a message pending or the filter matches any
        // news.
        bool hasNews = ServerManager.Instance.IsMessagePending() || NewsManager.Instance.ExistsNews(m_LetterNewsFilter);
        if (hasNews)
        {
            // Captures the current section's button, so the completion callback can reselect it in
            // place of the news button.
            UIButtonMob lastBtn = null;
            switch (m_CurrentSection)
            {
                case UpgradeSection.Buff:
                    lastBtn = m_BuffButton;
                    break;
                case UpgradeSection.Leaderboard:
                    lastBtn = m_LeaderboardButton;
                    break;
                case UpgradeSection.Monster:
                    lastBtn = m_MonsterButton;
                    break;
                case UpgradeSection.PowerUps:
                    lastBtn = m_PowerupButton;
                    break;
                case UpgradeSection.Quest:
                    lastBtn = m_AchievementButton;
                    break;
                case UpgradeSection.Shop:
                    lastBtn = m_ShopButton;
                    break;
            }
            // A pending server message takes priority over filtered news, and only one of them is
            // shown per click.
            if (ServerManager.Instance.IsMessagePending())
            {
                ServerManager.Instance.Messaging.ShowMessage(delegate
                {
                    m_NewsButton.SetSelected(false);
                    lastBtn.SetSelected(true);
                    RefreshNewsButtonState();
                });
            }
            else if (NewsManager.Instance.ExistsNews(m_LetterNewsFilter))
            {
                NewsManager.Instance.ShowNextNews(delegate
                {
                    m_NewsButton.SetSelected(false);
                    lastBtn.SetSelected(true);
                    RefreshNewsButtonState();
                }, m_LetterNewsFilter);
            }
        }
        // Refreshed now and again in each completion callback.
        RefreshNewsButtonState();
    }

	private void RefreshNewsButtonState()
	{
		// The button is usable only while a server message is pending or filtered news exists;
		// otherwise the icon is dimmed to 128/255 grey.
		bool flag = ServerManager.Instance.IsMessagePending() || NewsManager.Instance.ExistsNews(m_LetterNewsFilter);
		m_NewsButton.isEnabled = flag;
		if (!flag)
		{
			m_NewsBtnIcon.color = new Color(0.5019608f, 0.5019608f, 0.5019608f, 1f);
			m_NewsBtnIcon.MarkAsChanged();
		}
		else
		{
			m_NewsBtnIcon.color = new Color(1f, 1f, 1f, 1f);
			m_NewsBtnIcon.MarkAsChanged();
		}
	}

	private void RefreshNewsBreadcrumbs()
	{
		if (IsNewsBreadcrumbsActive())
		{
			m_BCNews.gameObject.SetActive(true);
		}
		else
		{
			m_BCNews.gameObject.SetActive(false);
		}
	}

	private bool IsNewsBreadcrumbsActive()
	{
		// The badge tracks news not yet all shown, while the button tracks any existing news, so
		// the button can stay enabled after the badge clears.
		return ServerManager.Instance.IsMessagePending() || !NewsManager.Instance.AllShown(m_LetterNewsFilter);
	}

	private bool CanShowShop()
	{
		// Shop access depends only on internet availability here.
		return ServerManager.Instance.InternetAvailable;
	}

    public void ChangeSection(UpgradeSection aUpgradeSection, int aEnumTarget = -1, bool aShowFinger = false)
    {
		// A retry sets isReconnecting before re-entering this method. Consuming it here marks the
		// call as a retry and releases any loading indicator it holds, so a second failure shows
		// an error instead of retrying again.
		bool alreadyReconnected = false;
		if (isReconnecting)
		{
			isReconnecting = false;
			alreadyReconnected = true;
			if (loadingReason >= 0)
			{
				MainManager.Instance.HideLoading(loadingReason);
				loadingReason = -1;
			}
		}
        if (aUpgradeSection == UpgradeSection.Shop && !CanShowShop())
        {
            // Not signed in: the first attempt shows loading and authenticates, then re-enters
            // with Shop whatever the result; a retry that still fails shows a login-required
            // popup.
            if (!NativeApiManager.Instance.IsAuthenticated)
            {
                if (!alreadyReconnected)
                {
                    isReconnecting = true;
                    loadingReason = MainManager.Instance.ShowLoading();
                    NativeApiManager.Instance.Auth(delegate (bool success)
                    {
                        ChangeSection(UpgradeSection.Shop);
                    });
                }
                else
                {
                    PopupManagerMobs.Instance.ShowGenericOkPopup(LocManager.Instance.GetString(LocData.SECTION_POPUP, "POPUP_ERROR_TITLE"), LocManager.Instance.GetString(LocData.SECTION_POPUP, "POPUP_LOGIN_REQUIREMENT_FOR_IAP"), LocManager.Instance.GetString(LocData.SECTION_POPUP, "POPUP_OK"));
                }
            }
            else
            {
                // Signed in but offline: a Retry/Cancel popup appears. Retry shows loading, waits
                // up to WAIT_FOR_PING_TIMEOUT seconds for internet, then re-enters as a retry with
                // the same section.
                PopupManagerMobs.Instance.ShowYesNoPopup(LocManager.Instance.GetString(LocData.SECTION_POPUP, "POPUP_ERROR_TITLE"), LocManager.Instance.GetString(LocData.SECTION_POPUP, "POPUP_INTERNET_REQUIREMENT"), null, LocManager.Instance.GetString(LocData.SECTION_POPUP, "POPUP_RETRY"), LocManager.Instance.GetString(LocData.SECTION_POPUP, "POPUP_CANCEL"), delegate
                    {
                        int loadingID = MainManager.Instance.ShowLoading();
                        StartCoroutine(WaitForProductListAndDoAction(delegate
                        {
                            isReconnecting = true;
                            MainManager.Instance.HideLoading(loadingID);
                            ChangeSection(aUpgradeSection);
                        }));
                    }, null, null, false);
            }
            // The section, buttons and title stay unchanged when the shop cannot be shown.
            return;
        }
        // All six buttons are deselected before the matching one is selected, so a valid section
        // ends with exactly one selected.
        m_CurrentSection = aUpgradeSection;
        m_PowerupButton.SetSelected(false);
        m_MonsterButton.SetSelected(false);
        m_BuffButton.SetSelected(false);
        m_ShopButton.SetSelected(false);
        m_AchievementButton.SetSelected(false);
        m_LeaderboardButton.SetSelected(false);
        string pageTitle = string.Empty;
        switch (aUpgradeSection)
        {
            case UpgradeSection.PowerUps:
                m_PowerupButton.SetSelected(true);
                SetCurrency(ECurrencyUI.NONE);
                pageTitle = LocManager.Instance.GetString(LocData.SECTION_POWER_UPS_MENU, "POWER_UPS_MENU_MAIN_TITLE");
                break;
            case UpgradeSection.Monster:
                m_MonsterButton.SetSelected(true);
                pageTitle = LocManager.Instance.GetString(LocData.SECTION_MONSTERS_MENU, "MONSTERS_MENU_MAIN_TITLE");
                SetCurrency(ECurrencyUI.NONE);
                break;
            case UpgradeSection.Buff:
                // The Buff, Shop and Quest cases count every visit in analytics, including
                // reselection from OnEnable or a LateUpdate rebuild.
                AnalyticsManager.Instance.ArtefactVisited++;
                m_BuffButton.SetSelected(true);
                SetCurrency(ECurrencyUI.RELIC);
                pageTitle = LocManager.Instance.GetString(LocData.SECTION_BUFF_MENU, "BUFF_MENU_TITLE");
                break;
            case UpgradeSection.Shop:
                AnalyticsManager.Instance.ShopVisited++;
                m_ShopButton.SetSelected(true);
                SetCurrency(ECurrencyUI.HARD_CURRENCY);
                pageTitle = LocManager.Instance.GetString(LocData.SECTION_SHOP, "SHOP_MAIN_TITLE");
                break;
            case UpgradeSection.Quest:
                AnalyticsManager.Instance.QuestVisited++;
                m_AchievementButton.SetSelected(true);
                SetCurrency(ECurrencyUI.HARD_CURRENCY);
                pageTitle = LocManager.Instance.GetString(LocData.SECTION_QUESTS, "QUESTS_QUEST_TITLE");
                break;
            // Leaderboard selects its button but leaves pageTitle empty, so the title label is
            // cleared.
            case UpgradeSection.Leaderboard:
                m_LeaderboardButton.SetSelected(true);
                SetCurrency(ECurrencyUI.NONE);
                break;
            // Any other value, such as None, returns after m_CurrentSection is set and every
            // button deselected, without notifying sections or changing the title.
            default:
                return;
        }
        // Every section is told the new section, target and finger flag, not just the selected
        // one.
        ForeachSection(delegate (UpgradeScreenSection x)
        {
            x.SectionChanged(aUpgradeSection, aEnumTarget, aShowFinger);
        });
        m_PageTitle.text = pageTitle;
        RefreshSectionBreadcrumbs();
        // GameManager is notified only while the panel is open, so a selection made while closed,
        // such as from OnEnable, is not reported.
        if (m_IsPanelOpen)
        {
            GameManager.Instance.OnUpgradeScreenPanelOpen(aUpgradeSection);
        }
    }

    private IEnumerator WaitForProductListAndDoAction(System.Action a_Action)
    {
        // Polls once per frame; the action runs when internet returns or after
        // WAIT_FOR_PING_TIMEOUT seconds, so the action itself rechecks. At 60 fps, 10 seconds is
        // about 600 frames.
        float timer = 0;
        while (!ServerManager.Instance.InternetAvailable && timer < WAIT_FOR_PING_TIMEOUT)
        {
            yield return null;
            timer += Time.deltaTime;
        }
        a_Action.Invoke();
    }

    public void SetCurrency(ECurrencyUI aCurrency)
    {
        m_UpgradeScreenWallet.SetCurrencyMode(aCurrency);
    }

    /// <summary>
    /// Maps an enum value to its section object; Leaderboard and None have no section and throw
    /// ArgumentOutOfRangeException.
    /// </summary>
    public UpgradeScreenSection GetSectionFor(UpgradeSection aSection)
    {
        switch (aSection)
        {
            case UpgradeSection.Monster:
                return m_MonsterSection;
            case UpgradeSection.PowerUps:
                return m_PowerupSection;
            case UpgradeSection.Buff:
                return m_BuffSection;
            case UpgradeSection.Shop:
                return m_ShopSection;
            case UpgradeSection.Quest:
                return m_QuestSection;
            case UpgradeSection.Leaderboard:
                throw new ArgumentOutOfRangeException("aSection", aSection, null);
            case UpgradeSection.None:
                throw new ArgumentOutOfRangeException("aSection", aSection, null);
            default:
                throw new ArgumentOutOfRangeException("aSection", aSection, null);
        }
    }

    public void RefreshUpgradeScreen()
    {
        // Rebuilds only the scroll list of the current section.
        CurrentUpgradeSection.RefreshScrollList();
    }

	/// <summary>
	/// Visits the five sections in a fixed order; a null action does nothing. Leaderboard has no
	/// section and is never visited.
	/// </summary>
	public void ForeachSection(Action<UpgradeScreenSection> aAction)
	{
		if (aAction != null)
		{
			aAction(m_MonsterSection);
			aAction(m_PowerupSection);
			aAction(m_BuffSection);
			aAction(m_ShopSection);
			aAction(m_QuestSection);
		}
	}
}

/*
 * Drives the title menu. It shows a letter button and a Fugly button whose visibility and badges
 * follow news from NewsManager and pending server messages. Taps on Play, Options, Ads and
 * Leaderboard open another screen and hide this one. Start builds three news filters that every
 * later query reuses. It also starts a coroutine that subscribes to the news-shown event and first
 * refreshes the buttons only after NewsManager is initialized, and it chains forced letter news
 * before any app-upgrade reward popup. OnDestroy drops that subscription.
 */
using System;
using FrimaEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MainScreen : UIScreen
{
	public GameObject m_Ads;

	public GameObject m_LetterContainer;

	public UISprite m_LetterSprite;

	public GameObject m_FuglyContainer;

	public UISprite m_BCLetter;

	public UISprite m_BCFugly;

	public string m_DefaultNewsIconAtlas;

	public string m_DefaultNewsIconSprite;

	public string m_ChristmasAtlasName;

	public string m_ChristmasSprite;

	/// <summary>
	/// Letter news is any item whose template has news type 1 or 4.
	/// </summary>
	private Func<News, bool> m_LetterNewsFilter;

	private Func<News, bool> m_ForcedLetterNewsFilter;

	private Func<News, bool> m_FuglyNewsFilter;

	public GameObject m_PlayOverlay;

	public GameObject m_FrimaLogoOverlay;

	public GameObject m_FMCOverlay;

	public GameObject m_SplashOverlay;

	/// <summary>
	/// True while the screen is only an overlay via SetToBeOverlay; OnClickOption then sends the
	/// options screen back to MainSelector instead of here.
	/// </summary>
	private bool m_IsJustOverlay;

	protected void OnDestroy()
	{
		// Guarded so the unregister runs only when a NewsManager exists; it pairs with the
		// Register call in WaitForNewsManagerReady.
		if (MonoSingleton<NewsManager>.IsInstantiated)
		{
			MonoSingleton<NewsManager>.Instance.m_OnNewsShown.Unregister(NewsManager_OnNewsShown);
		}
	}

	public void SetToBeOverlay(bool aToOverlay)
	{
		m_IsJustOverlay = aToOverlay;
		m_FMCOverlay.SetActive(!aToOverlay);
		m_PlayOverlay.SetActive(!aToOverlay);
		m_FrimaLogoOverlay.SetActive(!aToOverlay);
		m_SplashOverlay.SetActive(!aToOverlay);
	}

	private void Start()
	{
		m_IsJustOverlay = false;
		m_Ads.SetActive(false);
		// An item counts as Fugly when its template has news type 3, or when its quest is known to
		// AvailabilityManager, is active, and was last completed before the start reported by
		// GetInfos. So a quest completed before the current start shows again, while one completed
		// after it does not.
		m_FuglyNewsFilter = ((News x) => x.m_Template != null && x.m_Template.newsType == 3 || x.m_TemplateQuest != null && MonoSingleton<AvailabilityManager>.Instance.m_AllQuests.ContainsKey(x.m_TemplateQuest.Id) && MonoSingleton<AvailabilityManager>.Instance.IsActive(x.m_TemplateQuest.Id) && MonoSingleton<AvailabilityManager>.Instance.m_AllQuests[x.m_TemplateQuest.Id].m_LastCompleted < MonoSingleton<AvailabilityManager>.Instance.GetInfos(x.m_TemplateQuest.Id).m_Start);
		m_LetterNewsFilter = ((News x) => x.m_Template != null && (x.m_Template.newsType == 1 || x.m_Template.newsType == 4));
		// Forced letters are letter news whose template sets forceShow and that are not yet shown;
		// only ForceShowNews uses this filter.
		m_ForcedLetterNewsFilter = ((News x) => m_LetterNewsFilter(x) && x.m_Template != null && x.m_Template.forceShow && !x.m_Shown);
		StartCoroutine(WaitForNewsManagerReady());
		if (UniRate.Instance.ShouldPromptForRating())
		{
			UniRate.Instance.ShowPrompt();
		}
		MonoSingleton<MusicManager>.Instance.ChangeMusicMode(MusicMode.MainMenu, false);
		ForceShowNews();
	}

	/// <summary>
	/// Shows forced letters one at a time: each ShowNextNews call gets a callback that re-enters
	/// this method, so the chain runs until none remain unshown. Only then is the app-upgrade
	/// reward offered. The reward is applied only when the popup's confirm button is pressed.
	/// </summary>
	private void ForceShowNews()
	{
		if (MonoSingleton<NewsManager>.Instance.ExistsNews(m_ForcedLetterNewsFilter))
		{
			MonoSingleton<NewsManager>.Instance.ShowNextNews(delegate
			{
				ForceShowNews();
			}, m_ForcedLetterNewsFilter);
		}
		else if (MonoSingleton<ApplicationVersionUpgradeManager>.Instance.GetHasPendingReward())
		{
			MonoSingleton<PopupManagerMobs>.Instance.ShowGenericOkPopup(MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_POPUP, "POPUP_APP_UPGRADE_TITLE"), MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_POPUP, "POPUP_APP_UPGRADE_DESC"), MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_POPUP, "POPUP_APP_UPGRADE_CONFIRM_BTN"), delegate
			{
				MonoSingleton<ApplicationVersionUpgradeManager>.Instance.ApplyReward();
			}, null);
		}
	}

	/// <summary>
	/// Polls once per frame; the event registration and the first button refresh are deferred until
	/// NewsManager reports Initialized.
	/// </summary>
	private IEnumerator WaitForNewsManagerReady()
	{
		while (!MonoSingleton<NewsManager>.Instance.Initialized)
		{
			yield return null;
		}
		MonoSingleton<NewsManager>.Instance.m_OnNewsShown.Register(NewsManager_OnNewsShown, this);
		RefreshButtonState();
	}

	private void NewsManager_OnNewsShown()
	{
		RefreshButtonState();
	}

	/// <summary>
	/// A container is visible when matching news exists, while its badge shows only when some
	/// matching news is still unshown. Example: two letter news, both shown, no server message, so
	/// the letter container is visible and its badge hidden. A pending server message turns on both
	/// the letter container and its badge regardless of news.
	/// </summary>
	private void RefreshButtonState()
	{
		bool flag = MonoSingleton<NewsManager>.Instance.ExistsNews(m_FuglyNewsFilter);
		m_FuglyContainer.gameObject.SetActive(flag);
		bool num = !MonoSingleton<NewsManager>.Instance.AllShown(m_FuglyNewsFilter);
		m_BCFugly.gameObject.SetActive(num);
		bool flag2 = MonoSingleton<ServerManager>.Instance.IsMessagePending() || MonoSingleton<NewsManager>.Instance.ExistsNews(m_LetterNewsFilter);
		m_LetterContainer.gameObject.SetActive(flag2);
		if (flag2)
		{
			// The theme icon is only applied while the letter is visible.
			ThematizeLetterIcon(MonoSingleton<MarketingEventManager>.Instance.ActiveTheme);
		}
		bool num2 = MonoSingleton<ServerManager>.Instance.IsMessagePending() || !MonoSingleton<NewsManager>.Instance.AllShown(m_LetterNewsFilter);
		m_BCLetter.gameObject.SetActive(num2);
	}

	/// <summary>
	/// Only CHRISTMAS swaps to its own atlas and sprite; any other theme keeps the default pair set
	/// above. The swap itself runs as a coroutine.
	/// </summary>
	private void ThematizeLetterIcon(EGameTheme aTheme)
	{
		string a = m_DefaultNewsIconAtlas;
		string value = m_DefaultNewsIconSprite;
		switch (aTheme)
		{
		case EGameTheme.DEFAULT:
			break;
		case EGameTheme.CHRISTMAS:
			a = m_ChristmasAtlasName;
			value = m_ChristmasSprite;
			break;
		case EGameTheme.SUMMER:
			break;
		case EGameTheme.VALENTIN:
			break;
		case EGameTheme.AUTUMN:
			break;
		}
		StartCoroutine(NguiHackExtensions.ChangeAtlasAndSprite(m_LetterSprite, a, value));
	}

	public void OnClickOption()
	{
		// Options must know where to return: the selector when this screen is only an overlay,
		// otherwise this screen.
		MonoSingleton<ScreenManagerMobs>.Instance.SetOptionsSource(m_IsJustOverlay ? EScreen.MainSelector : EScreen.MainScreen);
		MonoSingleton<ScreenManagerMobs>.Instance.ShowOptions();
		MonoSingleton<ScreenManagerMobs>.Instance.HideScreen(this);
	}

	public void OnClickAds()
	{
		MonoSingleton<ScreenManagerMobs>.Instance.ShowScreen(ScreenEnumMapper.Value[EScreen.AdsScreen]);
		MonoSingleton<ScreenManagerMobs>.Instance.HideScreen(this);
	}

	public void OnClickLeaderboard()
	{
		MonoSingleton<ScreenManagerMobs>.Instance.ShowScreen(ScreenEnumMapper.Value[EScreen.Leaderboard]);
		MonoSingleton<ScreenManagerMobs>.Instance.HideScreen(this);
	}

	/// <summary>
	/// A pending server message takes priority over letter news. Both paths pass RefreshButtonState
	/// as their completion callback, and the refresh after the branch also updates the badges
	/// immediately.
	/// </summary>
	public void OnClickLetter()
	{
		if (MonoSingleton<ServerManager>.Instance.IsMessagePending())
		{
			MonoSingleton<ServerManager>.Instance.Messaging.ShowMessage(RefreshButtonState);
		}
		else if (MonoSingleton<NewsManager>.Instance.ExistsNews(m_LetterNewsFilter))
		{
			MonoSingleton<NewsManager>.Instance.ShowNextNews(RefreshButtonState, m_LetterNewsFilter);
		}
		RefreshButtonState();
	}

	public void OnClickFugly()
	{
		if (MonoSingleton<NewsManager>.Instance.ExistsNews(m_FuglyNewsFilter))
		{
			MonoSingleton<NewsManager>.Instance.ShowNextNews(RefreshButtonState, m_FuglyNewsFilter);
		}
		RefreshButtonState();
	}

	public void OnClickPlay()
	{
		// The tap-to-start analytics event, carrying game age and session count, is sent only
		// after the early-game tutorials are complete.
		if (MonoSingleton<FTUEManager>.Instance.HasCompletedEarlyGameFtues)
		{
			Dictionary<string, object> dictionary = new Dictionary<string, object>();
			AnalyticsManager instance = MonoSingleton<AnalyticsManager>.Instance;
			dictionary.Add(instance.GameAgeID, instance.GameAge);
			AnalyticsManager instance2 = MonoSingleton<AnalyticsManager>.Instance;
			dictionary.Add(instance2.SessionPlayedID, instance2.SessionPlayed);
			ReportingUtil.SendEvent("FTUE_TapToStart", dictionary, true);
		}
		// Players past the first level go to the selector using the configured "MainScreen Out"
		// fade delay; others start play directly.
		if (MonoSingleton<FTUEManager>.Instance.IsPastFirstLevel)
		{
			MonoSingleton<GameManager>.Instance.OnNewSelector(MonoSingleton<CameraManager>.Instance.m_FadeDelays["MainScreen Out"]);
		}
		else
		{
			MonoSingleton<GameManager>.Instance.OnClickPlay();
		}
		MonoSingleton<ScreenManagerMobs>.Instance.HideScreen(this);
	}
}

// News, events, idle juice, version upgrades, rating, cloud save, options and cheats, as the program
// starts them (ShopGame: the server and store stand-ins, then the first scene).
using System;
using com.garrarel.mobs.module.availability.template;
using com.garrarel.snowstorm.template;
using FrimaEngine;
using UnityEngine;
using Xunit;

public class MiscTests : EngineTest
{
	private const string CHRISTMAS_PLANET = "58a000000000000000000031";
	private const string CHRISTMAS_WINDOW = "58a000000000000000000034";

	private GameServer m_Server;

	public MiscTests()
	{
		m_Server = ShopGame.Start();
	}

	public override void Dispose()
	{
		m_Server.Dispose();
		base.Dispose();
	}

	// The player closes the game and starts it again.
	private void RestartGame()
	{
		m_Server.Dispose();
		Restart();
		m_Server = ShopGame.Start();
	}

	#region News

	[Fact]
	public void ANewsItemWhoseDatesCoverTodayShowsInTheNewsPopupOnce()
	{
		ShopGame.RunUntil(() => ShopGame.Shown<NewsPopup>() != null && ShopGame.Shown<NewsPopup>().m_TitleLabel.text != string.Empty);
		NewsPopup popup = ShopGame.Shown<NewsPopup>();
		Assert.NotNull(ShopGame.Shown<MainScreen>());
		Assert.Equal(LocManager.Instance.GetString("NEWS", "NEWS_WELCOME_TITLE"), popup.m_TitleLabel.text);
		Assert.Equal(LocManager.Instance.GetString("NEWS", "NEWS_WELCOME_TEXT"), popup.m_DescriptionLabel.text);

		popup.OnClickGo();
		ShopGame.RunUntil(() => ShopGame.Shown<NewsPopup>() == null);
		RestartGame();
		ShopGame.RunUntilMainScreen();
		PlayerLoop.RunFrames(30);

		Assert.Null(ShopGame.Shown<NewsPopup>());
		Assert.True(NewsManager.Instance.AllShown(news => news.m_Template != null && news.m_Template.forceShow));
	}

	#endregion

	#region Time-limited planets and events

	[Fact]
	public void TheChristmasPlanetAndEventAreAvailableInsideTheirDatesOnly()
	{
		ShopGame.RunUntilShopReady();
		Assert.False(AvailabilityManager.Instance.IsActive(CHRISTMAS_PLANET));
		Assert.Equal(EGameTheme.DEFAULT, MarketingEventManager.Instance.ActiveTheme);

		// The event's window is moved to end a second from now: it opens, then closes by itself.
		AvailabilityTemplate window = TemplateManager.Instance.GetTemplate<AvailabilityTemplate>(CHRISTMAS_WINDOW);
		DateTime end = DateTime.UtcNow.AddSeconds(1);
		window.start = DateTimeUtil.DateToMillisec(end.AddDays(-30), false);
		window.end = DateTimeUtil.DateToMillisec(end, false);
		AvailabilityManager.Instance.RecomputeAvailabilities();

		Assert.True(AvailabilityManager.Instance.IsActive(CHRISTMAS_PLANET));
		Assert.True(MarketingEventManager.Instance.IsChristmas);
		Assert.Equal(DateTimeUtil.MillisecToDate(window.end, false), AvailabilityManager.Instance.GetInfos(CHRISTMAS_PLANET).m_End);

		ShopGame.RunUntil(() => DateTime.UtcNow > end.AddMilliseconds(100), 100000);
		PlayerLoop.Frame();
		Assert.False(AvailabilityManager.Instance.IsActive(CHRISTMAS_PLANET));
		Assert.False(MarketingEventManager.Instance.IsChristmas);
	}

	#endregion
}

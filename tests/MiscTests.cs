// News, events, idle juice, version upgrades, rating, cloud save, options and cheats, as the program
// starts them (ShopGame: the server and store stand-ins, then the first scene).
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using com.garrarel.mobs.module.availability.template;
using com.garrarel.snowstorm.template;
using FrimaEngine;
using UnityEngine;
using Xunit;

public class MiscTests : EngineTest
{
	/// <summary>
	/// Template ids of the time-limited planet and of the availability window that governs it. The
	/// last test edits the window and checks the planet.
	/// </summary>
	private const string CHRISTMAS_PLANET = "58a000000000000000000031";
	private const string CHRISTMAS_WINDOW = "58a000000000000000000034";

	/// <summary>
	/// Replaced on each restart, so Dispose always releases the current run's server.
	/// </summary>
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

	// The player closes the game and starts it again: a new run reads the assets afresh.
	private void RestartGame()
	{
		// The old server is disposed before the engine restarts and a new run starts with a fresh
		// one.
		m_Server.Dispose();
		Restart();
		Resources.RootPath = Resources.RootPath;
		m_Server = ShopGame.Start();
	}

	#region News

	[Fact]
	public void ANewsItemWhoseDatesCoverTodayShowsInTheNewsPopupOnce()
	{
		// The popup opens over the main screen, which the next assertion checks is shown beneath
		// it.
		NewsPopup popup = ShopGame.RunUntilNewsPopup();
		Assert.NotNull(ShopGame.Shown<MainScreen>());
		Assert.Equal(LocManager.Instance.GetString("NEWS", "NEWS_WELCOME_TITLE"), popup.m_TitleLabel.text);
		Assert.Equal(LocManager.Instance.GetString("NEWS", "NEWS_WELCOME_TEXT"), popup.m_DescriptionLabel.text);

		GameplayScene.TapButton(popup.transform.Find("GoButton"));
		ShopGame.RunUntil(() => ShopGame.Shown<NewsPopup>() == null);
		RestartGame();
		ShopGame.RunUntilMainScreen();
		// Thirty frames give a popup time to appear if the news item were shown again.
		PlayerLoop.RunFrames(30);

		Assert.Null(ShopGame.Shown<NewsPopup>());
		// Every news item whose template forces it to show counts as shown, so the welcome item is
		// not offered twice.
		Assert.True(NewsManager.Instance.AllShown(news => news.m_Template != null && news.m_Template.forceShow));
	}

	#endregion

	#region Options

	// The option screen, opened from the main screen.
	private static OptionScreen OpenOptions()
	{
		// MainScreenWithoutNews returns the main screen with no news popup over it, so the tap
		// reaches the option button.
		GameplayScene.TapButton(ShopGame.MainScreenWithoutNews().transform.Find("OptionButton"));
		ShopGame.RunUntil(() => ShopGame.Shown<OptionScreen>() != null);
		return ShopGame.Shown<OptionScreen>();
	}

	[Fact]
	public void TheOptionsSwitchMusicAndSoundAndOpenCreditsAchievementsAndLanguage()
	{
		OptionScreen options = OpenOptions();

		GameplayScene.TapButton(options.transform.Find("MusicButton"));
		GameplayScene.TapButton(options.transform.Find("SFXButton"));
		Assert.False(PlayerProfile.Instance.MusicEnabled);
		Assert.False(PlayerProfile.Instance.SFXEnabled);
		// Turning the toggles off mutes both the current music and the SFX category, not just the
		// profile's flags.
		Assert.Equal(0f, AudioController.GetCurrentMusic().volume);
		Assert.Equal(0f, AudioController.GetCategoryVolume("SFX"));
		Assert.Equal("btn_toggle_off_UI", options.m_Music.GetComponent<UISprite>().spriteName);
		// Turning the music back on restores a volume above zero.
		GameplayScene.TapButton(options.transform.Find("MusicButton"));
		Assert.True(PlayerProfile.Instance.MusicEnabled);
		Assert.True(AudioController.GetCurrentMusic().volume > 0f);

		// The counter of shown achievement UIs is kept, so only this tap is measured.
		int achievementsShown = Social.AchievementsUIShown;
		GameplayScene.TapButton(options.transform.Find("AchievementsButton"));
		Assert.Equal(achievementsShown + 1, Social.AchievementsUIShown);

		GameplayScene.TapButton(options.transform.Find("CreditsButton"));
		ShopGame.RunUntil(() => ShopGame.Shown<CreditsScreen>() != null);

		GameplayScene.TapButton(options.transform.Find("LanguageButton"));
		ShopGame.RunUntil(() => ShopGame.Shown<LanguageScreen>() != null);
		// The language screen replaces the option screen instead of opening over it.
		Assert.Null(ShopGame.Shown<OptionScreen>());
	}

	[Fact]
	public void TheOptionsShowTheirCaptionsAndTheirBackShowsTheMainScreenAgainWhosePlayPlays()
	{
		MainScreen main = ShopGame.MainScreenWithoutNews();
		// Taps go through screen positions projected by each screen's own camera, so they pass
		// through the input path a player uses.
		GameplayScene.TapScreen(main.m_ScreenCameras[0].WorldToScreenPoint(main.transform.Find("OptionButton").position), 2);
		ShopGame.RunUntil(() => ShopGame.Shown<OptionScreen>() != null);
		OptionScreen options = ShopGame.Shown<OptionScreen>();
		Assert.Equal("Options", options.transform.Find("Title").GetComponent<UILabel>().text);
		Assert.Equal("Back", options.transform.Find("BackButton/Label").GetComponent<UILabel>().text);

		GameplayScene.TapScreen(options.m_ScreenCameras[0].WorldToScreenPoint(options.transform.Find("BackButton").position), 2);
		main = ShopGame.RunUntilMainScreen();
		GameplayScene.TapScreen(main.m_ScreenCameras[0].WorldToScreenPoint(main.transform.Find("PlayOverlay/PlayButton").position), 2);
		// The longer limit covers loading the face after Play.
		ShopGame.RunUntil(() => GameManager.Instance.GetMobGameState() == GameManager.GameState.INGAME, 2000);
	}

	[Fact]
	public void TheOptionsOpenedDuringAFaceGoBackToItAndTheirHomeQuitsItForTheMainScreen()
	{
		ShopGame.Play();
		GameUI gameUI = GameManager.Instance.m_GameUI;
		ShopGame.Tap(gameUI, "OptionButton");
		ShopGame.RunUntil(() => ShopGame.Shown<OptionScreen>() != null);
		// Opening the options during a face pauses the game, and BackButton resumes it.
		Assert.True(GameManager.Instance.IsGamePaused);

		ShopGame.Tap(ShopGame.Shown<OptionScreen>(), "BackButton");
		Assert.Null(ShopGame.Shown<OptionScreen>());
		Assert.False(GameManager.Instance.IsGamePaused);

		ShopGame.Tap(gameUI, "OptionButton");
		ShopGame.RunUntil(() => ShopGame.Shown<OptionScreen>() != null);
		ShopGame.Tap(ShopGame.Shown<OptionScreen>(), "HomeButton");
		// HomeButton leaves the face, so the game returns to the main menu state with the main
		// screen shown.
		ShopGame.RunUntil(() => GameManager.Instance.GetMobGameState() == GameManager.MOBGAMESTATE.MAIN_MENU && ShopGame.Shown<MainScreen>() != null, 2000);
	}

	[Fact]
	public void TheCreditsShowTheirRolesScrollAndCloseWhenTheScrollEnds()
	{
		OptionScreen options = OpenOptions();
		GameplayScene.TapButton(options.transform.Find("CreditsButton"));
		ShopGame.RunUntil(() => ShopGame.Shown<CreditsScreen>() != null);
		CreditsScreen credits = ShopGame.Shown<CreditsScreen>();
		// One frame into the fade-in, the panel is neither hidden nor fully opaque.
		PlayerLoop.Frame();

		Assert.True(credits.m_Animator.GetBool("In"));
		// The panel fades in over the next frames
		Assert.InRange(credits.m_Panel.alpha, 0.01f, 0.99f);
		ShopGame.RunUntil(() => credits.m_Panel.alpha >= 1f, 30);
		Assert.Equal(LocManager.Instance.GetString(LocData.SECTION_CREDITS, "CREDITS_JOB_EXECUTIVE_PRODUCER"), credits.m_Roles[0].text);
		Assert.Equal(LocManager.Instance.GetString(LocData.SECTION_CREDITS, "CREDITS_FMC"), credits.m_Roles[32].text);

		// The scroll's animation raises its event at its end; the player goes home, to the main screen.
		ShopGame.RunUntil(() => ShopGame.Shown<CreditsScreen>() == null);
		GameplayScene.TapButton(options.transform.Find("HomeButton"));
		ShopGame.RunUntil(() => ShopGame.Shown<OptionScreen>() == null && ShopGame.Shown<MainScreen>() != null);
	}

	#endregion

	#region Idle juice

	// The player closes the game (it saves on quitting), then stays away aAway: the idle game's
	// save tells when the game was left.
	private void QuitAndStayAway(TimeSpan aAway)
	{
		// Quitting writes the idle game's save, which is edited below before the next run reads
		// it.
		Application.Quit();
		string idleSave = Path.Combine(FrimaEngine.ProfileManager.ProfileFolder, ApplicationConfig.ManagerId.IdleGameManager + ".sav");
		byte[] save = File.ReadAllBytes(idleSave);
		// The save's version, the pending juice's unit and value, then the time the game was left.
		long left = BitConverter.ToInt64(save, 16);
		// The eight bytes at offset 16 hold the leave time in DateTime.ToBinary form. Writing back
		// that time minus aAway makes the next run see the game as left aAway earlier.
		BitConverter.GetBytes(DateTime.FromBinary(left).Subtract(aAway).ToBinary()).CopyTo(save, 16);
		File.WriteAllBytes(idleSave, save);
		// The restart reads the edited save, so the time away counts as idle time.
		RestartGame();
	}

	[Fact]
	public void ComingBackAfterTimeAwayOffersTheIdleJuiceAndPaysIt()
	{
		ShopGame.Play();
		CurrencyManager.Instance.AddJuice(new MobUnit(50), CurrencyManager.JuiceSource.MOB);
		// The juice a mob gives at the current face, the rate the idle juice is computed from.
		MobUnit mobJuice = FormulaManager.Instance.GetMobUnitValue(ECurveId.MOB, ECurveProperty.JUICE, LevelManager.Instance.FaceLevel);
		QuitAndStayAway(TimeSpan.FromHours(2));

		GameplayScene.TapButton(ShopGame.MainScreenWithoutNews().transform.Find("PlayOverlay/PlayButton"));
		// Waits until the popup has filled in its quantity, so the label read later is the amount
		// offered.
		ShopGame.RunUntil(() => ShopGame.Shown<IdleJuicePopup>() != null && ShopGame.Shown<IdleJuicePopup>().m_QuantityLabel.text != string.Empty);
		IdleJuicePopup popup = ShopGame.Shown<IdleJuicePopup>();
		MobUnit juice = CurrencyManager.Instance.JuiceQuantity;

		// Even the NoButton pays the juice: the rise in juice must equal the popup's quantity.
		GameplayScene.TapButton(popup.transform.Find("NoButton"));
		ShopGame.RunUntil(() => !IdleGameManager.Instance.IsJuicePending());
		// Two hours of mobs at the face's juice, and the seconds that the restart took.
		MobUnit paid = CurrencyManager.Instance.JuiceQuantity - juice;
		Assert.Equal(popup.m_QuantityLabel.text, paid.ToString());
		// The lower bound is exactly two hours, 7200 s. The upper bound adds 60 s for the time the
		// quit and restart took.
		Assert.True(paid >= Earned(mobJuice, 2 * 3600) && paid <= Earned(mobJuice, 2 * 3600 + 60));
	}

	/// <summary>
	/// Uses the manager's own kill rate and multiplier, so the bounds follow the same formula as
	/// the payout.
	/// </summary>
	private static MobUnit Earned(MobUnit aMobJuice, float aSeconds)
	{
		return IdleGameManager.Instance.getIdleJuice(aMobJuice, IdleGameManager.Instance.m_MobKillPerMinute, aSeconds, IdleGameManager.Instance.m_JuiceMultiplier);
	}

	#endregion

	#region Version upgrades

	[Fact]
	public void ASaveFromAnOlderVersionIsUpgradedWithItsReward()
	{
		ShopGame.MainScreenWithoutNews();
		LevelManager.Instance.SetPlayerProgression(new PlayerProgression(3, 1));
		Application.Quit();
		// The game was last run as version 1.1.2, without pending rewards.
		using (BinaryWriter save = new BinaryWriter(File.Create(Path.Combine(FrimaEngine.ProfileManager.ProfileFolder, ApplicationConfig.ManagerId.AppVersionUpgradeManager + ".sav"))))
		{
			save.Write(0);
			save.Write("1.1.2.0");
			save.Write(0);
		}
		// On restart, the game reads the older version from this save and applies each upgrade
		// step up to the current version.
		RestartGame();

		ShopGame.RunUntilMainScreen();
		ShopGame.RunUntil(() => ShopGame.Shown<GenericOkPopup>() != null && ShopGame.Shown<GenericOkPopup>().m_MessageLabel.text != string.Empty);
		GenericOkPopup popup = ShopGame.Shown<GenericOkPopup>();
		Assert.Equal(LocManager.Instance.GetString(LocData.SECTION_POPUP, "POPUP_APP_UPGRADE_DESC"), popup.m_MessageLabel.text);
		GameplayScene.TapButton(popup.transform.Find("OkButton"));

		// The gifts of the upgrades from 1.1.2 to 1.1.3 and from 1.1.3 to 1.2.
		Assert.Equal(100, CurrencyManager.Instance.HardCurrency);
		// Tapping OK hands out the pending reward, so none is left afterwards.
		Assert.False(ApplicationVersionUpgradeManager.Instance.GetHasPendingReward());
	}

	#endregion

	#region Cloud save

	private static string CloudFile
	{
		// The folder that stands for the cloud, under the run's folder.
		get { return Path.Combine(Application.RunFolder, "cloud", NativeApiManager.CLOUD_FILE_NAME); }
	}

	// The cloud save popup, opened from the option screen.
	private static CloudSavePopup OpenCloudSave(OptionScreen aOptions)
	{
		GameplayScene.TapButton(aOptions.transform.Find("CloudButton"));
		ShopGame.RunUntil(() => ShopGame.Shown<CloudSavePopup>() != null);
		// One frame after the popup shows, so its date label and download button reflect the cloud
		// file.
		PlayerLoop.Frame();
		return ShopGame.Shown<CloudSavePopup>();
	}

	[Fact]
	public void ACloudSaveIsWrittenItsTimeShownAndReadBackFromTheCloudSavePopup()
	{
		OptionScreen options = OpenOptions();
		CloudSavePopup cloud = OpenCloudSave(options);
		// With no cloud save yet, the date is empty and download is disabled.
		Assert.Equal(string.Empty, cloud.m_DateLabel.text);
		Assert.False(cloud.m_DownloadButton.isEnabled);
		int hardCurrency = CurrencyManager.Instance.HardCurrency;

		GameplayScene.TapButton(cloud.transform.Find("UploadButton"));
		ShopGame.RunUntil(() => File.Exists(CloudFile) && ShopGame.Shown<CloudSavePopup>() == null);
		// After uploading, the local save gains ten hard currency, so downloading must bring it
		// back to the uploaded amount.
		CurrencyManager.Instance.AddHardCurrency(10, false);
		SaveManager.Instance.SaveAll();

		cloud = OpenCloudSave(options);
		// The date label shows the cloud file's last write time in the general short date and time
		// format.
		Assert.Equal(File.GetLastWriteTime(CloudFile).ToString("g"), cloud.m_DateLabel.text);
		Assert.True(cloud.m_DownloadButton.isEnabled);
		GameplayScene.TapButton(cloud.transform.Find("DownloadButton"));

		// The restore ends with an OK popup and its flag cleared. The longer limit allows for the
		// reload.
		ShopGame.RunUntil(() => ShopGame.Shown<GenericOkPopup>() != null && !MainManager.Instance.m_IsRestoringCloudSave, 2000);
		Assert.Equal(hardCurrency, CurrencyManager.Instance.HardCurrency);
		ShopGame.RunUntilMainScreen();
	}

	[Fact]
	public void ACloudSaveThatIsNoArchiveLeavesTheLocalSaveAsItWas()
	{
		OptionScreen options = OpenOptions();
		CurrencyManager.Instance.AddHardCurrency(10, false);
		int hardCurrency = CurrencyManager.Instance.HardCurrency;
		Directory.CreateDirectory(Path.GetDirectoryName(CloudFile));
		// Three bytes that form no archive stand in the cloud file.
		File.WriteAllBytes(CloudFile, new byte[] { 1, 2, 3 });
		CloudSavePopup cloud = OpenCloudSave(options);

		GameplayScene.TapButton(cloud.transform.Find("DownloadButton"));
		ShopGame.RunUntil(() => ShopGame.Shown<CloudSavePopup>() == null);
		// A hundred frames leave room for any restore that the download might start.
		PlayerLoop.RunFrames(100);

		Assert.False(MainManager.Instance.m_IsRestoringCloudSave);
		Assert.Equal(hardCurrency, CurrencyManager.Instance.HardCurrency);
		Application.Quit();
		RestartGame();
		ShopGame.RunUntilMainScreen();
		// The unchanged amount also survives a quit and restart, so the local save was not
		// overwritten.
		Assert.Equal(hardCurrency, CurrencyManager.Instance.HardCurrency);
	}

	[Fact]
	public void ACloudSaveDatedLaterThanNowIsDeletedBeforeTheNewOneIsWritten()
	{
		// A device whose clock runs a day ahead saved to the cloud.
		Directory.CreateDirectory(Path.GetDirectoryName(CloudFile));
		File.WriteAllBytes(CloudFile, new byte[] { 1, 2, 3 });
		DateTime ahead = DateTime.Now.AddDays(1);
		// The cloud file's write time is set a day ahead of the device's clock.
		File.SetLastWriteTime(CloudFile, ahead);
		CloudSavePopup cloud = OpenCloudSave(OpenOptions());
		Assert.Equal(ahead.ToString("g"), cloud.m_DateLabel.text);

		GameplayScene.TapButton(cloud.transform.Find("UploadButton"));
		// Uploading over a save dated in the future first asks for confirmation.
		ShopGame.RunUntil(() => ShopGame.Shown<YesNoPopup>() != null && ShopGame.Shown<YesNoPopup>().m_MessageLabel.text != string.Empty);
		Assert.Equal(LocManager.Instance.GetString(LocData.SECTION_POPUP, "POPUP_CLOUD_FUTURE_ERROR_DESC"), ShopGame.Shown<YesNoPopup>().m_MessageLabel.text);
		GameplayScene.TapButton(ShopGame.Shown<YesNoPopup>().transform.Find("YesButton"));

		ShopGame.RunUntil(() => File.Exists(CloudFile) && File.GetLastWriteTime(CloudFile) <= DateTime.Now);
		// The new save is larger than the three bytes that were there, so the old file was
		// replaced.
		Assert.True(new FileInfo(CloudFile).Length > 3);
	}

	#endregion

	#region Rating

	// The moment the first planet's boss is beaten: the spawn manager tells the game manager so.
	private static void BeatTheBoss()
	{
		// The last face of the first planet, marked as the boss face.
		PlayerProgression boss = new PlayerProgression(PlayerProgression.FACES_PER_PLANET, 1, true);
		// Calls the game manager the way the spawn manager does when a boss wave ends with its
		// boss killed.
		GameManager.Instance.OnSpawnManagerDone(new FaceEnd { m_WaveType = WaveType.BossWave, m_BossWasKilled = true, m_PlayerProgression = boss }, boss);
	}

	private static T RunUntilPopup<T>() where T : MobsPopup
	{
		ShopGame.RunUntil(() => ShopGame.Shown<T>() != null);
		// Two frames after the popup shows, so its labels are filled before they are read.
		PlayerLoop.RunFrames(2);
		return ShopGame.Shown<T>();
	}

	[Fact]
	public void AfterABossWinTheRatingPromptOpensTheStoreOnRateNowAndThanks()
	{
		ShopGame.Play();
		// The player's name is set so the prompt's title can be checked for it.
		PlayerProfile.Instance.ChangePlayerName("Bob", true);
		BeatTheBoss();

		PromptToRateChoicePopup choice = RunUntilPopup<PromptToRateChoicePopup>();
		Assert.Equal(LocManager.Instance.GetString(LocData.SECTION_POPUP, "POPUP_PTR_PLAYER_NAME", "Bob"), choice.m_TitleLabel.text);
		GameplayScene.TapButton(choice.transform.Find("RateNowButton"));

		PromptToRateThanksPopup thanks = RunUntilPopup<PromptToRateThanksPopup>();
		// Rating now opens the store's URL and marks the player as having rated.
		Assert.Equal(PromptToRateManager.Instance.m_StoreUrl, Application.OpenedUrls.Last());
		Assert.Equal(LocManager.Instance.GetString(LocData.SECTION_POPUP, "POPUP_PTR_THANKS_RATE"), thanks.m_DescriptionLabel.text);
		Assert.True(AnalyticsManager.Instance.HasEverRated);
		GameplayScene.TapButton(thanks.transform.Find("BackButton"));
		ShopGame.RunUntil(() => ShopGame.Shown<PromptToRateThanksPopup>() == null);
	}

	[Fact]
	public void ACommentFromTheRatingPromptIsThanked()
	{
		ShopGame.Play();
		BeatTheBoss();

		GameplayScene.TapButton(RunUntilPopup<PromptToRateChoicePopup>().transform.Find("SendFeedbackButton"));
		PromptToRateCommentPopup comment = RunUntilPopup<PromptToRateCommentPopup>();
		// Focusing the text field first lets the input string reach it on the next frame.
		GameplayScene.TapButton(comment.m_TextField.transform);
		Input.SetInputString("More planets, please");
		PlayerLoop.Frame();
		GameplayScene.TapButton(comment.transform.Find("SubmitButton"));

		PromptToRateThanksPopup thanks = RunUntilPopup<PromptToRateThanksPopup>();
		Assert.Equal(LocManager.Instance.GetString(LocData.SECTION_POPUP, "POPUP_PTR_THANKS_COMMENT"), thanks.m_DescriptionLabel.text);
		// Sending a comment thanks the player without counting as a rating.
		Assert.False(AnalyticsManager.Instance.HasEverRated);
		GameplayScene.TapButton(thanks.transform.Find("BackButton"));
		ShopGame.RunUntil(() => ShopGame.Shown<PromptToRateThanksPopup>() == null);
	}

	[Fact]
	public void RemindMeLaterAsksAgainOnlyInAnotherSession()
	{
		ShopGame.Play();
		BeatTheBoss();
		GameplayScene.TapButton(RunUntilPopup<PromptToRateChoicePopup>().transform.Find("RemindMeButton"));
		ShopGame.RunUntil(() => ShopGame.Shown<PromptToRateChoicePopup>() == null);

		BeatTheBoss();
		// Thirty frames give a prompt time to appear if a second boss win asked again in the same
		// session.
		PlayerLoop.RunFrames(30);

		Assert.Null(ShopGame.Shown<PromptToRateChoicePopup>());
		Assert.Null(ShopGame.Shown<PromptToRateThanksPopup>());
	}

	#endregion

	#region Time-limited planets and events

	[Fact]
	public void TheChristmasPlanetAndEventAreAvailableInsideTheirDatesOnly()
	{
		// Waits until the shop, and with it the templates, is ready before reading availabilities.
		ShopGame.RunUntilShopReady();
		Assert.False(AvailabilityManager.Instance.IsActive(CHRISTMAS_PLANET));
		Assert.Equal(EGameTheme.DEFAULT, MarketingEventManager.Instance.ActiveTheme);

		// The event's window is moved to end a second from now: it opens, then closes by itself.
		AvailabilityTemplate window = TemplateManager.Instance.GetTemplate<AvailabilityTemplate>(CHRISTMAS_WINDOW);
		DateTime end = DateTime.UtcNow.AddSeconds(1);
		// The window is 30 days long and ends one second from now. RecomputeAvailabilities applies
		// the edited dates at once.
		window.start = DateTimeUtil.DateToMillisec(end.AddDays(-30), false);
		window.end = DateTimeUtil.DateToMillisec(end, false);
		AvailabilityManager.Instance.RecomputeAvailabilities();

		Assert.True(AvailabilityManager.Instance.IsActive(CHRISTMAS_PLANET));
		Assert.True(MarketingEventManager.Instance.IsChristmas);
		// The planet reports the window's end, converted back from the template's milliseconds.
		Assert.Equal(DateTimeUtil.MillisecToDate(window.end, false), AvailabilityManager.Instance.GetInfos(CHRISTMAS_PLANET).m_End);

		// Real time is run until 100 ms past the end, with a large frame limit so the wait cannot
		// cut off early.
		ShopGame.RunUntil(() => DateTime.UtcNow > end.AddMilliseconds(100), 100000);
		// One frame lets the managers notice the window has closed.
		PlayerLoop.Frame();
		Assert.False(AvailabilityManager.Instance.IsActive(CHRISTMAS_PLANET));
		Assert.False(MarketingEventManager.Instance.IsChristmas);
	}

	#endregion
}

// The shop, purchases, currency rates, fairies and ads, as the program starts them: the server and
// store stand-ins, then the first scene and the managers it launches.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using FrimaEngine;
using UnityEngine;
using Xunit;

/// <summary>The game as the program starts it.</summary>
public static class ShopGame
{
	private static readonly List<string> s_Errors = new List<string>();

	static ShopGame()
	{
		Debug.LogReceived += (aMessage, aType) =>
		{
			if (aType == LogType.Error || aType == LogType.Exception)
			{
				s_Errors.Add(aMessage);
			}
		};
	}

	/// <summary>Starts the server and store stand-ins and the first scene, as the program does.</summary>
	public static GameServer Start()
	{
		s_Errors.Clear();
		GameServer server = GameServerStart.Start();
		StoreStart.Start();
		FirstScene.Build();
		return server;
	}

	/// <summary>Runs frames, in step with the server's answers, until the condition holds.</summary>
	public static void RunUntil(Func<bool> aCondition, int aMaxFrames = 600)
	{
		for (int i = 0; i < aMaxFrames && !aCondition(); ++i)
		{
			PlayerLoop.Frame();
			Thread.Sleep(1);
		}
		Assert.True(aCondition(), "Not reached; errors logged: " + string.Join("\n", s_Errors));
	}

	/// <summary>The active object of that type, or null.</summary>
	public static T Shown<T>() where T : Component
	{
		return UnityEngine.Object.FindObjectsOfType<T>().FirstOrDefault(c => c.gameObject.activeInHierarchy);
	}

	/// <summary>Taps the named button of a screen where the screen's camera shows it.</summary>
	public static void Tap(Component aScreen, string aButton)
	{
		GameplayScene.TapButton(aScreen.GetComponentsInChildren<Transform>(true).First(t => t.name == aButton));
	}

	/// <summary>Runs until the main screen shows.</summary>
	public static MainScreen RunUntilMainScreen()
	{
		RunUntil(() => Shown<MainScreen>() != null);
		return Shown<MainScreen>();
	}

	/// <summary>Runs until the news popup shows its news.</summary>
	public static NewsPopup RunUntilNewsPopup()
	{
		RunUntil(() => Shown<NewsPopup>() != null && Shown<NewsPopup>().m_TitleLabel.text != string.Empty);
		return Shown<NewsPopup>();
	}

	/// <summary>The main screen, once the news that it shows at the first start is closed.</summary>
	public static MainScreen MainScreenWithoutNews()
	{
		MainScreen main = RunUntilMainScreen();
		PlayerLoop.RunFrames(30);
		if (Shown<NewsPopup>() != null)
		{
			Tap(RunUntilNewsPopup(), "GoButton");
			RunUntil(() => Shown<NewsPopup>() == null);
		}
		return main;
	}

	/// <summary>Plays from the main screen until the face's first wave runs.</summary>
	public static void Play()
	{
		Tap(MainScreenWithoutNews(), "PlayButton");
		RunUntil(() => GameManager.Instance.GetMobGameState() == GameManager.GameState.INGAME && SpawnManager.Instance.CanShowUpgradeScreen, 2000);
	}

	/// <summary>Plays, then taps the upgrade screen's open button and its shop section's button.</summary>
	public static UpgradeScreenShopSection OpenShop()
	{
		Play();
		UpgradeScreen upgrade = GameManager.Instance.m_UpgradeScreen;
		GameplayScene.TapButton(upgrade.m_OpenButtonIcon);
		GameplayScene.TapButton(upgrade.m_ShopButton.transform);
		PlayerLoop.RunFrames(5);
		return upgrade.GetComponent<UpgradeScreenShopSection>();
	}

	/// <summary>
	/// The shop's crystal bundle of that name, once the player has dragged the list up (the finger
	/// pressed on the lowest entry that shows) until the bundle shows.
	/// </summary>
	public static UpgradeScreenShopContent Bundle(UpgradeScreenShopSection aShop, string aName)
	{
		Assert.True(GameplayScene.DragListUntil(aShop.m_Scroll, 300f, () => ShownEntries<UpgradeScreenShopContent>().Exists(c => c.m_CurrencyLabel.text == aName && GameplayScene.Shows(c.m_Button.transform))));
		return Entry<UpgradeScreenShopContent>(c => c.m_CurrencyLabel.text == aName);
	}

	/// <summary>Runs until the popup that tells how a purchase ended shows, closes it and returns its message.</summary>
	public static string PurchaseEnd()
	{
		RunUntil(() => Shown<GenericOkPopup>() != null && Shown<GenericOkPopup>().m_MessageLabel.text != string.Empty);
		GenericOkPopup popup = Shown<GenericOkPopup>();
		string message = popup.m_MessageLabel.text;
		Tap(popup, "OkButton");
		RunUntil(() => Shown<GenericOkPopup>() == null);
		return message;
	}

	/// <summary>The shown entries of that type.</summary>
	public static List<T> ShownEntries<T>() where T : Component
	{
		return UnityEngine.Object.FindObjectsOfType<T>().Where(c => c.gameObject.activeInHierarchy).ToList();
	}

	/// <summary>The one shown entry of that type that matches.</summary>
	public static T Entry<T>(Func<T, bool> aMatch) where T : Component
	{
		return Assert.Single(ShownEntries<T>(), c => aMatch(c));
	}

	/// <summary>Runs until the shop and the store are ready.</summary>
	public static void RunUntilShopReady()
	{
		RunUntil(() => ShopManager.IsInstantiated && ShopManager.Instance.Initialized && IAPManager.IsInstantiated && IAPManager.Instance.IsInit);
	}
}

public class ShopTests : EngineTest
{
	private GameServer m_Server;

	public ShopTests()
	{
		m_Server = ShopGame.Start();
	}

	public override void Dispose()
	{
		m_Server.Dispose();
		base.Dispose();
	}

	#region Shop

	[Fact]
	public void TheShopListsTheArticlesWithTheirPricesTagsAndPromotions()
	{
		UpgradeScreenShopSection shop = ShopGame.OpenShop();

		UpgradeScreenShopContent doubleJuice = ShopGame.Entry<UpgradeScreenShopContent>(c => c.m_CurrencyLabel.text == "Double juice");
		Assert.Equal("$4.99", doubleJuice.m_ButtonLabel.text);
		UpgradeScreenPerkContent cooldown = ShopGame.Entry<UpgradeScreenPerkContent>(c => c.m_Title.text == LocManager.Instance.GetString("SHOP", "SHOP_COOLDOWN_NAME"));
		Assert.Equal("50", cooldown.m_CurrencyLabel.text);
		Assert.Equal("20", cooldown.m_CurrencyPromoLabel.text);
		Assert.True(cooldown.m_LimitedOfferLabel.enabled);

		// The crystal bundles come last: the list is dragged to them.
		string[] names = { "Handful of crystals", "Bag of crystals", "Chest of crystals", "Cart of crystals", "Mountain of crystals" };
		List<UpgradeScreenShopContent> bundles = names.Select(n => ShopGame.Bundle(shop, n)).ToList();
		Assert.Equal(new[] { "$1.99", "$9.99", "$19.99", "$39.99", "$99.99" }, bundles.Select(b => b.m_ButtonLabel.text));
		Assert.Equal(new[] { null, "Most popular", null, "+20%", "Best value" }, bundles.Select(b => b.m_PromoTag.enabled ? b.m_PromoTagLabel.text : null));
		Assert.Contains("[b]3000[/b]", bundles[3].m_Description.text);
		Assert.True(bundles[3].m_LimitedOfferLabel.enabled);
	}

	[Fact]
	public void BuyingAPerkWithEnoughCrystalsGivesItAndTakesItsPriceWithTooFewOpensNotEnoughHC()
	{
		ShopGame.OpenShop();
		UpgradeScreenPerkContent makeItJuice = ShopGame.Entry<UpgradeScreenPerkContent>(c => c.m_Title.text == LocManager.Instance.GetString("SHOP", "SHOP_MAKE_IT_JUICE_NAME"));
		Assert.Equal("50", makeItJuice.m_CurrencyLabel.text);

		GameplayScene.TapButton(makeItJuice.m_Button.transform);
		ShopGame.RunUntil(() => ShopGame.Shown<NotEnoughHCPopup>() != null && ShopGame.Shown<NotEnoughHCPopup>().m_QuantityLabel.text != string.Empty);
		NotEnoughHCPopup notEnough = ShopGame.Shown<NotEnoughHCPopup>();
		Assert.Equal(LocManager.Instance.GetString("SHOP", "SHOP_CURRENCY_TO_CRYSTALS", 100), notEnough.m_QuantityLabel.text);
		ShopGame.Tap(notEnough, "NoButton");
		ShopGame.RunUntil(() => ShopGame.Shown<NotEnoughHCPopup>() == null);
		Assert.Equal(0, CurrencyManager.Instance.HardCurrency);

		CurrencyManager.Instance.AddHardCurrency(60, false);
		MobUnit juice = CurrencyManager.Instance.JuiceQuantity;
		MobUnit given = ((MakeItJuicePerk)PerkManager.Instance.GetPerk("55b25d1d00c1b19d0000000e")).JuiceGivenNow();
		GameplayScene.TapButton(makeItJuice.m_Button.transform);

		Assert.Equal(10, CurrencyManager.Instance.HardCurrency);
		Assert.Equal(juice + given, CurrencyManager.Instance.JuiceQuantity);
		Assert.True(PerkManager.Instance.GetPerk("55b25d1d00c1b19d0000000e").IsActive());
		Assert.Null(ShopGame.Shown<NotEnoughHCPopup>());
	}

	[Fact]
	public void ABoughtPerkStaysActiveAfterARestartWhoseBuildNoLongerHasAPerkSavedBeforeIt()
	{
		// This build has one perk more, whose config comes first.
		string perks = Path.Combine(Resources.RootPath, "Configs", "Perks");
		string retired = Path.Combine(perks, "0RetiredPerk.json");
		File.WriteAllText(retired, File.ReadAllText(Path.Combine(perks, "MakeItJuicePerk.json")).Replace("55b25d1d00c1b19d0000000e", "55b25d1d00c1b19d00000099"));
		try
		{
			ShopGame.OpenShop();
			UpgradeScreenPerkContent makeItJuice = ShopGame.Entry<UpgradeScreenPerkContent>(c => c.m_Title.text == LocManager.Instance.GetString("SHOP", "SHOP_MAKE_IT_JUICE_NAME"));
			CurrencyManager.Instance.AddHardCurrency(60, false);
			GameplayScene.TapButton(makeItJuice.m_Button.transform);
			Assert.True(PerkManager.Instance.GetPerk("55b25d1d00c1b19d0000000e").IsActive());
			Application.Quit();
		}
		finally
		{
			File.Delete(retired);
		}
		m_Server.Dispose();
		Restart();
		m_Server = ShopGame.Start();

		ShopGame.RunUntil(() => PerkManager.IsInstantiated && PerkManager.Instance.Initialized);

		Assert.True(PerkManager.Instance.GetPerk("55b25d1d00c1b19d0000000e").IsActive());
	}

	[Fact]
	public void ARealMoneyPurchaseIsRefusedUnpaidAndGivesItsCrystalsOncePaidAndValidatedByTheServer()
	{
		UpgradeScreenShopContent bag = ShopGame.Bundle(ShopGame.OpenShop(), "Bag of crystals");

		GameplayScene.TapButton(bag.m_Button.transform);
		Assert.Equal(LocManager.Instance.GetString("SHOP", "SHOP_IAP_POPUP_TRANSACTION_FAILED"), ShopGame.PurchaseEnd());
		Assert.Equal(0, CurrencyManager.Instance.HardCurrency);
		Assert.Equal(0f, AnalyticsManager.Instance.AmountSpent);

		UnityEngine.Purchasing.UnityPurchasing.AllowNextPurchase("com.frima.mobs.hc_bundle_2");
		GameplayScene.TapButton(bag.m_Button.transform);
		Assert.Equal(LocManager.Instance.GetString("SHOP", "SHOP_IAP_POPUP_TRANSACTION_SUCCESS"), ShopGame.PurchaseEnd());
		Assert.Equal(550, CurrencyManager.Instance.HardCurrency);
		Assert.Equal(9.99f, AnalyticsManager.Instance.AmountSpent, 3);
		Assert.True(IAPManager.Instance.HasMadeTransaction);
	}

	[Fact]
	public void APaidPurchaseThatTheServerCannotValidateGivesNothing()
	{
		UpgradeScreenShopContent bag = ShopGame.Bundle(ShopGame.OpenShop(), "Bag of crystals");
		m_Server.Dispose();

		UnityEngine.Purchasing.UnityPurchasing.AllowNextPurchase("com.frima.mobs.hc_bundle_2");
		GameplayScene.TapButton(bag.m_Button.transform);

		Assert.Equal(LocManager.Instance.GetString("SHOP", "SHOP_IAP_POPUP_TRANSACTION_FAILED"), ShopGame.PurchaseEnd());
		Assert.Equal(0, CurrencyManager.Instance.HardCurrency);
	}

	#endregion

	#region Currency rates

	[Fact]
	public void TheStoreListsInUSDSoPricesConvertToUSDAtTheRateOne()
	{
		ShopGame.RunUntilShopReady();
		ShopGame.RunUntil(() => CurrencyRateManager.IsCurrencyRateValid);

		Assert.Equal(1d, CurrencyRateManager.CurrencyRate);
		Assert.Equal("USD", IAPManager.Instance.GetPriceCurrencyCode());
		Assert.Equal(9.99, double.Parse(IAPManager.Instance.GetPriceInUSD("com.frima.mobs.hc_bundle_2")));
		Assert.Equal("-", IAPManager.Instance.GetPriceInUSD("com.frima.mobs.unknown"));
	}

	#endregion
}

// Interstitial ads between faces, played as GameplayScene plays (the store set up as the start does).
public class InterstitialTests : EngineTest
{
	private readonly GameplayScene m_Scene;

	public InterstitialTests()
	{
		StoreStart.Start();
		m_Scene = new GameplayScene();
	}

	public override void Dispose()
	{
		m_Scene.Dispose();
		base.Dispose();
	}

	// Plays the face until its objective screen is shown (the screens block the taps while one is
	// being shown), then goes on to the next face.
	private void PlayFaceAndGoOn()
	{
		m_Scene.TapMobsUntil(() => UnityEngine.Object.FindObjectOfType<NewObjectiveScreen>() != null && UnityEngine.Object.FindObjectOfType<FullscreenBlocker>() == null);
		m_Scene.TapButton(UnityEngine.Object.FindObjectOfType<NewObjectiveScreen>(), "NextBtn");
	}

	[Fact]
	public void AnInterstitialShowsBetweenFacesForAPlayerWhoNeverPaid()
	{
		// A player who has been beyond the twelfth face, whose account is five days old, in an eighth session.
		AnalyticsManager.Instance.MaxFaceLevel = 13;
		typeof(AnalyticsManager).GetField("m_AccountCreation", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(AnalyticsManager.Instance, DateTime.UtcNow.AddDays(-5));
		AnalyticsManager.Instance.SessionPlayed = 8;
		// The ads are asked for again within the next refresh of their availability.
		ShopGame.RunUntil(() => FyberManager.Instance.InterstitialAvailable, 700);
		m_Scene.Play();
		PlayFaceAndGoOn();

		ShopGame.RunUntil(() => AnalyticsManager.Instance.InterstialAdsSeen == 1, 1200);
		ShopGame.RunUntil(() => ShopGame.Shown<GenericOkPopup>() != null && ShopGame.Shown<GenericOkPopup>().m_MessageLabel.text != string.Empty);
		Assert.Equal(LocManager.Instance.GetString("POPUP", "POPUP_AFTER_ADD_MESSAGE"), ShopGame.Shown<GenericOkPopup>().m_MessageLabel.text);
		m_Scene.UntilMobsWalk();
	}

	[Fact]
	public void APlayerInTheFirstSessionOfANewAccountSeesNoInterstitial()
	{
		AnalyticsManager.Instance.MaxFaceLevel = 13;
		m_Scene.Play();
		PlayFaceAndGoOn();
		m_Scene.UntilMobsWalk();

		Assert.Equal(2, LevelManager.Instance.FaceLevel);
		Assert.Equal(0, AnalyticsManager.Instance.InterstialAdsSeen);
	}

	[Fact]
	public void APlayerWhoPaidSeesNoInterstitial()
	{
		AnalyticsManager.Instance.MaxFaceLevel = 13;
		m_Scene.Play();
		UpgradeScreen upgrade = GameManager.Instance.m_UpgradeScreen;
		GameplayScene.TapButton(upgrade.m_OpenButtonIcon);
		GameplayScene.TapButton(upgrade.m_ShopButton.transform);
		PlayerLoop.RunFrames(5);
		UpgradeScreenShopContent handful = ShopGame.Bundle(upgrade.GetComponent<UpgradeScreenShopSection>(), "Handful of crystals");
		UnityEngine.Purchasing.UnityPurchasing.AllowNextPurchase("com.frima.mobs.hc_bundle_1");
		GameplayScene.TapButton(handful.m_Button.transform);
		Assert.Equal(LocManager.Instance.GetString("SHOP", "SHOP_IAP_POPUP_TRANSACTION_SUCCESS"), ShopGame.PurchaseEnd());
		GameplayScene.TapButton(upgrade.m_OpenButtonIcon);

		PlayFaceAndGoOn();
		m_Scene.UntilMobsWalk();

		Assert.Equal(2, LevelManager.Instance.FaceLevel);
		Assert.Equal(0, AnalyticsManager.Instance.InterstialAdsSeen);
	}
}

// The fairy, played as GameplayScene plays: a player who has been beyond the sixth face plays from
// the third face, whose waves and the next two faces' (the Crossing, whose mobs are many enough for
// the fairy) the player's save already planned.
public class FairyTests : EngineTest
{
	private readonly GameplayScene m_Scene;
	private BaseFairyBonus m_Given;
	private bool m_GivenAfterAd;

	public FairyTests()
	{
		Directory.CreateDirectory(FrimaEngine.ProfileManager.ProfileFolder);
		using (BinaryWriter save = new BinaryWriter(File.Create(Path.Combine(FrimaEngine.ProfileManager.ProfileFolder, ApplicationConfig.ManagerId.WaveSelectionManager + ".sav"))))
		{
			// The save's version; the waves of the first five faces, the third to the fifth planned; no boss waves.
			save.Write(0);
			save.Write(5);
			save.Write(0);
			save.Write(0);
			for (int face = 3; face <= 5; ++face)
			{
				save.Write(5);
				for (int i = 0; i < 5; ++i)
				{
					save.Write(Animator.StringToHash("Crossing") % int.MaxValue);
				}
			}
			save.Write(0);
		}
		StoreStart.Start();
		m_Scene = new GameplayScene();
		PlayerProfile.Instance.ChangePlayerName("Bob", true);
		AnalyticsManager.Instance.MaxFaceLevel = 7;
	}

	public override void Dispose()
	{
		m_Scene.Dispose();
		base.Dispose();
	}

	// Plays the third face until the fairy flies in.
	private FairyHud UntilFairy()
	{
		LevelManager.Instance.SetPlayerProgression(new PlayerProgression(3, 1));
		WorldManager.Instance.StartRotateFromHereToFace(3);
		GameManager.Instance.UnPauseAll();
		GameManager.Instance.OnClickPlay();
		m_Scene.UntilMobsWalk();
		FairyManager.Instance.OnDisplayFairyText += (aBonus, aIsAds) =>
		{
			m_Given = aBonus;
			m_GivenAfterAd = aIsAds;
		};
		return NextFairy();
	}

	// Runs until the fairy flies in, the animation of its coming makes it touchable and the screen
	// that points at it for a new player has come (the screens block the taps while one comes).
	private FairyHud NextFairy()
	{
		ShopGame.RunUntil(() =>
		{
			m_Scene.ClosePopups();
			return FairyManager.Instance.IsNextFairyAvailable && ShopGame.Shown<FullscreenBlocker>() == null;
		}, 3600);
		return GameManager.Instance.m_GameUI.m_FairyHud;
	}

	// What the player has that a fairy bonus can change.
	private struct Belongings
	{
		public MobUnit m_Juice;
		public int m_HardCurrency;

		public static Belongings Now
		{
			get { return new Belongings { m_Juice = CurrencyManager.Instance.JuiceQuantity, m_HardCurrency = CurrencyManager.Instance.HardCurrency }; }
		}
	}

	// The bonus gave what its asset says, doubled after an ad.
	private static void AssertGiven(BaseFairyBonus aBonus, bool aAfterAd, Belongings aBefore)
	{
		float times = aAfterAd ? aBonus.m_AdsMultiplier : 1f;
		if (aBonus is JuiceFairyBonus)
		{
			Assert.Equal((aBefore.m_Juice + ((JuiceFairyBonus)aBonus).m_Reward * times).ToString(), CurrencyManager.Instance.JuiceQuantity.ToString());
		}
		else if (aBonus is HardCurrencyFairyBonus)
		{
			Assert.Equal(aBefore.m_HardCurrency + Mathf.RoundToInt(((HardCurrencyFairyBonus)aBonus).m_Amount * times), CurrencyManager.Instance.HardCurrency);
		}
		else if (aBonus is ResetCDFairyBonus)
		{
			Assert.False(PowerUpsManager.Instance.GetPowerUp(((ResetCDFairyBonus)aBonus).m_PowerUpType).IsCooldown);
		}
		else
		{
			Assert.Fail("The fairy gave " + aBonus);
		}
	}

	[Fact]
	public void OfflineAFairyFliesInAndATapGivesItsBonusAtOnce()
	{
		m_Scene.Dispose();
		ShopGame.RunUntil(() => !ServerManager.Instance.InternetAvailable);
		FairyHud hud = UntilFairy();
		Belongings before = Belongings.Now;

		GameplayScene.TapButton(hud.m_TriggerButton.transform);

		Assert.NotNull(m_Given);
		Assert.False(m_GivenAfterAd);
		AssertGiven(m_Given, false, before);
		Assert.Equal(m_Given.GetBonusLabel(false), hud.m_InstantFeedbackLabel.text);
		Assert.False(FairyManager.Instance.IsNextFairyAvailable);
	}

	// Puts the mob on the ground under a button.
	private static void PutUnder(Mob aMob, Transform aButton)
	{
		aMob.m_Position = InputManager.Instance.GetGroundWorldPositionFromScreenPos(GameplayScene.CameraOf(aButton).WorldToScreenPoint(aButton.position));
	}

	[Fact]
	public void TheTapsOnTheFairyAndOnItsDeclinedVideoHitNoMobBehindThem()
	{
		FairyHud hud = UntilFairy();
		ShopGame.RunUntil(() => MobManager.Instance.GetAllMobs().Count > 0);
		// This roll asks for a video.
		UnityEngine.Random.InitState(1);
		Mob mob = MobManager.Instance.GetAllMobs()[0];
		PutUnder(mob, hud.m_TriggerButton.transform);
		GameplayScene.TapButton(hud.m_TriggerButton.transform);
		ShopGame.RunUntil(() => ShopGame.Shown<FairyVideoCurrency>() != null || ShopGame.Shown<FairyVideoPowerup>() != null);
		PlayerLoop.RunFrames(5);
		MobsPopup proposal = (MobsPopup)ShopGame.Shown<FairyVideoCurrency>() ?? ShopGame.Shown<FairyVideoPowerup>();
		PutUnder(mob, proposal.transform.Find("NoButton"));
		ShopGame.Tap(proposal, "NoButton");

		Assert.Null(m_Given);
		Assert.Equal(1f, mob.HealthRatio);
	}

	[Fact]
	public void AVideoFairyGivesItsBonusDoubledAfterTheAd()
	{
		FairyHud hud = UntilFairy();
		Belongings before = Belongings.Now;
		// The dice that the fairy rolls for its bonus and for a video: this roll asks for a video.
		UnityEngine.Random.InitState(1);
		GameplayScene.TapButton(hud.m_TriggerButton.transform);
		ShopGame.RunUntil(() => ShopGame.Shown<FairyVideoCurrency>() != null || ShopGame.Shown<FairyVideoPowerup>() != null);
		PlayerLoop.RunFrames(5);
		Assert.Null(m_Given);
		MobsPopup proposal = (MobsPopup)ShopGame.Shown<FairyVideoCurrency>() ?? ShopGame.Shown<FairyVideoPowerup>();
		ShopGame.Tap(proposal, "YesButton");

		// The ad plays to its end, then the reward popup shows.
		ShopGame.RunUntil(() => ShopGame.Shown<FairyRewardCurrencyPopup>() != null || ShopGame.Shown<FairyRewardPowerupPopup>() != null);
		Assert.Null(m_Given);
		PlayerLoop.RunFrames(5);
		MobsPopup reward = (MobsPopup)ShopGame.Shown<FairyRewardCurrencyPopup>() ?? ShopGame.Shown<FairyRewardPowerupPopup>();
		ShopGame.Tap(reward, "YesButton");

		Assert.True(m_GivenAfterAd);
		AssertGiven(m_Given, true, before);
		Assert.Empty(m_Scene.Errors);
	}

	[Fact]
	public void APromotionFairyShowsThePromotionAndOpensTheShop()
	{
		FairyHud hud = UntilFairy();
		// A player who met the fairy before; this roll of the fairy's dice brings the promotion.
		FTUEManager.Instance.m_FairyFTUE.Complete();
		UnityEngine.Random.InitState(2);
		GameplayScene.TapButton(hud.m_TriggerButton.transform);

		NewsPopup promotion = ShopGame.RunUntilNewsPopup();
		Assert.Equal(LocManager.Instance.GetString("POPUP", "POPUP_FUGLY_PROMO_TITLE"), promotion.m_TitleLabel.text);
		Assert.Equal(FairyManager.Instance.FuglyPromoMessage, promotion.m_DescriptionLabel.text);
		ShopGame.Tap(promotion, "GoButton");

		UpgradeScreen upgrade = GameManager.Instance.m_UpgradeScreen;
		Assert.True(upgrade.IsPanelOpen);
		Assert.Equal(UpgradeScreen.UpgradeSection.Shop, upgrade.CurrentUpgradeSectionEnum);
		Assert.Null(m_Given);
		Assert.False(FairyManager.Instance.IsNextFairyAvailable);
	}

	[Fact]
	public void EachFairyBonusGivesWhatItNames()
	{
		m_Scene.Play();
		BaseFairyBonus[] bonuses = Resources.LoadAll<BaseFairyBonus>("Configs/Fairies");
		Belongings before = Belongings.Now;

		bonuses.OfType<JuiceFairyBonus>().Single().ActivateBonus(true);
		bonuses.OfType<HardCurrencyFairyBonus>().Single().ActivateBonus(false);
		Assert.Equal((before.m_Juice + new MobUnit(1000)).ToString(), CurrencyManager.Instance.JuiceQuantity.ToString());
		Assert.Equal(before.m_HardCurrency + 5, CurrencyManager.Instance.HardCurrency);

		BasePowerUp finger = PowerUpsManager.Instance.GetPowerUp(EPowerUp.FINGER);
		bonuses.OfType<PowerUpFairyBonus>().Single(b => b.m_PowerUpType == EPowerUp.FINGER).ActivateBonus(true);
		Assert.True(finger.IsActive && finger.IsFairyPowerUp && !finger.IsCooldown);
		Assert.Equal(20f, finger.Duration);

		BasePowerUp monster = PowerUpsManager.Instance.GetPowerUp(EPowerUp.MONSTER);
		monster.Activate();
		Assert.True(monster.IsCooldown);
		bonuses.OfType<ResetCDFairyBonus>().Single(b => b.m_PowerUpType == EPowerUp.MONSTER).ActivateBonus(false);
		Assert.False(monster.IsCooldown);
	}
}

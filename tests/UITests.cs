// Screens and popups: the screen system as the first scene holds it (the NGUIScreenManager, the UI
// camera, and ScreenManagerMobs, PopupManagerMobs, BubbleScreenManager, BackButtonManager and the
// PoolManager from their prefabs), showing the screens and popups that ScreenEnumMapper and
// EPopupEnumMapper name; a test taps a button through the screen's own camera.
using System;
using System.Collections.Generic;
using System.Linq;
using com.garrarel.mobs.module.availability.template;
using com.garrarel.snowstorm.template;
using FrimaEngine;
using UnityEngine;
using Xunit;

public class UITests : EngineTest
{
	private const string CHRISTMAS_WINDOW = "58a000000000000000000034";
	/// <summary>
	/// Collects the message of every Error or Exception log seen while this instance is subscribed;
	/// AssertNoErrors and the failure messages of the open and close waits print it, joined with
	/// newlines.
	/// </summary>
	private readonly List<string> m_Errors = new List<string>();

	public UITests()
	{
		// The handler is added per instance because xUnit makes a new instance for each test, so
		// every test starts with an empty error list.
		Debug.LogReceived += OnLog;
	}

	public override void Dispose()
	{
		// Debug.LogReceived is a static event: without this removal it would keep each finished
		// test instance alive and keep filling its list.
		Debug.LogReceived -= OnLog;
		base.Dispose();
	}

	private void OnLog(string aMessage, LogType aType)
	{
		// Only Error and Exception count; warnings and plain logs never fail a test.
		if (aType == LogType.Error || aType == LogType.Exception)
		{
			m_Errors.Add(aMessage);
		}
	}

	#region Scene

	private void AssertNoErrors()
	{
		// Passes only on an empty list; otherwise the failure message holds every collected error,
		// one per line.
		Assert.True(m_Errors.Count == 0, string.Join("\n", m_Errors));
	}

	// The UI objects of the first scene, each with its components as the scene sets them, and the
	// screen managers that its launcher makes from their prefabs; each screen is a UI root with its
	// own camera.
	internal static Camera BuildScene()
	{
		new GameObject("NGUIScreenManager", typeof(NGUIScreenManager));

		// An orthographic size of 1 makes the camera see two world units from bottom to top, and
		// the near plane at -10 and far plane at 10 let it see objects on both sides of its own
		// depth.
		GameObject cameraObject = new GameObject("UI Camera", typeof(Camera));
		Camera camera = cameraObject.GetComponent<Camera>();
		camera.orthographic = true;
		camera.orthographicSize = 1f;
		camera.nearClipPlane = -10f;
		camera.farClipPlane = 10f;
		// A depth of 10 draws this camera after any camera of lower depth, so the UI lies over the
		// rest.
		camera.depth = 10f;
		// NGUI's UICamera sends touch and click events through this camera, which the Tap helper
		// below relies on.
		cameraObject.AddComponent<UICamera>();

		new GameObject("LocManager", typeof(LocManager));
		foreach (string manager in new[] { "PoolManager", "NativeApiManager", "BackButtonManager", "ScreenManagerMobs", "PopupManagerMobs", "BubbleScreenManager" })
		{
			// Unity names a clone "<prefab>(Clone)"; the rename gives each manager its prefab's
			// plain name.
			UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Managers/" + manager)).name = manager;
		}

		// The managers preload their screens and popups behind the fullscreen blocker.
		PlayerLoop.RunFrames(5);
		// The camera is returned so that a test can hand it to a screen info, as the finger
		// screen's info does.
		return camera;
	}

	// The popup that PopupManagerMobs shows next, once it is up.
	private static T WaitForPopup<T>() where T : MobsPopup
	{
		T popup = null;
		// The lambda assigns the captured popup as it checks, so the last value read is the one
		// returned; the assertion fails after 60 frames if no popup of type T came up.
		Assert.True(PlayerLoop.RunUntil(() => (popup = MonoSingleton<PopupManagerMobs>.Instance.GetPopup<T>() as T) != null, 60));
		return popup;
	}

	// Taps the child button of a screen through its own UI camera, as a finger does.
	private static void Tap(UIScreen aScreen, string aButton)
	{
		// The path is relative to the screen's root; a name that finds no child gives a null
		// button, and button.position then throws.
		Transform button = aScreen.transform.Find(aButton);
		// The screen's first camera turns the button's world position into the pixel position that
		// a finger would touch.
		Vector3 position = aScreen.m_ScreenCameras[0].WorldToScreenPoint(button.position);
		Input.SetMousePosition(position);
		// The press and the release are each held over two frames so that the UI sees a press and
		// then a release at the same spot, a click, rather than both at once.
		Input.SetMouseButton(0, true);
		PlayerLoop.Frame();
		PlayerLoop.Frame();
		Input.SetMouseButton(0, false);
		PlayerLoop.Frame();
		PlayerLoop.Frame();
	}

	internal static void PressBack()
	{
		// Unity reports Android's back button as KeyCode.Escape, so holding Escape over two frames
		// and releasing it stands for a press of back.
		Input.SetKey(KeyCode.Escape, true);
		PlayerLoop.Frame();
		PlayerLoop.Frame();
		Input.SetKey(KeyCode.Escape, false);
		PlayerLoop.Frame();
	}

	#endregion

	// The screens of the game scene: their scripts read the gameplay managers (GameManager, LevelManager,
	// StarManager, UpgradeManager, QuestManager...) that only the running game has. The pierced
	// blocker opens and closes over the running game in its own test.
	private static readonly EScreen[] GAME_SCREENS =
	{
		EScreen.AdsScreen, EScreen.CurrencyFX, EScreen.GameUI, EScreen.MainScreen, EScreen.MainSelector, EScreen.NewBuffScreen,
		EScreen.NewObjectiveScreen, EScreen.PiercedBlocker, EScreen.PlanetSelector, EScreen.Upgrade
	};

	[Fact]
	public void EveryScreenOpensAndClosesThroughScreenManagerMobs()
	{
		Camera camera = BuildScene();
		ScreenManagerMobs screens = MonoSingleton<ScreenManagerMobs>.Instance;
		// Only the finger screen gets an info object, built on the UI camera returned by
		// BuildScene; every other screen is shown with a null info.
		Dictionary<EScreen, object> infos = new Dictionary<EScreen, object>
		{
			{ EScreen.FingerScreen, new FingerScreenInfo(EFingerType.PointingFinger, camera, camera.transform) }
		};

		foreach (EScreen value in Enum.GetValues(typeof(EScreen)))
		{
			// Invalid names no screen, and the game screens need the running game, so both are
			// skipped.
			if (value == EScreen.Invalid || Array.IndexOf(GAME_SCREENS, value) >= 0)
			{
				continue;
			}
			RData data = ScreenEnumMapper.GetValue(value);
			UIScreen shown = null;
			object info;
			// TryGetValue leaves info null when the screen has no entry.
			infos.TryGetValue(value, out info);
			// The callback receives the screen once it is built; until then shown stays null, and
			// the wait below counts frames on it.
			screens.ShowScreen(data, info, aScreen => shown = aScreen, null);
			Assert.True(PlayerLoop.RunUntil(() => shown != null, 60), value + " did not open\n" + string.Join("\n", m_Errors));
			Assert.Same(shown, ScreenManager.Instance.GetScreen(data));
			// A screen's object takes the name of the prefab that its RData names.
			Assert.Equal(data.name, shown.name);

			// The game feedback hides itself when given its infos: hiding it keeps it, hidden, for the feedbacks to come.
			bool kept = value == EScreen.GameFeedback;
			screens.HideScreen(data);
			// A destroyed Unity object compares equal to null, so shown == null means the screen
			// was destroyed; the kept game feedback must only be deactivated.
			Assert.True(PlayerLoop.RunUntil(() => kept ? !shown.gameObject.activeSelf : shown == null, 60), value + " did not close\n" + string.Join("\n", m_Errors));
			// The manager still hands back the kept screen after hiding it, and null for every
			// other screen.
			Assert.Equal(kept ? shown : null, ScreenManager.Instance.GetScreen(data));
		}
		AssertNoErrors();
	}

	// The popups that need what only the running game or the server gives: the face selector pauses
	// the GameManager, the fairy promo reads the news of the templates, the game info asks the
	// routing, the Pelrotix message asks the server to delete it, the prestige confirmation reads the
	// GameUI, and the Christmas news shows only under the Christmas theme of the templates (its own
	// test starts the game for them).
	private static readonly EPopup[] GAME_POPUPS =
	{
		EPopup.FaceSelector, EPopup.FairyPromo, EPopup.GameInfo, EPopup.PelrotixMessagePopup, EPopup.PrestigeConfirm, EPopup.ChristmasNewsPopup
	};

	[Fact]
	public void EveryPopupOpensAndClosesThroughPopupManagerMobs()
	{
		BuildScene();
		// The boot managers that the popups read (the player's name, the theme, the rating prompt).
		new GameObject("ProfileManager", typeof(ProfileManager));
		new GameObject("SaveManager", typeof(SaveManager));
		new GameObject("ServerManager", typeof(ServerManager));
		new GameObject("AnalyticsManager", typeof(AnalyticsManager));
		new GameObject("PlayerProfile", typeof(PlayerProfile));
		new GameObject("VersioningManager", typeof(VersioningManager));
		new GameObject("MarketingEventManager", typeof(MarketingEventManager));
		new GameObject("PromptToRateManager", typeof(PromptToRateManager));
		PopupManagerMobs manager = MonoSingleton<PopupManagerMobs>.Instance;
		// One bonus asset is made in memory with its default field values and shared by the four
		// fairy popups.
		HardCurrencyFairyBonus bonus = ScriptableObject.CreateInstance<HardCurrencyFairyBonus>();
		// Each key is a popup prefab's name; it is checked against EPopupEnumMapper's names below
		// and against the opened popup's name.
		Dictionary<string, Action> shows = new Dictionary<string, Action>
		{
			{ "CloudSavePopup", manager.ShowMainCloudPopup },
			{ "FairyVideoCurrency", () => manager.ShowFairyVideoCurrencyPopup(aYes => { }, bonus) },
			{ "FairyVideoPowerup", () => manager.ShowFairyVideoPowerupPopup(aYes => { }, bonus) },
			{ "FairyRewardCurrencyPopup", () => manager.ShowFairyRewardCurrencyPopup(() => { }, bonus) },
			{ "FairyRewardPowerupPopup", () => manager.ShowFairyRewardPowerupPopup(() => { }, bonus) },
			{ "GenericPopup", () => manager.ShowGenericPopup("Reset", "Reset the quest?", aYes => { }, false, null) },
			{ "GenericOkPopup", () => manager.ShowGenericOkPopup("Saved", "Your game is saved", "Ok") },
			{ "GenericTwoChoicePopup", () => manager.ShowGenericTwoChoicePopup("Quit?", "Leave the game", string.Empty, "Yes", "No", null, null, null) },
			{ "IdleJuicePopup", () => manager.ShowIdleJuicePopup("Welcome back", "Your mobs made juice", "5", "Double it", "Take it", null, null) },
			{ "NewsPopup", () => manager.ShowNewsPopup("News", "Event", "A new event", TimeSpan.FromHours(1), 3, aGo => { }) },
			{ "NotEnoughHCPopup", () => manager.ShowNotEnoughHCPopup("Oops", "Not enough gems", "5", "Shop", "Cancel", null, null) },
			{ "PromptToRateChoicePopup", () => manager.ShowPromptToRateChoicePopup(new PromptProcess()) },
			{ "PromptToRateCommentPopup", () => manager.ShowPromptToRateCommentPopup(new PromptProcess()) },
			{ "PromptToRateThanksPopup", () => manager.ShowPromptToRateThanksPopup(new PromptProcess()) },
			{ "RewardPopup", () => manager.ShowRewardPopup("Reward", "You got gems", "5", "Ok", null, null) },
			{ "YesNoPopup", () => manager.ShowYesNoPopup("Retry?", "No connection", null, "Retry", "Cancel", null) }
		};
		foreach (EPopup value in Enum.GetValues(typeof(EPopup)))
		{
			// Every EPopup value must be either a game popup or have an entry here under its
			// mapped prefab name, so a popup added to the enum without a way to show it fails this
			// assertion.
			Assert.True(Array.IndexOf(GAME_POPUPS, value) >= 0 || shows.ContainsKey(EPopupEnumMapper.GetValue(value).name), value + " is not shown");
		}

		foreach (KeyValuePair<string, Action> show in shows)
		{
			// Popups are shown one at a time, each closed before the next, so GetPopup always
			// finds the one just asked for.
			show.Value();
			MobsPopup popup = null;
			Assert.True(PlayerLoop.RunUntil(() => (popup = manager.GetPopup<MobsPopup>() as MobsPopup) != null, 60), show.Key + " did not open\n" + string.Join("\n", m_Errors));
			Assert.Equal(show.Key, popup.name);

			// The popup is closed through GameplayScene.TapThrough, and the manager must count no
			// popup within 60 frames before the next one opens.
			GameplayScene.TapThrough(popup);
			Assert.True(PlayerLoop.RunUntil(() => manager.CurrentPopupCount == 0, 60), show.Key + " did not close\n" + string.Join("\n", m_Errors));
		}
		AssertNoErrors();
	}

	[Fact]
	public void ThePiercedBlockerOpensOverTheGameWithItsHoleOnWhatItPiercesAndCloses()
	{
		// The try and finally dispose the scene even when an assertion throws, so the next test
		// does not start over a running game.
		GameplayScene scene = new GameplayScene();
		try
		{
			scene.Play();
			GameUI gameUI = GameManager.Instance.m_GameUI;
			Transform pierced = gameUI.m_FrenzyHUD.m_FrenzyButton.transform;
			RData data = ScreenEnumMapper.GetValue(EScreen.PiercedBlocker);
			UIScreen shown = null;

			// The blocker is given the frenzy button as the transform to pierce.
			MonoSingleton<ScreenManagerMobs>.Instance.ShowScreen(data, new PiercedBlockerInfo { m_Transform = pierced }, aScreen => shown = aScreen, null);
			Assert.True(PlayerLoop.RunUntil(() => shown != null, 60));
			// The hole is read one frame after the screen is handed back, not in the frame in
			// which it opens.
			PlayerLoop.Frame();
			PiercedBlockerScreen blocker = (PiercedBlockerScreen)shown;
			Vector3 target = gameUI.m_ScreenCameras[0].WorldToScreenPoint(pierced.position);
			Vector3 hole = blocker.m_ScreenCameras[0].WorldToScreenPoint(blocker.m_Hole.position);
			// Each screen has its own camera, so the hole and its target are compared in screen
			// pixels, rounded to one decimal: 512.04 and 512.01 both round to 512.0 and match.
			Assert.Equal(target.x, hole.x, 1);
			Assert.Equal(target.y, hole.y, 1);

			MonoSingleton<ScreenManagerMobs>.Instance.HideScreen(data);
			Assert.True(PlayerLoop.RunUntil(() => shown == null, 60));
			Assert.Empty(scene.Errors);
		}
		finally
		{
			scene.Dispose();
		}
	}

	[Fact]
	public void UnderTheChristmasEventTheNewsShowInTheChristmasNewsPopupThatTheBackButtonCloses()
	{
		// Disposing the server at the end of the using block stops it even when an assertion
		// throws.
		using (GameServer server = GameServerStart.Start())
		{
			FirstScene.Build();
			// Waits until QuestManager reports Initialized, up to 900 frames, before the Christmas
			// window's template is read.
			Assert.True(PlayerLoop.RunUntil(() => QuestManager.IsInstantiated && QuestManager.Instance.Initialized, 900));
			// The Christmas event's window opens now.
			AvailabilityTemplate window = TemplateManager.Instance.GetTemplate<AvailabilityTemplate>(CHRISTMAS_WINDOW);
			// Both bounds are in milliseconds, from one day ago to 30 days ahead, so the present
			// time falls inside the window.
			window.start = DateTimeUtil.DateToMillisec(DateTime.UtcNow.AddDays(-1), false);
			window.end = DateTimeUtil.DateToMillisec(DateTime.UtcNow.AddDays(30), false);
			// Moving the bounds alone does not make the Christmas event available; the
			// recomputation must run before IsChristmas is checked.
			MonoSingleton<AvailabilityManager>.Instance.RecomputeAvailabilities();
			Assert.True(MonoSingleton<MarketingEventManager>.Instance.IsChristmas);

			NewsPopup popup = null;
			// The Christmas popup is a NewsPopup, so it is found by that type and told apart by
			// its prefab name.
			Assert.True(PlayerLoop.RunUntil(() => (popup = UnityEngine.Object.FindObjectOfType<NewsPopup>()) != null, 900));
			Assert.Equal("ChristmasNewsPopup", popup.name);
			PlayerLoop.RunFrames(15);
			Assert.NotEqual(string.Empty, popup.m_TitleLabel.text);
			Assert.True(MonoSingleton<SnowCamera>.Instance.gameObject.activeSelf);
			PressBack();
			Assert.True(PlayerLoop.RunUntil(() => popup == null, 30));
			AssertNoErrors();
		}
	}

	[Theory]
	[InlineData("GenericOkPopup")]
	[InlineData("GenericOneChoicePopup")]
	public void AnOkPopupShowsItsTextsAndItsButtonRunsTheHandler(string aPrefab)
	{
		BuildScene();
		PopupManagerMobs manager = MonoSingleton<PopupManagerMobs>.Instance;
		// Pointing the manager's ok-popup RData at another prefab of the Popups folder makes the
		// same ShowGenericOkPopup call open each prefab in turn.
		manager.m_GenericOkPopup = new RData("Popups", aPrefab, typeof(GameObject));
		int answers = 0;

		manager.ShowGenericOkPopup("Oops", "Next level is not available for you yet!", "Ok", () => ++answers);
		MobsPopup popup = WaitForPopup<MobsPopup>();

		// The prefab's popup component bears the prefab's name, so the right prefab was loaded.
		Assert.Equal(aPrefab, popup.GetType().Name);
		Assert.Equal("Oops", popup.transform.Find("TitleLabel").GetComponent<UILabel>().text);
		Assert.Equal("Next level is not available for you yet!", popup.transform.Find("MessageLabel").GetComponent<UILabel>().text);
		Assert.Equal("Ok", popup.transform.Find("OkButton/ButtonLabel").GetComponent<UILabel>().text);
		Tap(popup, "OkButton");
		// The handler has run exactly once by the end of Tap's four frames, with no wait for the
		// popup to close.
		Assert.Equal(1, answers);
		Assert.True(PlayerLoop.RunUntil(() => popup == null, 30));
		Assert.Equal(0, manager.CurrentPopupCount);
		AssertNoErrors();
	}

	[Fact]
	public void ATwoChoicePopupRunsOnlyTheChosenButtonsHandler()
	{
		BuildScene();
		List<string> answers = new List<string>();

		// The empty third text and the null last argument leave the popup's two buttons, Retry and
		// Cancel, with their handlers.
		MonoSingleton<PopupManagerMobs>.Instance.ShowGenericTwoChoicePopup("Retry?", "No connection", string.Empty, "Retry", "Cancel", () => answers.Add("yes"), () => answers.Add("no"), null);
		GenericTwoChoicePopup popup = WaitForPopup<GenericTwoChoicePopup>();

		Assert.Equal("Retry?", popup.m_TitleLabel.text);
		Assert.Equal("No connection", popup.m_MessageLabel.text);
		Assert.Equal("Retry", popup.transform.Find("YesButton/YesLabel").GetComponent<UILabel>().text);
		Assert.Equal("Cancel", popup.transform.Find("NoButton/NoLabel").GetComponent<UILabel>().text);
		Tap(popup, "NoButton");
		Assert.True(PlayerLoop.RunUntil(() => popup == null, 30));
		// Only the No handler ran: the list holds "no" alone and no "yes".
		Assert.Equal(new[] { "no" }, answers);
		AssertNoErrors();
	}

	[Fact]
	public void ATextBubbleShowsEachTextOnATapAndClosesAfterTheLast()
	{
		BuildScene();
		List<int> slides = new List<int>();
		BubbleScreenManager.TextBubbleInfo closed = null;
		BubbleTextScreen bubble = null;

		// Two texts placed at the top, with callbacks for each slide shown, for the close and for
		// the creation of the bubble.
		MonoSingleton<BubbleScreenManager>.Instance.ShowTextBubble(new BubbleScreenManager.TextBubbleCreationInfo
		{
			m_Texts = new[] { "Tap the mobs!", "Juice buys upgrades." },
			m_Position = TextBubblePosition.Top,
			m_OnSlideDisplay = slides.Add,
			m_OnClose = aInfo => closed = aInfo,
			m_OnCreation = aScreen => bubble = (BubbleTextScreen)aScreen
		});
		Assert.True(PlayerLoop.RunUntil(() => bubble != null, 60));

		Assert.Equal("Tap the mobs!", bubble.m_Text.text);
		// A Top position puts the bubble's content under its top container.
		Assert.Same(bubble.m_ContainerTop, bubble.m_Content.parent);
		Tap(bubble, "Button");
		// Slide 0 was reported when the bubble first showed and slide 1 after the tap, so the list
		// holds both indices in order.
		Assert.Equal(new[] { 0, 1 }, slides);
		// Ten frames pass before the second text is checked in the label.
		PlayerLoop.RunFrames(10);
		Assert.Equal("Juice buys upgrades.", bubble.m_Text.text);
		Tap(bubble, "Button");
		// A tap on the last text closes the bubble, which then reads as a destroyed object.
		Assert.True(PlayerLoop.RunUntil(() => bubble == null, 30));
		Assert.NotNull(closed);
		Assert.Null(ScreenManager.Instance.GetScreen(ScreenEnumMapper.GetValue(EScreen.BubbleText)));
		AssertNoErrors();
	}

	[Fact]
	public void TheBackButtonClosesTheTopPopupAndTheNextQueuedPopupShows()
	{
		BuildScene();
		PopupManagerMobs manager = MonoSingleton<PopupManagerMobs>.Instance;
		List<string> answers = new List<string>();

		// Two popups are queued at once; only the first is shown until it closes.
		manager.ShowGenericTwoChoicePopup("Quit?", "Leave the game", string.Empty, "Yes", "No", () => answers.Add("quit"), () => answers.Add("stay"), null);
		manager.ShowGenericOkPopup("Saved", "Your game is saved", "Ok", () => answers.Add("ok"));
		GenericTwoChoicePopup first = WaitForPopup<GenericTwoChoicePopup>();
		PlayerLoop.RunFrames(5);
		// Five frames later the ok popup still waits in the queue and the count stays at one.
		Assert.Equal(1, manager.CurrentPopupCount);

		PressBack();
		Assert.True(PlayerLoop.RunUntil(() => first == null, 30));
		// Back runs the No handler of the two-choice popup, "stay", and never its Yes handler.
		Assert.Equal(new[] { "stay" }, answers);
		GenericOkPopup second = WaitForPopup<GenericOkPopup>();
		Assert.Equal("Saved", second.m_TitleLabel.text);

		PressBack();
		Assert.True(PlayerLoop.RunUntil(() => second == null, 30));
		// Back on the ok popup runs its ok handler, adding "ok" after "stay".
		Assert.Equal(new[] { "stay", "ok" }, answers);
		Assert.Equal(0, manager.CurrentPopupCount);
		AssertNoErrors();
	}

	[Fact]
	public void TheBackButtonDoesNothingWhileTheFullscreenBlockerIsUp()
	{
		BuildScene();
		bool answered = false;
		MonoSingleton<PopupManagerMobs>.Instance.ShowGenericOkPopup("Saved", "Your game is saved", "Ok", () => answered = true);
		GenericOkPopup popup = WaitForPopup<GenericOkPopup>();

		// The blocker call returns a handle, and the same handle is passed back to hide that
		// blocker.
		int blocker = MonoSingleton<ScreenManagerMobs>.Instance.ShowFullscreenBlocker();
		PressBack();
		Assert.False(answered);
		// While the blocker is up, back neither runs the handler nor closes the popup.
		Assert.NotNull(popup);

		MonoSingleton<ScreenManagerMobs>.Instance.HideFullscreenBlocker(blocker);
		PressBack();
		// Once the blocker is hidden, the same press runs the handler within PressBack's frames.
		Assert.True(answered);
		AssertNoErrors();
	}

	[Fact]
	public void TheTransitionScreenShowsTheLoadingPercentage()
	{
		// MainManager stops listening to the ScreenManager only while ScreenManagerMobs lives: made
		// first, it is destroyed first when the test ends.
		new GameObject("MainManager", typeof(MainManager));
		BuildScene();

		// The transition screen is shown on the Transition layer; the returned coroutine is polled
		// until done, then its Value holds the screen.
		Coroutine<UIScreen> routine = ScreenManager.Instance.ShowAndGetScreen(ScreenEnumMapper.Value[EScreen.NormalTransition], LayerMask.NameToLayer("Transition"));
		Assert.True(PlayerLoop.RunUntil(() => routine.isDone, 30));
		FadeTransition transition = (FadeTransition)routine.Value;
		// The transition is handed to MainManager before the progression is set, so the
		// progression of 60 reaches it.
		MonoSingleton<MainManager>.Instance.SetFadeTransition(transition);
		MonoSingleton<MainManager>.Instance.SetLoadingProgression(60);

		Assert.Equal("Transition", transition.transform.parent.name);
		Assert.Equal("60 %", transition.m_CompletionLabel.text);
		// A progression of 60 shows as "60 %" and fills the bar to 60 / 100 = 0.6, compared to
		// three decimals.
		Assert.Equal(0.6f, transition.m_ProgressBar.value, 3);
		PlayerLoop.RunFrames(70);
		Assert.Equal("..", transition.m_RandomMessage.text);
		AssertNoErrors();
	}

	[Fact]
	public void ALevelChangeShowsTheTransitionScreenUntilTheLevelIsLoaded()
	{
		BuildScene();
		ScreenManager manager = ScreenManager.Instance;
		manager.m_TransitionScreen = ScreenEnumMapper.GetValue(EScreen.NormalTransition);
		bool loaded = false;
		// The handler records, at each scene load, whether the transition screen was up; a later
		// load overwrites the value.
		UnityEngine.SceneManagement.SceneManager.sceneLoaded += (aScene, aMode) => loaded = manager.GetScreen(manager.m_TransitionScreen) != null;

		manager.ChangeLevel("EmptyScene");
		// The wait needs both: the transition screen was up when EmptyScene loaded, and it is gone
		// afterwards.
		Assert.True(PlayerLoop.RunUntil(() => loaded && manager.GetScreen(manager.m_TransitionScreen) == null, 60));

		Assert.Equal("EmptyScene", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
		// ScreenManager still exists after the level change.
		Assert.NotNull(ScreenManager.Instance);
		AssertNoErrors();
	}

	[Fact]
	public void ThePrestigeScreensRelicsFlyToTheSlidingWalletThatCountsThemUp()
	{
		GameplayScene scene = new GameplayScene();
		try
		{
			scene.Play();
			// Three times the prestige requirement leaves stars over after a planet is bought.
			StarManager.Instance.GiveStars(PrestigeManager.Instance.PrestigeStarRequirement * 3);
			PrestigeManager.Instance.DoPrestige();
			PrestigeChoiceScreen choice = null;
			Assert.True(PlayerLoop.RunUntil(() => (choice = UnityEngine.Object.FindObjectOfType<PrestigeChoiceScreen>()) != null, 60));
			PlayerLoop.Frame();
			// Index 1 of the slider picks planet 1, whose star cost is used below.
			choice.m_Slider.SetIndex(1, false);
			int leftover = StarManager.Instance.CurrentStars - PrestigeManager.Instance.GetPlanetCostInStar(1);
			// The relics expected are those that the stars left after planet 1's cost would pay.
			int relics = PrestigeManager.Instance.CalculatePrestigePointRewardByStar(leftover, true).AmountGained;
			scene.TapButton(choice, "BuyButton");

			CurrencyFX fx = (CurrencyFX)ScreenManager.Instance.GetScreen(ScreenEnumMapper.Value[EScreen.CurrencyFX]);
			UILabel walletLabel = fx.m_SlidingWalletUi.transform.Find("WalletLabel").GetComponent<UILabel>();
			List<string> shown = new List<string>();
			Assert.True(PlayerLoop.RunUntil(() =>
			{
				// A wallet text is recorded only while the effect is busy and only when it differs
				// from the last one recorded, so the list holds each step of the count once.
				if (fx.IsBusy && (shown.Count == 0 || shown[shown.Count - 1] != walletLabel.text))
				{
					shown.Add(walletLabel.text);
				}
				// The loop ends when the prestige is done, up to 1800 frames.
				return !PrestigeManager.Instance.isDoingPrestige;
			}, 1800));

			Assert.True(relics > 0);
			Assert.Equal(relics, CurrencyManager.Instance.PrestigePoint);
			// The wallet counts from no relic up to the relics paid.
			List<int> counted = shown.SkipWhile(t => t != "0").Select(int.Parse).ToList();
			// More than two values means the wallet counted through values between 0 and the total
			// rather than jumping to it.
			Assert.True(counted.Count > 2);
			Assert.Equal(relics, counted.Last());
			// Sorting a list that is already in ascending order leaves it unchanged: 0, 40, 120
			// passes and 0, 120, 40 fails.
			Assert.Equal(counted.OrderBy(x => x), counted);
			Assert.Empty(scene.Errors);
		}
		finally
		{
			scene.Dispose();
		}
	}

	[Fact]
	public void CurrencyFxFlyToTheWalletThatThenShowsTheNewAmount()
	{
		// MainManager stops listening to the ScreenManager only while ScreenManagerMobs lives: made
		// first, it is destroyed first when the test ends.
		new GameObject("MainManager", typeof(MainManager));
		BuildScene();
		new GameObject("GameManager", typeof(GameManager));
		new GameObject("ProfileManager", typeof(ProfileManager));
		new GameObject("SaveManager", typeof(SaveManager));
		new GameObject("AnalyticsManager", typeof(AnalyticsManager));
		new GameObject("CurrencyManager", typeof(CurrencyManager));
		GameFeedbackManager feedback = new GameObject("GameFeedbackManager", typeof(GameFeedbackManager)).GetComponent<GameFeedbackManager>();
		// The feedback manager is initialised by this explicit call before the effect screen is
		// waited for.
		feedback.InitManager();
		CurrencyFX fx = null;
		Assert.True(PlayerLoop.RunUntil(() => (fx = UnityEngine.Object.FindObjectOfType<CurrencyFX>()) != null, 30));
		// Sixty more frames pass after the effect screen appears before the wallet label is read.
		PlayerLoop.RunFrames(60);
		UILabel walletLabel = fx.m_SlidingWalletUi.transform.Find("WalletLabel").GetComponent<UILabel>();
		bool arrived = false;

		// AddJuice adds five units of juice from a quest and returns the gain that the effect then
		// shows.
		JuiceGain gain = MonoSingleton<CurrencyManager>.Instance.AddJuice(new MobUnit(5f), CurrencyManager.JuiceSource.QUEST);
		feedback.ShowCurrencyFx(gain, () => arrived = true);
		// The wallet's target position is read once, right after the effect starts.
		Vector3 wallet = fx.m_SlidingWalletUi.m_IconTarget.position;
		float closest = float.MaxValue;
		List<string> shown = new List<string>();
		// Up to 300 frames are run, stopping as soon as the arrival callback has run.
		for (int frame = 0; frame < 300 && !arrived; ++frame)
		{
			PlayerLoop.Frame();
			foreach (UISprite icon in fx.m_AnimationParent.GetComponentsInChildren<UISprite>())
			{
				// Vector2.Distance drops the z coordinate, so icons at the wallet's x and y count
				// as arrived at any depth.
				float distance = Vector2.Distance(icon.transform.position, wallet);
				closest = Mathf.Min(closest, distance);
			}
			// Each change of the wallet label is recorded once, so the list shows every value the
			// label passed through.
			if (shown.Count == 0 || shown[shown.Count - 1] != walletLabel.text)
			{
				shown.Add(walletLabel.text);
			}
		}

		Assert.True(arrived);
		Assert.True(closest < 0.01f, "the icons came no closer than " + closest + " to the wallet");
		// The label starts at 0.00mL, steps up by one through 3.00mL and then shows 5.00mL, the
		// five units gained.
		Assert.Equal(new[] { "0.00mL", "1.00mL", "2.00mL", "3.00mL", "5.00mL" }, shown);
		// The effect's object is deactivated once the icons have arrived.
		Assert.False(fx.gameObject.activeSelf);
		AssertNoErrors();
	}
}

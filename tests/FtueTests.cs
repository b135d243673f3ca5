// The tutorial (FTUE), from the start of a new player: the FTUE manager and its steps as the
// Start scene's launcher creates them, the game played from the main screen.
using System.Linq;
using FrimaEngine;
using UnityEngine;
using Xunit;

public class FtueTests : EngineTest
{
	private readonly MetaGame m_Game;

	/// <summary>
	/// Each test gets a new game; Dispose ends it before the engine reset
	/// </summary>
	public FtueTests()
	{
		m_Game = new MetaGame();
	}

	public override void Dispose()
	{
		m_Game.Dispose();
		base.Dispose();
	}

	private static FingerScreen ShownFinger()
	{
		FingerScreen finger = Object.FindObjectOfType<FingerScreen>();
		// Found but inactive counts as not shown
		return finger != null && finger.gameObject.activeInHierarchy ? finger : null;
	}

	// The player taps the mobs that run, one after the other, until the condition holds
	private void TapMobsUntil(System.Func<bool> aCondition)
	{
		m_Game.RunUntil(() =>
		{
			// Mobs still spawning or unspawning are skipped. Each check of the condition taps at
			// most one mob
			Mob mob = MonoSingleton<MobManager>.Instance.GetAllMobs().FirstOrDefault(aMob => !aMob.IsSpawningOrUnspawning());
			if (mob != null)
			{
				m_Game.Tap(mob.m_Position);
			}
			return aCondition();
		});
	}

	// The player taps a button where the camera that shows it puts it (an entry of a list through the list's camera)
	private void TapListed(Transform aButton)
	{
		// Converted through the camera that renders the button, not the main camera; an entry of a
		// scroll list is seen through the list's camera
		Vector3 position = GameplayScene.CameraOf(aButton).WorldToScreenPoint(aButton.position);
		Input.SetMousePosition(position);
		// Held for 2 frames, then released for 2 more, so both the press and the release are seen
		Input.SetMouseButton(0, true);
		m_Game.RunFrames(2);
		Input.SetMouseButton(0, false);
		m_Game.RunFrames(2);
	}

	private static T Shown<T>() where T : UIScreen
	{
		T screen = Object.FindObjectOfType<T>();
		return screen != null && screen.gameObject.activeInHierarchy ? screen : null;
	}

	// Turns the bubble's page while it still shows its first one
	private void PassFirstPage(UIScreen aBubble, UILabel aText, string aFirstPage)
	{
		// The page is turned only while the first page still shows, so a page the earlier tap
		// already turned is not turned twice
		if (aText.text == aFirstPage)
		{
			m_Game.TapButton(aBubble, "Button");
			PlayerLoop.RunFrames(10);
		}
	}

	// The face selector's play: the player's progression moves to the face, the world turns to
	// it and the game plays it
	private void PlayFace(int aFace)
	{
		MonoSingleton<LevelManager>.Instance.SetPlayerProgression(new PlayerProgression(aFace, 1));
		MonoSingleton<WorldManager>.Instance.StartRotateFromHereToFace(aFace);
		MonoSingleton<GameManager>.Instance.UnPauseAll();
		MonoSingleton<GameManager>.Instance.OnClickPlay();
	}

	[Fact]
	public void TheFirstMobTapIsTaughtAndTheStepEndsWhenThePlayerTapsThenNeverComesBack()
	{
		m_Game.Play();
		FTUETapFirstMob step = MonoSingleton<FTUEManager>.Instance.m_TapFirstMob;
		Assert.False(step.IsComplete);

		// A few seconds after the first mobs run, a finger shows how to tap one (the step times its
		// delay with the clock: the frames run at the game's pace meanwhile, the mobs still on the face)
		m_Game.RunUntil(() =>
		{
			// Each frame sleeps for one frame time, so the wall clock keeps pace with the frames.
			// Without it the frames outrun the clock and the step's delay takes far more frames
			System.Threading.Thread.Sleep((int)(PlayerLoop.FrameTime * 1000));
			return ShownFinger() != null;
		});
		Assert.False(step.IsComplete);

		TapMobsUntil(() => step.IsComplete);
		// Five frames for the finger to go
		PlayerLoop.RunFrames(5);
		Assert.Null(ShownFinger());

		// The player comes back and plays the first face again
		m_Game.Restart();
		m_Game.UntilMainScreen();
		step = MonoSingleton<FTUEManager>.Instance.m_TapFirstMob;
		Assert.True(step.IsComplete);
		// The step is saved as complete, so playing again must not bring the finger back
		m_Game.TapButton(Shown<MainScreen>(), "PlayOverlay/PlayButton");
		m_Game.UntilMobsRun();
		// The finger would show a few seconds after the first mobs run
		m_Game.RunFor(5);
		Assert.Null(ShownFinger());
	}

	[Fact]
	public void TheFirstPlanetsFaceStepsStartOnTheirFaceWaitForThePlayerAndEnd()
	{
		FTUEManager ftue;

		// Face 1: the step ends with the first mob the player kills
		m_Game.Play();
		ftue = MonoSingleton<FTUEManager>.Instance;
		Assert.False(ftue.m_Planet1Face1Wave1FTUE.IsComplete);
		TapMobsUntil(() => ftue.m_Planet1Face1Wave1FTUE.IsComplete);
		// Taps on until the new objective screen shows, before the restart
		TapMobsUntil(() => Object.FindObjectOfType<NewObjectiveScreen>() != null);

		// Face 2, first wave: a bubble greets the player, asks for a name, then thanks by name
		m_Game.Restart();
		m_Game.UntilMainScreen();
		ftue = MonoSingleton<FTUEManager>.Instance;
		Assert.True(ftue.m_Planet1Face1Wave1FTUE.IsComplete);
		Assert.False(ftue.m_Planet1Face2Wave1FTUE.IsComplete);
		PlayFace(2);
		m_Game.RunUntil(() => Shown<BubbleTextScreen>() != null);
		PlayerLoop.RunFrames(10);
		BubbleTextScreen bubble = Shown<BubbleTextScreen>();
		Assert.True(ftue.HasActiveFtue);
		Assert.Equal("Here come more mobs!", bubble.m_Text.text);
		m_Game.TapButton(bubble, "Button");
		Assert.True(bubble.m_ContentName.gameObject.activeInHierarchy);
		m_Game.TapButton(bubble, "NameUIInput");
		Input.SetInputString("Bob");
		PlayerLoop.Frame();
		m_Game.TapButton(bubble, "NameButton");
		// Waits for a bubble other than the first, which may still be shown
		m_Game.RunUntil(() => Shown<BubbleTextScreen>() != null && Shown<BubbleTextScreen>() != bubble);
		PlayerLoop.RunFrames(10);
		bubble = Shown<BubbleTextScreen>();
		Assert.Equal("Well done, Bob!", bubble.m_Text.text);
		Assert.True(ftue.m_Planet1Face2Wave1FTUE.IsComplete);
		m_Game.TapButton(bubble, "Button");
		m_Game.RunUntil(() => !ftue.HasActiveFtue);
		Assert.False(MonoSingleton<GameManager>.Instance.IsGamePaused);

		// Face 2, a third of the wave killed: bubbles show what monsters do and point at the upgrade
		m_Game.UntilMobsRun();
		Assert.False(ftue.m_Planet1Face2Wave2FTUE.IsComplete);
		TapMobsUntil(() => Shown<BubbleTextImageScreen>() != null);
		PlayerLoop.RunFrames(10);
		BubbleTextImageScreen imageBubble = Shown<BubbleTextImageScreen>();
		Assert.True(MonoSingleton<GameManager>.Instance.IsGamePaused);
		// The tap that killed the mob may already have turned the bubble's first page
		PassFirstPage(imageBubble, imageBubble.m_Text, "You have enough juice for a monster.");
		Assert.Equal("Monsters squash mobs for you.", imageBubble.m_Text.text);
		m_Game.TapButton(imageBubble, "Button");
		m_Game.RunUntil(() => Shown<BubbleTextScreen>() != null);
		PlayerLoop.RunFrames(10);
		Assert.Equal("Open the upgrades and buy it.", Shown<BubbleTextScreen>().m_Text.text);
		Assert.NotNull(ShownFinger());
		// The finger points at the quick upgrade of the finger: the player opens it and buys
		GameUI gameUI = MonoSingleton<GameManager>.Instance.m_GameUI;
		// Read before the taps, so each tap's effect on the level can be compared
		int fingerLevel = MonoSingleton<UpgradeManager>.Instance.GetObjectLevel(ECurveId.FINGER);
		// The quick upgrade's panel, still closed, takes no tap
		m_Game.TapButton(gameUI, "QuickUpgrade/FingerWidget/Panel/UpgradeButton");
		Assert.Equal(fingerLevel, MonoSingleton<UpgradeManager>.Instance.GetObjectLevel(ECurveId.FINGER));
		m_Game.TapButton(gameUI, "QuickUpgrade/FingerWidget/ShowButton");
		m_Game.TapButton(gameUI, "QuickUpgrade/FingerWidget/Panel/UpgradeButton");
		Assert.Equal(fingerLevel + 1, MonoSingleton<UpgradeManager>.Instance.GetObjectLevel(ECurveId.FINGER));
		Assert.True(ftue.m_Planet1Face2Wave2FTUE.IsComplete);
		PlayerLoop.RunFrames(5);
		Assert.Null(ShownFinger());
		Assert.False(MonoSingleton<GameManager>.Instance.IsGamePaused);
		// No error logged during the whole step
		Assert.Empty(m_Game.Errors);

		// Face 3: the step ends as its wave starts
		m_Game.Restart();
		m_Game.UntilMainScreen();
		ftue = MonoSingleton<FTUEManager>.Instance;
		Assert.False(ftue.m_Planet1Face3FTUE.IsComplete);
		PlayFace(3);
		m_Game.UntilMobsRun();
		Assert.True(ftue.m_Planet1Face3FTUE.IsComplete);
		// The face 2 step stays complete across the restart
		Assert.True(ftue.m_Planet1Face2Wave2FTUE.IsComplete);

		// Face 4: four pages of advice, then the step ends
		m_Game.Restart();
		m_Game.UntilMainScreen();
		ftue = MonoSingleton<FTUEManager>.Instance;
		Assert.False(ftue.m_Planet1Face4FTUE.IsComplete);
		PlayFace(4);
		m_Game.RunUntil(() => Shown<BubbleTextScreen>() != null);
		PlayerLoop.RunFrames(10);
		bubble = Shown<BubbleTextScreen>();
		Assert.Equal("Your finger grows stronger with upgrades.", bubble.m_Text.text);
		// The step is not complete before any of the four taps; it ends only after the fourth
		for (int page = 0; page < 4; ++page)
		{
			Assert.False(ftue.m_Planet1Face4FTUE.IsComplete);
			m_Game.TapButton(bubble, "Button");
			PlayerLoop.RunFrames(10);
		}
		m_Game.RunUntil(() => ftue.m_Planet1Face4FTUE.IsComplete && !ftue.HasActiveFtue);
	}

	[Fact]
	public void TheBossStepShowsTheBossThenPointsAtItUntilThePlayerHurtsIt()
	{
		m_Game.UntilMainScreen();
		FTUEPlanet1Boss step = MonoSingleton<FTUEManager>.Instance.m_BossFTUE;
		MonoSingleton<PlayerProfile>.Instance.ChangePlayerName("Bob", true);

		// The face selector's boss button plays the planet's boss
		MonoSingleton<LevelManager>.Instance.SetPlayerProgression(new PlayerProgression(6, 1, true));
		MonoSingleton<WorldManager>.Instance.StartRotateFromHereToFace(6);
		MonoSingleton<GameManager>.Instance.UnPauseAll();
		MonoSingleton<GameManager>.Instance.OnClickPlay();
		m_Game.RunUntil(() => Shown<BubbleTextImageScreen>() != null);
		PlayerLoop.RunFrames(10);
		BubbleTextImageScreen imageBubble = Shown<BubbleTextImageScreen>();
		Assert.Equal("Tap it as fast as you can.", imageBubble.m_Text.text);
		Assert.True(MonoSingleton<GameManager>.Instance.IsGamePaused);
		m_Game.TapButton(imageBubble, "Button");
		PlayerLoop.RunFrames(10);
		Assert.Equal("Here comes the boss!", imageBubble.m_Text.text);
		m_Game.TapButton(imageBubble, "Button");
		m_Game.RunUntil(() => Shown<BubbleTextScreen>() != null);
		PlayerLoop.RunFrames(10);
		Assert.Equal("Beat it before the time runs out!", Shown<BubbleTextScreen>().m_Text.text);
		m_Game.TapButton(Shown<BubbleTextScreen>(), "Button");
		m_Game.RunUntil(() => ShownFinger() != null);
		Assert.False(MonoSingleton<GameManager>.Instance.IsGamePaused);
		Assert.False(step.IsComplete);

		// The player taps the boss
		m_Game.RunUntil(() =>
		{
			BossMonster boss = MonoSingleton<InterractiveObjectManager>.Instance.GetActiveBossMonster();
			if (boss != null)
			{
				m_Game.Tap(boss.transform.position);
			}
			return step.IsComplete;
		});
		PlayerLoop.RunFrames(5);
		Assert.Null(ShownFinger());
		// When the step is done, the boss has lost at least a quarter of its health
		Assert.True(MonoSingleton<InterractiveObjectManager>.Instance.GetActiveBossMonster().GetNormalizedHP() <= 0.75f);
	}

	[Fact]
	public void TheEatingMonstersFingerShowsAfterTheFlameThrowersAndEndsOnATap()
	{
		// Planet 1's third face with the flame thrower: its wave brings the flame thrower, whose
		// finger shows first, and the eating monster
		m_Game.UntilMainScreen();
		MonoSingleton<PlayerProfile>.Instance.ChangePlayerName("Bob", true);
		MonoSingleton<LevelManager>.Instance.SetPlayerProgression(new PlayerProgression(3, 1));
		// Unlocked before the play, so the wave brings the flame thrower's finger first
		MonoSingleton<UpgradeManager>.Instance.UnlockUpgrade(ECurveId.FLAME_THROWER, true);
		m_Game.TapButton(Shown<MainScreen>(), "PlayOverlay/PlayButton");
		ReadStillframe();
		m_Game.RunUntil(() => ShownFinger() != null);

		// Played again, the wave shows the finger on the eating monster, which the player taps
		m_Game.Restart();
		m_Game.UntilMainScreen();
		m_Game.TapButton(Shown<MainScreen>(), "PlayOverlay/PlayButton");
		EatingMonster eater = null;
		// The assignment inside the condition keeps the eating monster found in the same check
		// that saw the finger
		m_Game.RunUntil(() => ShownFinger() != null && (eater = MonoSingleton<InterractiveObjectManager>.Instance.GetInterractiveObjectCopy().OfType<EatingMonster>().FirstOrDefault()) != null);
		FingerScreen finger = ShownFinger();
		// Two frames for the finger to move onto the monster
		PlayerLoop.RunFrames(2);
		// The monster's world position goes to the screen through the main camera, then back to
		// the world through the finger's camera. Only x and y are compared, since the two cameras'
		// depths differ
		Assert.Equal((Vector2)finger.m_ScreenCameras[0].ScreenToWorldPoint(Camera.main.WorldToScreenPoint(eater.transform.position)), (Vector2)finger.m_Finger.position);
		m_Game.Tap(eater.transform.position);
		PlayerLoop.RunFrames(5);
		Assert.Null(ShownFinger());
	}

	// The player reads the still frame that shows a new monster, page after page
	private void ReadStillframe()
	{
		m_Game.RunUntil(() => Shown<BubbleTextImageScreen>() != null);
		// Each page gets 10 frames before its tap, until the bubble is gone
		while (Shown<BubbleTextImageScreen>() != null)
		{
			PlayerLoop.RunFrames(10);
			m_Game.TapButton(Shown<BubbleTextImageScreen>(), "Button");
		}
	}

	// The player (named on face 2) has the progression saved at the face, then the game opens
	// there and plays
	private void PlayFromSave(PlayerProgression aProgression)
	{
		m_Game.UntilMainScreen();
		MonoSingleton<PlayerProfile>.Instance.ChangePlayerName("Bob", true);
		MonoSingleton<LevelManager>.Instance.SetPlayerProgression(aProgression);
		// The restart makes the game open at the progression just set
		m_Game.Restart();
		m_Game.UntilMainScreen();
		MonoSingleton<GameManager>.Instance.OnClickPlay();
	}

	// A power-up's step at the wave's start: its bubble's pages (a finger on the power-up in the
	// HUD), then the upgrade screen opens on the power-ups, a finger on the power-up's unlock,
	// which the juice given pays for
	private void ReadPowerupStep(FTUEShopTuto aStep, ECurveId aPowerup, string aTitle, params string[] aPages)
	{
		ReadStepPages(aStep, () => ShownFinger() != null, aPages);
		UpgradeScreen screen = MonoSingleton<GameManager>.Instance.m_UpgradeScreen;
		m_Game.RunUntil(() => screen.IsPanelOpen && screen.CurrentScrollList.Children.Any(aChild => aChild.m_Model is UpgradeScreenPowerupContent entry && entry.m_Title.text == aTitle));
		Assert.Equal(UpgradeScreen.UpgradeSection.PowerUps, screen.CurrentUpgradeSectionEnum);
		Assert.NotNull(ShownFinger());
		Assert.True(MonoSingleton<UpgradeManager>.Instance.CanUnlockUpgrade(aPowerup));
	}

	// The face selector's button during the wave: the selector opens with a step's bubble, whose
	// pages the player reads, then the step ends and the selector stays for the player's choice
	private void ReadFaceSelectorStep(FTUE aStep, params string[] aPages)
	{
		Assert.False(aStep.IsComplete);
		MonoSingleton<GameManager>.Instance.OnFaceSelectorButton();
		ReadStepPages(aStep, () => Shown<FaceSelectorPopup>() != null, aPages);
		Assert.NotNull(Shown<FaceSelectorPopup>());
	}

	// A step's bubble, shown with what aShownWith tells: the player reads its pages, turning each
	// with the bubble's button while the step goes on, and the step ends after the last
	private void ReadStepPages(FTUE aStep, System.Func<bool> aShownWith, string[] aPages)
	{
		m_Game.RunUntil(() => Shown<BubbleTextScreen>() != null);
		BubbleTextScreen bubble = Shown<BubbleTextScreen>();
		Assert.True(aShownWith());
		foreach (string page in aPages)
		{
			PlayerLoop.RunFrames(10);
			Assert.Equal(page, bubble.m_Text.text);
			Assert.False(aStep.IsComplete);
			m_Game.TapButton(bubble, "Button");
		}
		// Waits for the step to be complete and for no step to be active, so the next step does
		// not start while this one is still on
		m_Game.RunUntil(() => aStep.IsComplete && !MonoSingleton<FTUEManager>.Instance.HasActiveFtue);
	}

	[Fact]
	public void TheFaceSelectorStepsTellOfTheFacesFromPlanet2sFifthFaceAndOfTheBlockedBossOnItsLast()
	{
		PlayFromSave(new PlayerProgression(FTUEFaceSelector.FACE_NUMBER, FTUEFaceSelector.PLANET_NUMBER));
		m_Game.UntilMobsRun();
		ReadFaceSelectorStep(MonoSingleton<FTUEManager>.Instance.m_FaceSelectorFTUE, "Pick a face of the planet to play.", "Play a face again to earn more stars.");

		PlayFromSave(new PlayerProgression(FTUEPlanetBossBlocked.FACE_NUMBER, FTUEPlanetBossBlocked.PLANET_NUMBER));
		m_Game.UntilMobsRun();
		ReadFaceSelectorStep(MonoSingleton<FTUEManager>.Instance.m_BossBlockedFTUE, "The boss of this planet guards the way.", "Earn stars on every face to face the boss.");
	}

	[Fact]
	public void ThePowerupStepsStartAtTheWaveOnceTheirFaceIsOpenThenOpenThePowerupsAndEnd()
	{
		FTUEManager ftue;

		// The stars of planet 1's last face open face 7, where the finger power-up unlocks; the
		// face's new monster is shown first
		m_Game.UntilMainScreen();
		MonoSingleton<StarManager>.Instance.SetStars(new PlayerProgression(6, 1), 1);
		PlayFromSave(new PlayerProgression(5, 1));
		ReadStillframe();
		ftue = MonoSingleton<FTUEManager>.Instance;
		ReadPowerupStep(ftue.m_IntroFingerPowerupFTUE, ECurveId.FINGER_POWERUP, "Finger Frenzy", "A new power-up is ready!", "Tap it to make your finger stronger for a while.");
		Assert.False(ftue.m_IntroMonsterPowerupFTUE.IsComplete);

		// Face 13 opens the monster power-up
		MonoSingleton<StarManager>.Instance.SetStars(new PlayerProgression(12), 1);
		PlayFromSave(new PlayerProgression(5, 1));
		ftue = MonoSingleton<FTUEManager>.Instance;
		ReadPowerupStep(ftue.m_IntroMonsterPowerupFTUE, ECurveId.MONSTER_POWERUP, "Monster Rage", "Monster Rage is ready: your monsters hit harder for a while!");
		Assert.False(ftue.m_IntroArmageddonPowerupFTUE.IsComplete);

		// Face 19 opens Armageddon
		MonoSingleton<StarManager>.Instance.SetStars(new PlayerProgression(18), 1);
		PlayFromSave(new PlayerProgression(5, 1));
		ftue = MonoSingleton<FTUEManager>.Instance;
		ReadPowerupStep(ftue.m_IntroArmageddonPowerupFTUE, ECurveId.ARMAGEDDON_POWERUP, "Armageddon", "Armageddon is ready: meteors for every mob!");
	}

	[Fact]
	public void TheDailyQuestsStepStartsWhenADailyIsFulfilledShowsTheQuestsAndEndsAfterItsPages()
	{
		PlayFromSave(new PlayerProgression(5, 1));
		m_Game.UntilMobsRun();
		FTUEDailyQuests step = MonoSingleton<FTUEManager>.Instance.m_DailyQuestFTUE;
		Assert.False(step.IsComplete);

		// The player levels the finger up three times: the daily quest of level ups is fulfilled
		QuestManager quests = MonoSingleton<QuestManager>.Instance;
		Quest levelUps = quests.m_ActiveDaily.First(aQuest => aQuest.m_QuestType == EQuestType.LEVEL_UP);
		// Juice for the level ups; the loop upgrades until the daily quest's objective is reached
		MonoSingleton<CurrencyManager>.Instance.AddJuice(new MobUnit(1, 3), CurrencyManager.JuiceSource.CHEAT);
		while (!levelUps.ReachedObjective())
		{
			MonoSingleton<UpgradeManager>.Instance.UpgradeObject(ECurveId.FINGER);
		}
		m_Game.RunUntil(() => Shown<BubbleTextScreen>() != null);
		PlayerLoop.RunFrames(10);
		BubbleTextScreen bubble = Shown<BubbleTextScreen>();
		Assert.Equal("Bob, daily quests are open!", bubble.m_Text.text);
		m_Game.TapButton(bubble, "Button");

		// The upgrade screen opens on the quests while the bubble tells more
		UpgradeScreen screen = MonoSingleton<GameManager>.Instance.m_UpgradeScreen;
		// Both must hold: the panel open and the next bubble shown
		m_Game.RunUntil(() => screen.IsPanelOpen && Shown<BubbleTextScreen>() != null);
		Assert.Equal(UpgradeScreen.UpgradeSection.Quest, screen.CurrentUpgradeSectionEnum);
		PlayerLoop.RunFrames(10);
		bubble = Shown<BubbleTextScreen>();
		Assert.Equal("Finish them for crystals and juice.", bubble.m_Text.text);
		m_Game.TapButton(bubble, "Button");
		m_Game.RunUntil(() => Shown<BubbleTextScreen>() != null);
		PlayerLoop.RunFrames(10);
		bubble = Shown<BubbleTextScreen>();
		Assert.Equal("New quests come every day.", bubble.m_Text.text);
		Assert.False(step.IsComplete);
		m_Game.TapButton(bubble, "Button");
		m_Game.RunUntil(() => step.IsComplete && !MonoSingleton<FTUEManager>.Instance.HasActiveFtue);
	}

	[Fact]
	public void ThePrestigeStepsTellOfThePrestigeTeachTheChoiceOfThePlanetThenTheArtifactsFollowOnce()
	{
		// Three times the stars that the prestige asks for: the step starts with the next face
		m_Game.UntilMainScreen();
		// Three times the requirement, so the prestige opens with stars to spare
		MonoSingleton<StarManager>.Instance.GiveStars(3 * MonoSingleton<PrestigeManager>.Instance.PrestigeStarRequirement);
		PlayFromSave(new PlayerProgression(5, 1));
		FTUEManager ftue = MonoSingleton<FTUEManager>.Instance;
		m_Game.RunUntil(() => Shown<BubbleTextScreen>() != null);
		PlayerLoop.RunFrames(10);
		BubbleTextScreen prestigeBubble = Shown<BubbleTextScreen>();
		Assert.Equal("Prestige is open: start over stronger!", prestigeBubble.m_Text.text);
		Assert.True(ftue.HasActiveFtue);
		m_Game.TapButton(prestigeBubble, "Button");
		m_Game.RunUntil(() => !ftue.HasActiveFtue);
		Assert.True(ftue.m_IntroPrestige.IsComplete);

		// The upgrade screen opens on the artefacts, where the prestige's entry is
		UpgradeScreen screen = MonoSingleton<GameManager>.Instance.m_UpgradeScreen;
		UpgradeScreenPrestigeContent prestige = null;
		// The assignment inside the condition keeps the prestige entry that the check found
		m_Game.RunUntil(() => screen.IsPanelOpen && (prestige = screen.CurrentScrollList.Children.Select(aChild => aChild.m_Model as UpgradeScreenPrestigeContent).FirstOrDefault(aEntry => aEntry != null)) != null);
		Assert.Equal(UpgradeScreen.UpgradeSection.Buff, screen.CurrentUpgradeSectionEnum);

		// The player taps the entry's prestige button where the list shows it, and confirms
		Assert.False(ftue.m_PrestigeChoiceFTUE.IsComplete);
		// The entry sits in a scroll list, so it is tapped through the list's camera
		TapListed(prestige.m_Button.transform);
		m_Game.RunUntil(() => Shown<PrestigeConfirmPopup>() != null);
		PlayerLoop.RunFrames(10);
		m_Game.TapButton(Shown<PrestigeConfirmPopup>(), "YesButton");

		// The choice screen's title is in: the king greets the player, then teaches the planet
		// and the juice as their animations come in
		PrestigeChoiceScreen choice = null;
		m_Game.RunUntil(() => (choice = Shown<PrestigeChoiceScreen>()) != null);
		PlayerLoop.RunFrames(10);
		ReadKingBubble("Welcome, Bob!");
		// The second bubble has two pages, and the first names the planet's cost in stars
		ReadKingBubble("I am the King of this planet, " + MonoSingleton<PrestigeManager>.Instance.GetPlanetCostInStar(1) + ".", "The mobs are everywhere!");
		Assert.False(ftue.m_PrestigeChoiceFTUE.IsComplete);
		ReadKingBubble("Tap them to squeeze their juice.", "Save my planet!");
		// The choice step ends only after the last page of the third bubble
		Assert.True(ftue.m_PrestigeChoiceFTUE.IsComplete);

		// The player keeps the stars for relics and prestiges, then plays again: as the waves
		// start the artifacts step shows the artefacts between its pages and ends
		choice.m_Slider.SetIndex(0, false);
		m_Game.TapButton(choice, "BuyButton");
		// Bounded at 30 frames, so the prestige must end quickly
		m_Game.RunUntil(() => !MonoSingleton<PrestigeManager>.Instance.isDoingPrestige, 30);
		// The points kept are enough to unlock an artifact, which the artifacts step needs
		Assert.True(MonoSingleton<CurrencyManager>.Instance.PrestigePoint >= MonoSingleton<BuffManager>.Instance.GetUnlockBuffPrice());
		PlayFromSave(new PlayerProgression(1, 1));
		ftue = MonoSingleton<FTUEManager>.Instance;
		m_Game.RunUntil(() => Shown<BubbleTextScreen>() != null);
		PlayerLoop.RunFrames(10);
		BubbleTextScreen bubble = Shown<BubbleTextScreen>();
		Assert.Equal("Open the upgrades to see your artifacts.", bubble.m_Text.text);
		Assert.True(ftue.HasActiveFtue);
		m_Game.TapButton(bubble, "Button");
		screen = MonoSingleton<GameManager>.Instance.m_UpgradeScreen;
		m_Game.RunUntil(() => screen.IsPanelOpen && Shown<BubbleTextScreen>() != null);
		Assert.Equal(UpgradeScreen.UpgradeSection.Buff, screen.CurrentUpgradeSectionEnum);
		PlayerLoop.RunFrames(10);
		bubble = Shown<BubbleTextScreen>();
		Assert.Equal("Artifacts make you stronger for good, even after a prestige.", bubble.m_Text.text);
		m_Game.TapButton(bubble, "Button");
		PlayerLoop.RunFrames(10);
		Assert.Equal("Spend your prestige points on artifacts.", bubble.m_Text.text);
		Assert.True(ftue.HasActiveFtue);
		m_Game.TapButton(bubble, "Button");
		m_Game.RunUntil(() => !ftue.HasActiveFtue);

		// The player comes back: the waves start without the step
		PlayFromSave(new PlayerProgression(1, 1));
		m_Game.UntilMobsRun();
		m_Game.RunFrames(30);
		Assert.Null(Shown<BubbleTextScreen>());
	}

	// The king's bubble shows its pages one after the other, the player taps through them (the
	// bubble's button covers the screen: the tap lands above the middle, off the choice screen's
	// slider and the game UI's buttons)
	private void ReadKingBubble(params string[] aPages)
	{
		m_Game.RunUntil(() => Shown<BubbleKingTextScreen>() != null);
		BubbleKingTextScreen bubble = Shown<BubbleKingTextScreen>();
		foreach (string page in aPages)
		{
			PlayerLoop.RunFrames(10);
			Assert.Equal(page, bubble.m_Text.text);
			Input.SetMousePosition(new Vector3(450, 1360, 0));
			Input.SetMouseButton(0, true);
			PlayerLoop.RunFrames(2);
			Input.SetMouseButton(0, false);
			PlayerLoop.RunFrames(2);
		}
		// Unity's == reports a destroyed object as null, so this waits for the bubble to be
		// destroyed
		m_Game.RunUntil(() => bubble == null);
	}

	[Fact]
	public void TheFrenzyBarStepStartsWhenTheBarIsFullThenPointsAtItsButtonUntilThePlayerStartsTheFrenzy()
	{
		// Planet 2's second face, where the frenzy bar fills
		PlayFromSave(new PlayerProgression(2, 2));
		m_Game.UntilMobsRun();
		FTUEFrenzyBar step = MonoSingleton<FTUEManager>.Instance.m_FrenzyBar;
		FrenzyManager frenzy = MonoSingleton<FrenzyManager>.Instance;
		TapMobsUntil(() => frenzy.CanActivateFrenzy());
		m_Game.RunUntil(() => Shown<BubbleTextScreen>() != null);
		PlayerLoop.RunFrames(10);
		BubbleTextScreen bubble = Shown<BubbleTextScreen>();
		Assert.True(MonoSingleton<GameManager>.Instance.IsGamePaused);
		// The tap that filled the bar may already have turned the bubble's first page
		PassFirstPage(bubble, bubble.m_Text, "Every mob you squash fills the frenzy bar.");
		Assert.Equal("When it is full, the frenzy makes the mobs give more juice.", bubble.m_Text.text);
		m_Game.TapButton(bubble, "Button");

		// A finger points at the frenzy button, the only one that answers
		FrenzyHUD hud = MonoSingleton<GameManager>.Instance.m_GameUI.m_FrenzyHUD;
		m_Game.RunUntil(() => ShownFinger() != null && Shown<BubbleTextScreen>() != null);
		PlayerLoop.RunFrames(10);
		Assert.Equal("The frenzy bar is full! Tap it!", Shown<BubbleTextScreen>().m_Text.text);
		// While the finger shows, the frenzy button is the only clickable one; after the step it
		// is cleared back to null
		Assert.Same(hud.m_FrenzyButton, UIButtonMob.m_OnlyClickableButton);
		Assert.False(step.IsComplete);

		// The player taps the frenzy button: the frenzy starts and the step ends
		m_Game.TapButton(MonoSingleton<GameManager>.Instance.m_GameUI, "FrenzyHUD/FrenzyButton");
		Assert.True(frenzy.IsFrenzyActive);
		Assert.True(step.IsComplete);
		// The frenzy doubles the juice
		Assert.Equal(2f, frenzy.JuiceMultiplier);
		m_Game.RunUntil(() => ShownFinger() == null && Shown<BubbleTextScreen>() == null && !MonoSingleton<FTUEManager>.Instance.HasActiveFtue);
		Assert.False(MonoSingleton<GameManager>.Instance.IsGamePaused);
		Assert.Null(UIButtonMob.m_OnlyClickableButton);
		// The frenzy doubles the mobs' juice while the bar drains
		Assert.True(hud.m_FrenzyBar.value > 0f && hud.m_FrenzyBar.value < 1f);
	}

	[Fact]
	public void TheShopHelpStartsWhenAPlanetBossAfterTheFirstFleesThenTheGameGoesOn()
	{
		// Planet 2's boss, which the player lets flee
		PlayFromSave(new PlayerProgression(6, 2, true));
		FTUEManager ftue = MonoSingleton<FTUEManager>.Instance;
		// The wait for the shop's bubble is bounded at 60 frames
		m_Game.RunUntil(() => Shown<BubbleTextScreen>() != null, 60);
		PlayerLoop.RunFrames(10);
		BubbleTextScreen bubble = Shown<BubbleTextScreen>();
		Assert.Equal("Get crystals and boosts in the shop.", bubble.m_Text.text);
		Assert.True(ftue.HasActiveFtue);
		Assert.True(MonoSingleton<GameManager>.Instance.IsGamePaused);
		m_Game.TapButton(bubble, "Button");
		m_Game.RunUntil(() => !ftue.HasActiveFtue && !MonoSingleton<GameManager>.Instance.IsGamePaused);
	}
}

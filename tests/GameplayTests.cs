// The gameplay core. From the start of the game: GameManager starts its managers in the level that
// the scene loading brings, a wave spawns mobs on the current face, taps take the mobs' juice and
// killing a wave's mobs completes the face's objective. Then the rules that need no level: the
// curves' values per level (formulas and configs).
using System.Collections.Generic;
using System.Linq;
using FrimaEngine;
using UnityEngine;
using Xunit;

public class GameplayLoopTests : EngineTest
{
	private readonly GameplayScene m_Scene;

	public GameplayLoopTests()
	{
		m_Scene = new GameplayScene();
	}

	public override void Dispose()
	{
		// Disposed in reverse order of construction: the scene before the base.
		m_Scene.Dispose();
		base.Dispose();
	}

	private static MobUnit MobJuiceOnThisFace
	{
		// Read at each use, so it follows the face level in force when it is read.
		get { return FormulaManager.Instance.GetMobUnitValue(ECurveId.MOB, ECurveProperty.JUICE, LevelManager.Instance.FaceLevel); }
	}

	[Fact]
	public void GameManagerStartsItsManagersInTheLoadedLevel()
	{
		Assert.True(GameManager.Instance.Initialized);
		Assert.Equal("Planet1", GameManager.Instance.gameObject.transform.root.name);
		Assert.True(GridManager.Instance.Initialized && FlowMapManager.Instance.Initialized && AnimationManager.Instance.Initialized);
		Assert.True(GameFeedbackManager.Instance.Initialized && MobManager.Instance.Initialized && WorldManager.Instance.Initialized);
		Assert.True(InterractiveObjectManager.Instance.Initialized && ObjectiveManager.Instance.Initialized && SpawnManager.Instance.Initialized);
		Assert.True(FXManager.Instance.Initialized && VibrateManager.Instance.Initialized && WeatherManager.Instance.Initialized);
		Assert.True(FrenzyManager.Instance.Initialized && FairyManager.Instance.Initialized && CrowdSFXManager.Instance.Initialized);
		Assert.True(ApplicationVersionUpgradeManager.Instance.Initialized && CameraManager.Instance.Initialized);
		Assert.True(GameManager.Instance.IsInMainScreen());
		Assert.Equal(1, WorldManager.Instance.CurrentWorldFaceId);
		// Only logs whose text holds "Exception" fail this test; other errors are allowed.
		Assert.Empty(m_Scene.Errors.Where(e => e.Contains("Exception")));
	}

	[Fact]
	public void AWaveSpawnsItsMobsAtItsSpawnPointOnTheCurrentFace()
	{
		m_Scene.Play();
		PlayerLoop.RunFrames(60);

		Assert.Equal("FingerWave1", SpawnManager.Instance.CurrentWaveConfig.name);
		List<Mob> mobs = MobManager.Instance.GetAllMobs();
		// Sixty frames after the mobs walk, the count still equals one tick of the first wave's
		// first packet.
		Assert.Equal(SpawnManager.Instance.CurrentWaveConfig.m_Waves[0].m_WavePacket[0].m_SpawnXMobPerTick, mobs.Count);
		// Single throws unless the level holds exactly one spawn object.
		Vector3 spawn = InterractiveObjectManager.Instance.GetInterractiveObjectByType(EInterractiveObject.SPAWN_OBJ).Single().transform.position;
		foreach (Mob mob in mobs)
		{
			Assert.Same(WorldManager.Instance.m_WorldCube.transform, mob.transform.parent);
			Assert.True(Vector3.Distance(spawn, mob.m_Position) < 20.0f);
			Assert.Equal(MobJuiceOnThisFace, mob.TotalJuice);
		}
		Assert.Equal(SpawnManager.Instance.MobsInWave(), ObjectiveManager.Instance.TotalMobsInCurrentWave);
	}

	[Fact]
	public void ATapOnAMobKillsItAndPaysItsJuice()
	{
		m_Scene.Play();
		// Waits for 5 mobs that all walk, so the tap does not fall on a mob still spawning.
		PlayerLoop.RunUntil(() => MobManager.Instance.GetMobCount() == 5 && MobManager.Instance.GetAllMobs().TrueForAll(aMob => !aMob.IsSpawningOrUnspawning()), 300);
		Mob mob = MobManager.Instance.GetAllMobs()[0];
		int mobsBefore = MobManager.Instance.GetMobCount();
		MobUnit juiceBefore = CurrencyManager.Instance.JuiceQuantity;

		m_Scene.Tap(mob.m_Position);

		Assert.False(mob.Registered);
		int killed = mobsBefore - MobManager.Instance.GetMobCount();
		// The check allows one tap to kill more than one mob.
		Assert.True(killed >= 1);
		// Each kill pays the face's mob juice, compared as doubles to three places; two kills at
		// 10 juice each add 20.
		Assert.Equal((double)(juiceBefore + MobJuiceOnThisFace * killed), (double)CurrencyManager.Instance.JuiceQuantity, 3);
	}

	[Fact]
	public void KillingAllTheWaveMobsCompletesTheFaceWithThreeStarsThatTheObjectiveScreenShows()
	{
		m_Scene.Play();

		m_Scene.TapMobsUntil(() => ObjectiveManager.Instance.Completed);

		Assert.Equal(1, ObjectiveManager.Instance.NbWavesDone);
		Assert.Equal(3, StarManager.Instance.GetStarsAt(1));
		PlayerLoop.RunUntil(() => UnityEngine.Object.FindObjectOfType<NewObjectiveScreen>() != null, 600);
		NewObjectiveScreen objective = UnityEngine.Object.FindObjectOfType<NewObjectiveScreen>();
		// Ninety frames let the screen's star animations reach their active state before the
		// labels and stars are read.
		PlayerLoop.RunFrames(90);

		// The objective screen shows the face completed with its three stars won, and the planet's stars
		Assert.Equal(LocManager.Instance.GetString("POPUP", "POPUP_OBJECTIVE_FACE_NO", "1"), objective.m_FaceNo.text);
		// Three stars won out of six faces with three each: 3 / 18.
		Assert.Equal("3 / 18", objective.m_PlanetCompletionLabel.text);
		Assert.True(objective.m_CompletedLabel.gameObject.activeInHierarchy);
		Assert.Equal(LocManager.Instance.GetString("POPUP", "POPUP_FEEDBACK_PERFECT"), objective.m_CompletedLabel.text);
		Assert.All(objective.m_StarsAnimators, aStar => Assert.Equal(Animator.StringToHash("UI_anim_Star_Active"), aStar.CurrentStateHash));
		Assert.True(objective.m_NextBtn.gameObject.activeSelf);
		Assert.False(objective.m_ResumeBtn.gameObject.activeSelf);
	}

	[Fact]
	public void MobsLeftAloneWalkIntoTheHoleAndFleeSoTheFaceEndsWithoutStars()
	{
		m_Scene.Play();
		int fled = 0;
		// Nothing is tapped here, so each finished mob is one that fled.
		MobManager.Instance.MobFinished.Register(aMob => ++fled, MobManager.Instance);

		PlayerLoop.RunUntil(() => ObjectiveManager.Instance.Completed, 3600);

		Assert.Equal(SpawnManager.Instance.MobsInWave(), fled);
		Assert.Equal(0, ObjectiveManager.Instance.NbOfStars);
		Assert.Equal(0, StarManager.Instance.GetStarsAt(1));
		Assert.Equal(0.0, (double)CurrencyManager.Instance.JuiceQuantity);
	}

	[Fact]
	public void NextOnTheObjectiveScreenTurnsTheWorldToTheNextFaceAndItsWaves()
	{
		m_Scene.Play();
		m_Scene.TapMobsUntil(() => UnityEngine.Object.FindObjectOfType<NewObjectiveScreen>() != null);

		NewObjectiveScreen objective = UnityEngine.Object.FindObjectOfType<NewObjectiveScreen>();
		PlayerLoop.RunFrames(30);
		Assert.True(objective.m_NextBtn.gameObject.activeSelf);
		m_Scene.TapButton(objective, "NextBtn");
		// Waits for the turn to start first; waiting only for it to end would pass at once, before
		// the turn begins.
		PlayerLoop.RunUntil(() => WorldManager.Instance.IsRotating, 60);
		PlayerLoop.RunUntil(() => !WorldManager.Instance.IsRotating, 600);

		Assert.Equal(2, WorldManager.Instance.CurrentWorldFaceId);
		// Face 2 on planet 1; the third argument is false here and true during the boss wave.
		Assert.Equal(new PlayerProgression(2, 1, false), LevelManager.Instance.PlayerProgression);
		// Within 0.1 degree of face 2's rotation, so the turn ended on that face.
		Assert.True(Quaternion.Angle(WorldManager.Instance.GetWorldFaceById(2).m_Rotation, WorldManager.Instance.m_WorldCube.transform.rotation) < 0.1f);
		m_Scene.UntilMobsWalk();
		Assert.Equal("FingerWave2", SpawnManager.Instance.CurrentWaveConfig.name);
	}

	[Fact]
	public void AWaveWhoseMobsAreAllDeadEndsAndTheNextOneSpawns()
	{
		m_Scene.Play();
		List<WaveDef> waves = SpawnManager.Instance.CurrentWaveConfig.m_Waves;
		// A wave's mobs are, per packet, the mobs per tick times the ticks: packets of 2 × 3 and 1
		// × 2 make 8.
		int firstWaveMobs = waves[0].m_WavePacket.Sum(aPacket => aPacket.m_SpawnXMobPerTick * aPacket.m_DoTickXTime);
		int killed = 0;
		MobManager.Instance.MobKilled.Register((aSource, aCurve) => ++killed, MobManager.Instance);

		m_Scene.TapMobsUntil(() => killed >= firstWaveMobs);
		// Killing all the first wave's mobs leaves none on the face before the next wave spawns.
		Assert.Equal(0, MobManager.Instance.GetMobCount());
		m_Scene.UntilMobsWalk();

		Assert.Equal(firstWaveMobs, killed);
		// The config holds a second wave, so the objective is still open.
		Assert.False(ObjectiveManager.Instance.Completed);
		Assert.Equal(waves[1].m_WavePacket.Sum(aPacket => aPacket.m_SpawnXMobPerTick * aPacket.m_DoTickXTime), MobManager.Instance.GetMobCount());
	}
}

// The way through the planets, as a returning player goes: the game starts on the saved progression,
// the player presses Play, picks a face or a planet in the selectors, plays it, and goes from a
// planet's last face to its boss and from the boss to the next planet.
public class PlanetProgressionTests : EngineTest
{
	private GameplayScene m_Scene;

	public PlanetProgressionTests()
	{
		m_Scene = new GameplayScene();
	}

	public override void Dispose()
	{
		m_Scene.Dispose();
		base.Dispose();
	}

	// A player who has done the first planet's faces before this one with three stars and stands on
	// this face closes the game and opens it again
	private void ComeBackOnFace(int aFace)
	{
		PlayerProfile.Instance.ChangePlayerName("Player", true);
		for (int face = 1; face < aFace; ++face)
		{
			StarManager.Instance.SetStars(new PlayerProgression(face, 1), 3);
		}
		LevelManager.Instance.SetPlayerProgression(new PlayerProgression(aFace, 1));
		// The game quits, the scene and its server are disposed and the engine restarts, so the
		// new scene starts from the stars and progression set above.
		Application.Quit();
		m_Scene.Dispose();
		Restart();
		Resources.RootPath = Resources.RootPath;
		m_Scene = new GameplayScene();
	}

	// The level selector once it has faded in over the main screen and its popups are closed
	private MainLevelSelector ShownSelector()
	{
		MainLevelSelector selector = UnityEngine.Object.FindObjectOfType<MainLevelSelector>();
		Assert.True(PlayerLoop.RunUntil(() =>
		{
			m_Scene.ClosePopups();
			selector = UnityEngine.Object.FindObjectOfType<MainLevelSelector>();
			// The selector counts as shown only when active, over the main screen, with no popup,
			// no turn of the world and its fade done.
			return selector != null && selector.gameObject.activeInHierarchy && UnityEngine.Object.FindObjectOfType<MainScreen>() != null
				&& UnityEngine.Object.FindObjectOfType<MobsPopup>() == null && !WorldManager.Instance.IsRotating && FadedIn(selector);
		}, 900));
		return selector;
	}

	private static bool FadedIn(MainLevelSelector aSelector)
	{
		// Faded in once the private m_Animating field is null. The field is read by name: if it is
		// renamed, GetField returns null and GetValue throws.
		return typeof(MainLevelSelector).GetField("m_Animating", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(aSelector) == null;
	}

	// The player presses Play on the main screen: a player past the first face goes to the level selector
	private MainLevelSelector PressPlay()
	{
		PlayerLoop.RunUntil(() =>
		{
			m_Scene.ClosePopups();
			return UnityEngine.Object.FindObjectOfType<MobsPopup>() == null && UnityEngine.Object.FindObjectOfType<FullscreenBlocker>() == null;
		}, 300);
		m_Scene.TapButton(UnityEngine.Object.FindObjectOfType<MainScreen>(), "PlayOverlay/PlayButton");
		return ShownSelector();
	}

	[Fact]
	public void TheFaceSelectorShowsTheFacesReachedAndPlaysTheOneTapped()
	{
		ComeBackOnFace(3);
		MainLevelSelector selector = PressPlay();
		Assert.Equal(3, WorldManager.Instance.CurrentWorldFaceId);
		// Six faces, of which the three up to the saved face 3 are unlocked.
		Assert.Equal(new[] { true, true, true, false, false, false }, selector.m_FacesProgression.Select(aFace => aFace.m_UnlockedContainer.activeSelf));
		Assert.Equal(new[] { 1f, 1f, 1f }, selector.m_FacesProgression[0].m_Stars.Select(aStar => aStar.alpha));
		// A tap on the planet, the finger lifted, leaves the selector on its face
		GameplayScene.TapScreen(new Vector3(540f, 960f, 0f), 2);
		Assert.Equal(3, WorldManager.Instance.CurrentWorldFaceId);
		Assert.Empty(m_Scene.Errors);

		// A face not reached shakes the planet; a face reached turns the planet to it
		m_Scene.TapButton(selector, "FacesProgression5");
		// Face 5 is not reached, so the progression stays on face 3.
		Assert.Equal(new PlayerProgression(3, 1), LevelManager.Instance.PlayerProgression);
		m_Scene.TapButton(selector, "FacesProgression1");
		Assert.Equal(new PlayerProgression(1, 1), LevelManager.Instance.PlayerProgression);
		PlayerLoop.RunUntil(() => !WorldManager.Instance.IsRotating, 300);
		Assert.Equal(1, WorldManager.Instance.CurrentWorldFaceId);

		// Its Play plays that face: a second tap, where the main screen's Play stands, does not bring the selector back
		m_Scene.TapButton(selector, "Play2Button");
		m_Scene.TapButton(UnityEngine.Object.FindObjectOfType<MainScreen>(), "PlayOverlay/PlayButton");
		m_Scene.UntilMobsWalk();
		Assert.Null(UnityEngine.Object.FindObjectOfType<MainLevelSelector>());
		Assert.Equal("FingerWave1", SpawnManager.Instance.CurrentWaveConfig.name);
		Assert.Equal(new PlayerProgression(1, 1), LevelManager.Instance.PlayerProgression);
	}

	[Fact]
	public void TheStageButtonDuringAWaveShowsTheFacesObjectiveAndItsResumeGoesBackToTheWave()
	{
		ComeBackOnFace(3);
		m_Scene.TapButton(PressPlay(), "Play2Button");
		m_Scene.UntilMobsWalk();

		m_Scene.TapButton(GameManager.Instance.m_GameUI, "StageSprite");
		NewObjectiveScreen objective = null;
		Assert.True(PlayerLoop.RunUntil(() => (objective = UnityEngine.Object.FindObjectOfType<NewObjectiveScreen>()) != null && objective.gameObject.activeInHierarchy, 300));
		PlayerLoop.RunFrames(30);
		Assert.Equal(LocManager.Instance.GetString("POPUP", "POPUP_OBJECTIVE_FACE_NO", "3"), objective.m_FaceNo.text);
		Assert.True(objective.m_ResumeBtn.gameObject.activeSelf);

		m_Scene.TapButton(objective, objective.m_ResumeBtn.transform);
		Assert.True(PlayerLoop.RunUntil(() => !objective.gameObject.activeInHierarchy, 300));
		Assert.Equal(new PlayerProgression(3, 1), LevelManager.Instance.PlayerProgression);
		Assert.Empty(m_Scene.Errors);
	}

	[Fact]
	public void TheInGameFaceSelectorShowsTheFacesReachedAndSelectsTheOneTapped()
	{
		ComeBackOnFace(3);
		m_Scene.TapButton(PressPlay(), "Play2Button");
		m_Scene.UntilMobsWalk();

		GameManager.Instance.OnFaceSelectorButton();
		FaceSelectorPopup popup = null;
		Assert.True(PlayerLoop.RunUntil(() => (popup = UnityEngine.Object.FindObjectOfType<FaceSelectorPopup>()) != null, 300));
		PlayerLoop.RunFrames(10);
		string faceLabel = LocManager.Instance.GetString(LocSection.POPUP.ToString(), "FACE_SELECTOR_CURRENT_FACE", "3");
		Assert.Equal(faceLabel, popup.m_FaceLabel.text);
		// Faces 1 and 2 show completed; index 2, face 3, shows as next.
		Assert.Equal(new[] { true, true, false, false, false, false }, popup.m_PlanetIcons.Select(aIcon => aIcon.m_PlanetCompletedSprite.gameObject.activeSelf));
		Assert.True(popup.m_PlanetIcons[2].m_PlanetNextSprite.gameObject.activeSelf);
		Assert.Equal(new[] { true, true, true }, popup.m_PlanetIcons[0].m_CompletedStarSprites.Select(aStar => aStar.gameObject.activeSelf));

		// A face not reached stays unselected; a face reached is selected
		m_Scene.TapButton(popup, "PlanetIcons5");
		Assert.Equal(faceLabel, popup.m_FaceLabel.text);
		m_Scene.TapButton(popup, "PlanetIcons1");
		Assert.Equal(LocManager.Instance.GetString(LocSection.POPUP.ToString(), "FACE_SELECTOR_CURRENT_FACE", "1"), popup.m_FaceLabel.text);
		Assert.True(popup.m_PlanetIcons[0].m_PlanetNextSprite.gameObject.activeSelf);

		// The close button's closing animation ends the popup, and the player stays on the face
		m_Scene.TapButton(popup, "CloseButton");
		Assert.True(PlayerLoop.RunUntil(() => !popup.gameObject.activeInHierarchy, 300));
		Assert.Null(UnityEngine.Object.FindObjectOfType<FaceSelectorPopup>());
		Assert.Equal(new PlayerProgression(3, 1), LevelManager.Instance.PlayerProgression);
		Assert.Empty(m_Scene.Errors);
	}

	[Fact]
	public void TheInGameFaceSelectorPlaysTheBossUnlockThenSelectsTheFaceTapped()
	{
		// A player with the stars of the planet's six faces, enough for its boss
		StarManager.Instance.SetStars(new PlayerProgression(6, 1), 3);
		ComeBackOnFace(6);
		m_Scene.TapButton(PressPlay(), "Play2Button");
		m_Scene.UntilMobsWalk();
		Assert.True(LevelManager.Instance.IsBossAvailable(LevelManager.Instance.PlayerProgression));

		GameManager.Instance.OnFaceSelectorButton();
		FaceSelectorPopup popup = null;
		Assert.True(PlayerLoop.RunUntil(() => (popup = UnityEngine.Object.FindObjectOfType<FaceSelectorPopup>()) != null, 300));
		// The boss's unlock plays, then the faces answer the taps
		Assert.True(PlayerLoop.RunUntil(() => popup.m_BossIcon.IsPlayingAnim, 300));
		Assert.True(PlayerLoop.RunUntil(() => !popup.m_BossIcon.IsPlayingAnim, 300));
		m_Scene.TapButton(popup, "PlanetIcons1");
		Assert.Equal(LocManager.Instance.GetString(LocSection.POPUP.ToString(), "FACE_SELECTOR_CURRENT_FACE", "1"), popup.m_FaceLabel.text);
		Assert.Empty(m_Scene.Errors);
	}

	[Fact]
	public void ThePlanetsLastFaceLeadsToItsBossAndBeatingItOpensTheNextPlanetInThePlanetSelector()
	{
		ComeBackOnFace(6);
		m_Scene.TapButton(PressPlay(), "Play2Button");
		m_Scene.UntilMobsWalk();
		m_Scene.TapMobsUntil(() => UnityEngine.Object.FindObjectOfType<NewObjectiveScreen>() != null);
		NewObjectiveScreen objective = UnityEngine.Object.FindObjectOfType<NewObjectiveScreen>();
		PlayerLoop.RunFrames(30);
		Assert.False(objective.m_NextBtn.gameObject.activeSelf);
		Assert.True(objective.m_NextBossBtn.gameObject.activeSelf);

		// The boss wave brings the boss and its tutorial, whose bubbles pause the game while the player
		// reads them; then the player taps the boss to death
		m_Scene.TapButton(objective, "NextBossBtn");
		BossMonster boss = null;
		Assert.True(PlayerLoop.RunUntil(() =>
		{
			m_Scene.ClosePopups();
			boss = InterractiveObjectManager.Instance.GetActiveBossMonster();
			return boss != null;
		}, 600));
		Assert.Equal(new PlayerProgression(6, 1, true), LevelManager.Instance.PlayerProgression);
		Assert.True(PlayerLoop.RunUntil(() =>
		{
			m_Scene.ClosePopups();
			// No tap while the game is paused by a bubble or after the boss died.
			if (!boss.IsDead && !GameManager.Instance.IsGamePaused)
			{
				m_Scene.Tap(boss.transform.position);
			}
			// Beating the boss moves the player to planet 2, which ends the loop.
			return LevelManager.Instance.PlanetNumber == 2;
		}, 3000));
		Assert.True(StarManager.Instance.IsBossKilled(1));
		Assert.True(FTUEManager.Instance.m_BossFTUE.IsComplete);

		// The next planet's level loads; its level selector plays its first face
		MainLevelSelector selector = ShownSelector();
		Assert.Equal("Planet2", GameManager.Instance.transform.root.name);
		Assert.Equal(new PlayerProgression(1, 2), LevelManager.Instance.PlayerProgression);
		Assert.True(selector.m_LeftPlanetButton.activeSelf);
		Assert.False(selector.m_RightPlanetButton.activeSelf);

		// The planet selector shows both planets open and the third locked; the first one is chosen
		m_Scene.TapButton(selector, "PlanetSelectorButton");
		PlanetSelector planets = null;
		Assert.True(PlayerLoop.RunUntil(() => (planets = UnityEngine.Object.FindObjectOfType<PlanetSelector>()) != null && planets.m_ActivePlanets != null, 300));
		// Sorted by planet number and cut to the first three.
		PlanetSelectorButton[] buttons = planets.m_ActivePlanets.OrderBy(aButton => aButton.m_PlanetNo).Take(3).ToArray();
		Assert.Equal(new[] { 1, 2, 3 }, buttons.Select(aButton => aButton.m_PlanetNo));
		// Alpha 0 hides the lock on planets 1 and 2; planet 3 shows it.
		Assert.Equal(new[] { 0f, 0f, 1f }, buttons.Select(aButton => aButton.m_LockedSprite.alpha));
		m_Scene.TapButton(planets, buttons[0].transform);
		ShownSelector();
		Assert.Equal("Planet1", GameManager.Instance.transform.root.name);
		Assert.Equal(new PlayerProgression(1, 1), LevelManager.Instance.PlayerProgression);
	}
}

// The formula rules: the values of the curves per level, from FactoryFormula's formulas and the
// curve configs (Resources/Configs/Curves), as FormulaManager gives them.
public class FormulaTests : EngineTest
{
	private readonly FormulaManager m_Formulas;

	public FormulaTests()
	{
		m_Formulas = new GameObject("FormulaManager").AddComponent<FormulaManager>();
	}

	private double MobJuice(int aFaceLevel)
	{
		return (double)m_Formulas.GetMobUnitValue(ECurveId.MOB, ECurveProperty.JUICE, aFaceLevel);
	}

	[Fact]
	public void AMobHoldsTenJuiceOnTheFirstFaceThenGrowsEachFaceAndJumpsEverySixFaces()
	{
		// 10 at level 1, ×1.2 a level, with an extra ×1.6666666 from 6 to 7: level 6 is 10 × 1.2⁵
		// ≈ 24.88 and level 7 about 49.77. Level 0 goes one step below: 10 / 1.2.
		Assert.Equal(10.0, MobJuice(1), 3);
		Assert.Equal(1.2, MobJuice(2) / MobJuice(1), 3);
		Assert.Equal(1.2, MobJuice(6) / MobJuice(5), 3);
		Assert.Equal(1.2 * 1.6666666, MobJuice(7) / MobJuice(6), 3);
		Assert.Equal(10.0 / 1.2, MobJuice(0), 3);
	}

	[Fact]
	public void TheFormulaOfTheHighestStartingLevelNotAboveTheLevelHolds()
	{
		// Levels 1 and 2 start formulas of their own (100 and 500); level 3 uses level 2's, which
		// gives more than 500.
		Assert.Equal(100.0, (double)m_Formulas.GetMobUnitValue(ECurveId.OBJECTIVE, ECurveProperty.JUICE, 1), 3);
		Assert.Equal(500.0, (double)m_Formulas.GetMobUnitValue(ECurveId.OBJECTIVE, ECurveProperty.JUICE, 2), 3);
		Assert.True((double)m_Formulas.GetMobUnitValue(ECurveId.OBJECTIVE, ECurveProperty.JUICE, 3) > 500.0);
		Assert.Equal(10.0, (double)m_Formulas.GetMobUnitValue(ECurveId.FINGER, ECurveProperty.DAMAGE, 1), 3);
		Assert.Equal(1, m_Formulas.GetIntValue(ECurveId.OBJECTIVE, ECurveProperty.DURATION, 0));
	}

	[Fact]
	public void ACurveConfigInterpolatesBetweenItsLevelsAndKeepsItsEndValuesBeyondThem()
	{
		Assert.Equal(4.0f, m_Formulas.GetFloatValue(ECurveId.PROXIMITY_MINE_MONSTER, ECurveProperty.COOLDOWN, 0), 3);
		Assert.Equal(4.0f - 4.0f / 9.0f, m_Formulas.GetFloatValue(ECurveId.PROXIMITY_MINE_MONSTER, ECurveProperty.COOLDOWN, 5), 3);
		// Level 80 is past the config's last level, 50, so the end value 1.5 holds.
		Assert.Equal(1.5f, m_Formulas.GetFloatValue(ECurveId.PROXIMITY_MINE_MONSTER, ECurveProperty.COOLDOWN, 80), 3);
		// At level 5 the damage lies 4/9 of the way from 60 to 2400: 60 + 2340 × 4 / 9 = 1100.
		Assert.Equal(60.0 + (2400.0 - 60.0) * 4 / 9, (double)m_Formulas.GetMobUnitValue(ECurveId.PROXIMITY_MINE_MONSTER, ECurveProperty.DAMAGE, 5), 1);
		Assert.Equal(50, m_Formulas.GetCurveMaxLevel(ECurveId.PROXIMITY_MINE_MONSTER));
		Assert.Equal(FormulaManager.MAX_FORMULA_LEVEL, m_Formulas.GetCurveMaxLevel(ECurveId.MOB));
	}

	[Fact]
	public void ACurveHasThePropertiesOfItsFormulasAndOfItsConfig()
	{
		Assert.True(m_Formulas.HasProperty(ECurveId.FINGER, ECurveProperty.DAMAGE));
		Assert.True(m_Formulas.HasProperty(ECurveId.PROXIMITY_MINE_MONSTER, ECurveProperty.COOLDOWN));
		Assert.False(m_Formulas.HasProperty(ECurveId.FINGER, ECurveProperty.COOLDOWN));
		// A property the curve lacks reads as MobUnit.ZERO rather than throwing.
		Assert.Equal(MobUnit.ZERO, m_Formulas.GetMobUnitValue(ECurveId.FINGER, ECurveProperty.COOLDOWN, 3));
	}
}

// The state machine that the mobs' AI, the waves and the game run on: asked for the state it is in,
// it stays there (a mob that thinks it should idle keeps counting its idle time).
public class StateMachineStateTests
{
	private enum State
	{
		IDLE,
		WALK
	}

	[Fact]
	public void AskedForItsCurrentStateItStaysThereAndAskedForAnotherItLeavesThenEnters()
	{
		List<string> calls = new List<string>();
		FrimaEngine.StateMachine machine = new FrimaEngine.StateMachine();
		machine.AddState(State.IDLE, FrimaEngine.StateMachine.TypeActionState.OnEnter, () => calls.Add("enter idle"));
		machine.AddState(State.IDLE, FrimaEngine.StateMachine.TypeActionState.OnExit, () => calls.Add("exit idle"));
		machine.AddState(State.WALK, FrimaEngine.StateMachine.TypeActionState.OnEnter, () => calls.Add("enter walk"));

		machine.SetState(State.IDLE);
		// Setting the current state again calls neither its exit nor its enter.
		machine.SetState(State.IDLE);
		machine.SetState(State.WALK);

		Assert.Equal(new[] { "enter idle", "exit idle", "enter walk" }, calls);
		Assert.Equal((int)State.IDLE, machine.PreviousState);
		Assert.True(machine.CompareState(State.WALK));
	}
}

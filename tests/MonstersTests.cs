// The interactive objects, monsters and status effects, each in a wave of the shipped data, played
// from the start: the game starts as the program starts it, the player unlocks the monster whose
// wave holds the object and plays the face; SpawnManager places the wave's objects and spawns its
// mobs, and the player's taps reach the objects through InputManager.
using System;
using System.Collections.Generic;
using System.Linq;
using FrimaEngine;
using UnityEngine;
using Xunit;

/// <summary>
/// Base of the wave tests. The constructor builds a new GameplayScene for each test, and Dispose
/// tears it down after the engine test's own teardown. A test first calls PlayWaveOf or PlayBossOf,
/// then drives frames with RunFor or PlayerLoop and fingers with Press, Hold, Release and Tap. It
/// reads the outcome through Mobs, m_Kills, m_Fled and Errors.
/// </summary>
public abstract class MonsterWaveTest : EngineTest
{
	/// <summary>
	/// The scene of this test alone. Error reading, popup closing and button taps all go through
	/// it.
	/// </summary>
	private readonly GameplayScene m_Game;

	// The mobs killed, by the monster that killed them, and the mobs that went into the burrow
	protected readonly List<ECurveId> m_Kills = new List<ECurveId>();
	/// <summary>
	/// Raised by the MobFinished handler that Play registers, so it stays zero until Play has run.
	/// Tests use it both ways: the spike test asserts it is still 0, and the wall test stops once
	/// it reaches 3.
	/// </summary>
	protected int m_Fled;

	// The errors and exceptions logged since the start
	protected List<string> Errors
	{
		get { return m_Game.Errors; }
	}

	protected MonsterWaveTest()
	{
		m_Game = new GameplayScene();
	}

	/// <summary>
	/// The scene made in the constructor is disposed only after the base teardown has run, so no
	/// scene outlives its test.
	/// </summary>
	public override void Dispose()
	{
		base.Dispose();
		m_Game.Dispose();
	}

	// The player, past the first faces, unlocks the monster on the third face and plays a face of the
	// first planet: the face starts with the monster's first wave, once its mobs are out
	protected void PlayWaveOf(ECurveId aMonster, int aFace = 3)
	{
		PlayerProfile.Instance.ChangePlayerName("Player", true);
		// Progression is set to face 3 of planet 1 before the unlock, and Play replaces it with
		// aFace right after. With the default aFace of 3, the face played is the one where the
		// monster was unlocked.
		LevelManager.Instance.SetPlayerProgression(new PlayerProgression(3, 1));
		UpgradeManager.Instance.UnlockUpgrade(aMonster, true);
		Play(new PlayerProgression(aFace, 1));
		// The budget is 1500 frames. CloseTheShownPopups is called first on every frame and always
		// returns true, so it only closes popups. The run ends on an active level with at least
		// one mob out of its hole.
		Assert.True(PlayerLoop.RunUntil(() => CloseTheShownPopups() && SpawnManager.Instance.IsInActiveLevel && Mobs.Count > 0, 1500));
	}

	// The player plays a planet's boss: the boss wave brings the boss of the planet
	protected void PlayBossOf(int aPlanet)
	{
		PlayerProfile.Instance.ChangePlayerName("Player", true);
		// Face 1 of the asked planet is converted by ToBossPlanetAndFace before Play sets it.
		Play(PlayerProgression.ToBossPlanetAndFace(new PlayerProgression(1, aPlanet)));
		// Also 1500 frames. It waits for the teleport-in animations to finish and for either a
		// boss or a mega boss to be active, since the last planet brings the mega boss instead.
		Assert.True(PlayerLoop.RunUntil(() => CloseTheShownPopups() && InterractiveObjectManager.Instance.IsAllObjectTeleportAnimDone()
			&& (InterractiveObjectManager.Instance.GetActiveBossMonster() != null || InterractiveObjectManager.Instance.GetActiveMegaBossMonster() != null), 1500));
	}

	// In the upgrade screen, the player spends the juice he earned on the finger's levels
	protected static void UpgradeFinger(int aLevel)
	{
		// Each pass adds exactly the current price in juice before buying, so the purchase never
		// lacks funds. A finger already at or above aLevel is left as it is.
		while (UpgradeManager.Instance.GetObjectLevel(ECurveId.FINGER) < aLevel)
		{
			CurrencyManager.Instance.AddJuice(UpgradeManager.Instance.GetObjectUpgradePrice(ECurveId.FINGER), CurrencyManager.JuiceSource.MOB);
			UpgradeManager.Instance.UpgradeObject(ECurveId.FINGER);
		}
	}

	// Presses Play on the main screen; the monster's stillframe, shown as its first wave starts, the player closes
	private void Play(PlayerProgression aProgression)
	{
		LevelManager.Instance.SetPlayerProgression(aProgression);
		// Both handlers use MobManager.Instance as their owner. The kill list stores the killer's
		// curve id. Tests read ECurveId.NONE as a kill by no monster, as the spike and barrel
		// tests do.
		MobManager.Instance.MobKilled.Register((aSource, aKiller) => m_Kills.Add(aKiller), MobManager.Instance);
		MobManager.Instance.MobFinished.Register(aMob => ++m_Fled, MobManager.Instance);
		// The condition can never be true, so this always runs the full 30 frames and closes
		// popups on each one. The result is ignored; the frames only let the main screen settle
		// before the tap.
		PlayerLoop.RunUntil(() => CloseTheShownPopups() && false, 30);
		// Taps the PlayButton under PlayOverlay on the MainScreen found in the scene.
		m_Game.TapButton(UnityEngine.Object.FindObjectOfType<MainScreen>(), "PlayOverlay/PlayButton");
	}

	// The player taps through the bubbles and closes the popups, once they have shown a few frames
	protected bool CloseTheShownPopups()
	{
		// Returns true unconditionally so it can lead an && chain inside a RunUntil condition
		// without deciding the outcome.
		m_Game.ClosePopups();
		return true;
	}

	/// <summary>
	/// Takes the first object of type T from the manager's copied list. First throws when the wave
	/// has no such object, which fails the test right there.
	/// </summary>
	protected static T Object<T>() where T : InterractiveObject
	{
		return InterractiveObjectManager.Instance.GetInterractiveObjectCopy().OfType<T>().First();
	}

	/// <summary>
	/// Filters by the object's EInterractiveObject type before the cast. This tells apart objects
	/// that share a class, such as the three wall kinds.
	/// </summary>
	protected static T Object<T>(EInterractiveObject aType) where T : InterractiveObject
	{
		return InterractiveObjectManager.Instance.GetInterractiveObjectByType(aType).OfType<T>().First();
	}

	// The mobs out of the hole and alive
	protected static List<Mob> Mobs
	{
		// Builds a new list on every read. A test that stores the result keeps a snapshot of the
		// mobs alive at that moment, as outAtTap does.
		get { return MobManager.Instance.GetAllMobs().Where(m => !m.Dying && !m.IsSpawningOrUnspawning()).ToList(); }
	}

	protected static List<Mob> MobsWith(MobStatus aStatus)
	{
		return Mobs.Where(m => m.HasMobStatus(aStatus)).ToList();
	}

	// Runs frames for a number of seconds of game time and gives how long each mob carried the status
	// each time it lost it while alive
	protected static List<float> RunAndTimeStatus(float aSeconds, MobStatus aStatus)
	{
		HashSet<Mob> carriers;
		return RunAndTimeStatus(aSeconds, aStatus, out carriers);
	}

	/// <summary>
	/// since maps each mob currently carrying the status to the game time it was first seen with
	/// it. Each frame, dying mobs are dropped without a span, new carriers are stamped, and mobs
	/// that lost the status yield a span. For example, a mob frozen at 10.00 and free at 16.05 adds
	/// 6.05. Mobs that already carry the status on the first frame are stamped then, so their spans
	/// come out short. Carriers still holding it at the end yield no span.
	/// </summary>
	protected static List<float> RunAndTimeStatus(float aSeconds, MobStatus aStatus, out HashSet<Mob> aCarriers)
	{
		// Out parameters cannot be used inside a lambda, so the set is also held in a local that
		// the frame callback captures.
		HashSet<Mob> carriers = aCarriers = new HashSet<Mob>();
		Dictionary<Mob, float> since = new Dictionary<Mob, float>();
		List<float> spans = new List<float>();
		// A mob of the pool that comes out again is another mob
		Action<Mob> born = aMob => since.Remove(aMob);
		MobManager.Instance.MobCreated.Register(born, MobManager.Instance);
		RunFor(aSeconds, () =>
		{
			// Copied with ToList, because the dictionary cannot be changed while its keys are
			// being enumerated.
			foreach (Mob gone in since.Keys.Where(m => m.Dying).ToList())
			{
				since.Remove(gone);
			}
			foreach (Mob mob in MobManager.Instance.GetAllMobs().Where(m => !m.Dying))
			{
				bool has = mob.HasMobStatus(aStatus);
				if (has && !since.ContainsKey(mob))
				{
					carriers.Add(mob);
					since[mob] = Time.time;
				}
				else if (!has && since.ContainsKey(mob))
				{
					spans.Add(Time.time - since[mob]);
					since.Remove(mob);
				}
			}
			// Never ends early, so the whole aSeconds is sampled.
			return false;
		});
		// Removed here so the handler does not keep editing the dictionary of a finished call in
		// later frames.
		MobManager.Instance.MobCreated.Unregister(born);
		return spans;
	}

	// The grid tiles under an object's collider
	protected static List<GridTile> TilesUnder(Component aObject)
	{
		return GridManager.Instance.GetTileByObjectBounds(aObject.gameObject);
	}

	// Runs frames until the condition holds, within a number of seconds of game time
	protected static bool RunFor(float aSeconds, Func<bool> aCondition)
	{
		// The frame budget is ceil(aSeconds / FrameTime). With a FrameTime of 0.02, 3.5 s gives
		// 175 frames. A false result means the time ran out before the condition held.
		return PlayerLoop.RunUntil(aCondition, Mathf.CeilToInt(aSeconds / PlayerLoop.FrameTime));
	}

	#region Touch

	private static Vector2 ScreenPosition(Vector3 aWorld)
	{
		// The depth that WorldToScreenPoint returns in z is dropped; only the screen pixel is
		// kept.
		Vector3 screen = Camera.main.WorldToScreenPoint(aWorld);
		return new Vector2(screen.x, screen.y);
	}

	protected static void Press(Vector3 aWorld)
	{
		// Every touch in these helpers uses fingerId 0, so Press, Hold and Release describe one
		// finger.
		Input.SetTouches(new Touch { fingerId = 0, position = ScreenPosition(aWorld), phase = TouchPhase.Began });
		PlayerLoop.Frame();
	}

	protected static void Hold(Vector3 aWorld, float aSeconds)
	{
		Input.SetTouches(new Touch { fingerId = 0, position = ScreenPosition(aWorld), phase = TouchPhase.Stationary });
		// The finger jumps straight to the new point in the Stationary phase, with no Moved frame.
		// Max(1, ...) makes even a zero hold run one frame. With a FrameTime of 0.02, a 0.1 s hold
		// is 5 frames.
		PlayerLoop.RunFrames(Mathf.Max(1, Mathf.CeilToInt(aSeconds / PlayerLoop.FrameTime)));
	}

	protected static void Release(Vector3 aWorld)
	{
		// One frame with the Ended touch, then one frame with no touches at all, so the next Press
		// starts from an empty screen.
		Input.SetTouches(new Touch { fingerId = 0, position = ScreenPosition(aWorld), phase = TouchPhase.Ended });
		PlayerLoop.Frame();
		Input.SetTouches();
		PlayerLoop.Frame();
	}

	protected static void Tap(Vector3 aWorld)
	{
		// A tap takes three frames (Began, Ended, empty) and holds no Stationary frame.
		Press(aWorld);
		Release(aWorld);
	}

	#endregion
}

public class TrapAndWallTests : MonsterWaveTest
{
	[Fact]
	public void SpikesKillTheMobsThatCrossThem()
	{
		PlayWaveOf(ECurveId.SAW_MONSTER);
		// The spike tiles are read once, before the mobs start moving.
		List<GridTile> spikeTiles = TilesUnder(Object<Spikes>());

		// A kill with no monster, within 20 s and with no tap, can only come from the wave's
		// objects.
		Assert.True(RunFor(20f, () => m_Kills.Contains(ECurveId.NONE)));
		Assert.Equal(0, m_Fled);
		// At the end, no live mob may be registered on a spike tile.
		Assert.DoesNotContain(Mobs, m => spikeTiles.Contains(m.m_RegisteredGridTile));
	}

	[Fact]
	public void WallsBlockTheTilesUnderThemAndTheMobsGoRoundThemToTheBurrow()
	{
		PlayWaveOf(ECurveId.FREEZE_MONSTER);
		// Object throws unless the wave holds all three wall kinds.
		List<GridTile> wallTiles = new[] { EInterractiveObject.WALL_STRAIGHT, EInterractiveObject.WALL_STRAIGHT_SHORT, EInterractiveObject.DEFAULT_WALL }
			.SelectMany(w => TilesUnder(Object<InterractiveObject>(w))).ToList();

		Assert.All(wallTiles, t => Assert.False(t.CanWalk()));
		bool mobOnWall = false;
		// mobOnWall is sticky through |=. The run stops either when a mob is seen on a wall tile
		// or once three mobs have fled, and the next assert then tells the two apart.
		Assert.True(RunFor(30f, () => (mobOnWall |= Mobs.Any(m => wallTiles.Contains(m.m_RegisteredGridTile))) || m_Fled >= 3));
		Assert.False(mobOnWall);
	}

	[Fact]
	public void AWallMonsterTakesTheFaceThemeForEmotionAndBlocksItsTiles()
	{
		PlayWaveOf(ECurveId.ROTATING_RIFFLE_MONSTER);
		WallMonster wall = Object<WallMonster>();

		Assert.All(TilesUnder(wall), t => Assert.False(t.CanWalk()));
		// Maps each face theme to the value expected in the material's _UseTile property.
		Dictionary<EWeatherTheme, int> emotionOfTheme = new Dictionary<EWeatherTheme, int> { { EWeatherTheme.CANDY, 0 }, { EWeatherTheme.WINTER, 1 }, { EWeatherTheme.FOREST, 2 }, { EWeatherTheme.VOLCANO, 3 } };
		Assert.Equal(emotionOfTheme[WorldManager.Instance.GetCurrentWorldFace().m_WeatherTheme], wall.m_EmotionChangerTarget.material.GetInt("_UseTile"));
	}

	[Fact]
	public void ATappedToggableWallOpensAndClosesTheWallOfTheOppositeGroup()
	{
		PlayWaveOf(ECurveId.FAN_MONSTER);
		// Sorting by m_GroupName gives a fixed order. The asserts below require walls[0] to start
		// closed and walls[1] open.
		ToggableWall[] walls = InterractiveObjectManager.Instance.GetInterractiveObjectByType(EInterractiveObject.TOGGABLE_WALL).OfType<ToggableWall>().OrderBy(w => w.m_GroupName).ToArray();
		List<GridTile> tilesA = TilesUnder(walls[0]);
		List<GridTile> tilesB = TilesUnder(walls[1]);
		Assert.All(tilesA, t => Assert.False(t.CanWalk()));
		Assert.All(tilesB, t => Assert.True(t.CanWalk()));

		// A single tap on the closed wall must swap both groups: its tiles open and its renderer
		// turns off, while the other wall's tiles close.
		Tap(walls[0].transform.position);

		Assert.All(tilesA, t => Assert.True(t.CanWalk()));
		Assert.All(tilesB, t => Assert.False(t.CanWalk()));
		Assert.False(walls[0].GetComponent<Renderer>().enabled);
		Assert.True(walls[1].GetComponent<Renderer>().enabled);
	}

	[Fact]
	public void AMobOnAProximitySwitchTakesItsGateAway()
	{
		PlayWaveOf(ECurveId.PROXIMITY_MINE_MONSTER);
		ProximitySwitch plate = Object<ProximitySwitch>();
		InterractiveObject gate = Object<InterractiveObject>(EInterractiveObject.DEFAULT_WALL);
		List<GridTile> gateTiles = TilesUnder(gate);
		List<GridTile> plateTiles = TilesUnder(plate);
		Assert.All(gateTiles, t => Assert.False(t.CanWalk()));

		// Waits for a mob on any plate tile, then gives 10 more frames for the gate to be removed.
		Assert.True(RunFor(20f, () => Mobs.Any(m => plateTiles.Contains(m.m_RegisteredGridTile))));
		PlayerLoop.RunFrames(10);

		// Uses Unity's bool conversion on the object, which is false once the gate has been
		// destroyed.
		Assert.False(gate);
		Assert.All(gateTiles, t => Assert.True(t.CanWalk()));
	}

	[Fact]
	public void AMobOnTheSwitchPlateRunsTheSwitchTaskListThatTakesTheGateAway()
	{
		PlayWaveOf(ECurveId.CHAIN_MONSTER);
		InterractiveSwitch switchObject = Object<InterractiveSwitch>();
		InterractiveObject gate = Object<InterractiveObject>(EInterractiveObject.DEFAULT_WALL);
		List<GridTile> gateTiles = TilesUnder(gate);
		Assert.All(gateTiles, t => Assert.False(t.CanWalk()));

		// Nothing is tapped here; the run ends as soon as the gate object is destroyed.
		Assert.True(RunFor(20f, () => !gate));

		Assert.All(gateTiles, t => Assert.True(t.CanWalk()));
		Assert.True(RunFor(3f, () => switchObject.IsActive()));
	}
}

public class HoleAndBurrowTests : MonsterWaveTest
{
	[Fact]
	public void TheMobsComeOutOfTheHolesIdleThenSeekTheBurrowAndGoIntoIt()
	{
		PlayWaveOf(ECurveId.VACUUM_MONSTER);
		// The wave must hold exactly one SPAWN_POINT and one SPAWN_OBJ, compared after sorting by
		// enum value.
		List<SpawnPoint> holes = InterractiveObjectManager.Instance.GetInterractiveObjectCopy().OfType<SpawnPoint>().ToList();
		Assert.Equal(new[] { EInterractiveObject.SPAWN_POINT, EInterractiveObject.SPAWN_OBJ }, holes.Select(h => h.m_ObjectType).OrderBy(t => t));
		EndPoint burrow = Object<EndPoint>();
		HashSet<Mob> idlers = new HashSet<Mob>();
		bool idleEnded = false;
		HashSet<SpawnPoint> used = new HashSet<SpawnPoint>();

		Assert.True(RunFor(30f, () =>
		{
			foreach (Mob mob in MobManager.Instance.GetAllMobs().Where(m => m.IsSpawningOrUnspawning() && !m.Finished))
			{
				// A hole counts as used when a mob that is still spawning sits within its spawn
				// radius plus 2 units.
				used.UnionWith(holes.Where(h => Vector3.Distance(mob.m_Position, h.transform.position) <= h.m_RadiusSpawn + 2f));
			}
			// Computed before this frame's Normal mobs are added. A mob must therefore be seen
			// Normal on an earlier frame and later seen seeking without Normal.
			idleEnded |= idlers.Any(m => !m.Dying && !m.HasMobStatus(MobStatus.Normal) && m.HasMobStatus(MobStatus.SeekGoal));
			idlers.UnionWith(MobsWith(MobStatus.Normal));
			// Ends once a mob has reached the burrow, both holes have spawned, and some idler has
			// turned to the burrow.
			return m_Fled > 0 && used.Count == 2 && idleEnded;
		}));
		Assert.NotEmpty(MobsWith(MobStatus.SeekGoal));
		Assert.Equal(burrow, InterractiveObjectManager.Instance.GetNearestEndPoint(Mobs.First()));
	}
}

public class MonsterTests : MonsterWaveTest
{
	// Presses the monster, drags the finger to a point and holds it there a while, then lifts it
	private static void Drag(InterractiveObject aMonster, Vector3 aTo, float aHold = 0.5f)
	{
		// Pressing on the monster grabs it, and the hold at aTo turns it there before the finger
		// lifts.
		Press(aMonster.transform.position);
		Hold(aTo, aHold);
		Release(aTo);
	}

	// The mobs in front of the monster, within the angle and the range, by their distance to it
	private static Dictionary<Mob, float> InCone(InterractiveObject aMonster, float aAngle, float aRange)
	{
		Vector3 position = aMonster.transform.position;
		// aAngle is measured from forward, and a mob counts when the dot product exceeds its
		// cosine. At 30°, the cosine is 0.866, so a mob 45° off (dot 0.707) is left out. The range
		// bound is strict.
		float cone = Mathf.Cos(aAngle * Mathf.Deg2Rad);
		return Mobs.Where(m => Vector3.Distance(m.m_Position, position) < aRange && Vector3.Dot(aMonster.transform.forward, (m.m_Position - position).normalized) > cone)
			.ToDictionary(m => m, m => Vector3.Distance(m.m_Position, position));
	}

	private static Vector3 MobsCenter()
	{
		List<Mob> mobs = Mobs;
		// Plain average of the live positions. Every caller has first waited for at least three
		// mobs.
		return mobs.Aggregate(Vector3.zero, (sum, m) => sum + m.m_Position) / mobs.Count;
	}

	[Fact]
	public void ATappedSawRunsAlongItsPathAndItsBladeKillsTheMobsItCrosses()
	{
		PlayWaveOf(ECurveId.SAW_MONSTER);
		SawMonster saw = Object<SawMonster>();
		Vector3 bladeStart = saw.m_MoveOnPath.transform.position;

		// The blade must stay still for 2 s before the tap; a false RunFor means it never moved.
		Assert.False(RunFor(2f, () => saw.m_MoveOnPath.transform.position != bladeStart));
		Tap(saw.transform.position);

		Assert.True(RunFor(20f, () => m_Kills.Contains(ECurveId.SAW_MONSTER)));
		Assert.NotEqual(bladeStart, saw.m_MoveOnPath.transform.position);
	}

	[Fact]
	public void AFreezeMonsterTurnedToTheMobsFreezesAndHurtsThemAndTheFreezeEndsAfterSixSeconds()
	{
		PlayWaveOf(ECurveId.FREEZE_MONSTER, 5);
		FreezeMonster freezer = Object<FreezeMonster>();
		Assert.True(RunFor(10f, () => Mobs.Count >= 3));

		Drag(freezer, MobsCenter());

		Assert.True(RunFor(3f, () => MobsWith(MobStatus.Freeze).Count > 0));
		Mob frozen = MobsWith(MobStatus.Freeze).First();
		Assert.True(RunFor(1f, () => frozen.Dying || frozen.HealthRatio < 1f));
		// At least one freeze must start and end inside the window to be timed in full. The 5.9 to
		// 6.2 s band allows for frame rounding.
		List<float> spans = RunAndTimeStatus(8f, MobStatus.Freeze);
		Assert.Contains(spans, t => t > 5.9f && t < 6.2f);
	}

	[Fact]
	public void AFlameThrowerTurnedToTheMobsSetsThemOnFireTheFireSpreadsAndGoesOut()
	{
		PlayWaveOf(ECurveId.FLAME_THROWER, 5);
		FlameThrowerMonster thrower = Object<FlameThrowerMonster>();
		Assert.True(RunFor(15f, () => Mobs.Count >= 3));

		Drag(thrower, MobsCenter());

		Assert.True(RunFor(3f, () => MobsWith(MobStatus.Burning).Count > 0));
		bool spread = false;
		// The assignment's value is the condition: some burning mob has already passed the fire
		// on.
		Assert.True(RunFor(6f, () => spread = Mobs.Any(m => m.HasMobStatus(MobStatus.Burning) && m.m_BurningStatusEffect.MobSpread > 0)));
		List<float> spans = RunAndTimeStatus(8f, MobStatus.Burning);
		// A fire is timed from 2 to 4.1 s, and a flame thrower kill must have been recorded by the
		// end.
		Assert.Contains(spans, t => t >= 2f && t <= 4.1f);
		Assert.Contains(ECurveId.FLAME_THROWER, m_Kills);
	}

	[Fact]
	public void AHeldVortexPullsTheMobsAroundItAndGrindsThoseInItsCenter()
	{
		PlayWaveOf(ECurveId.VORTEX_MONSTER);
		VortexMonster vortex = Object<VortexMonster>();
		Assert.True(RunFor(10f, () => Mobs.Count >= 3));

		Press(vortex.transform.position);
		// The finger stays on the vortex itself for 8 s; the test only needs some kill credited to
		// it.
		Hold(vortex.transform.position, 8f);
		Release(vortex.transform.position);

		Assert.Contains(ECurveId.VORTEX_MONSTER, m_Kills);
	}

	[Fact]
	public void AVacuumTurnedToTheMobsPullsThoseInItsConeToItself()
	{
		PlayWaveOf(ECurveId.VACUUM_MONSTER);
		VacuumMonster vacuum = Object<VacuumMonster>();
		Assert.True(RunFor(10f, () => Mobs.Count >= 3));
		Vector3 center = MobsCenter();

		Press(vacuum.transform.position);
		Hold(center, 0.3f);
		// Measured after 0.3 s of holding, so the vacuum has turned toward the mobs. The range is
		// cut by 4 units so that only mobs well inside the cone are kept. After one more second,
		// every one still alive must be closer than recorded.
		Dictionary<Mob, float> inCone = InCone(vacuum, vacuum.m_ConeFOV, vacuum.m_ConeRangeMax - 4f);
		Hold(center, 1f);
		Release(center);

		Assert.NotEmpty(inCone);
		Assert.All(inCone.Where(p => !p.Key.Dying), p => Assert.True(Vector3.Distance(p.Key.m_Position, vacuum.transform.position) < p.Value));
	}

	[Fact]
	public void AFanTurnedToTheMobsBlowsThoseInItsConeAway()
	{
		PlayWaveOf(ECurveId.FAN_MONSTER);
		FanMonster fan = Object<FanMonster>();
		Assert.True(RunFor(10f, () => Mobs.Count >= 3));
		Vector3 center = MobsCenter();

		Press(fan.transform.position);
		Hold(center, 0.3f);
		// Same sampling as the vacuum, but over the full cone range, and each mob must end farther
		// away.
		Dictionary<Mob, float> inCone = InCone(fan, fan.m_ConeFOV, fan.m_ConeRangeMax);
		Hold(center, 1f);
		Release(center);

		Assert.NotEmpty(inCone);
		Assert.All(inCone.Where(p => !p.Key.Dying), p => Assert.True(Vector3.Distance(p.Key.m_Position, fan.transform.position) > p.Value));
	}

	[Fact]
	public void AHeldTeleportMonsterSendsTheMobsThatReachItToItsExit()
	{
		PlayWaveOf(ECurveId.TELEPORT_MONSTER);
		TeleportMonster portal = Object<TeleportMonster>();
		TeleportMonsterExit exit = Object<TeleportMonsterExit>();
		// The exit that belongs to this portal carries the same m_Id.
		Assert.Equal(portal.m_Id, exit.m_Id);
		Assert.True(RunFor(10f, () => Mobs.Count >= 3));

		Press(portal.transform.position);
		bool teleported = false;
		// The finger stays pressed on the portal. The sticky flag stops the run at the first live
		// mob within 8 units of the exit, and the assert follows the release.
		RunFor(6f, () => teleported |= Mobs.Any(m => Vector3.Distance(m.m_Position, exit.transform.position) < 8f));
		Release(portal.transform.position);

		Assert.True(teleported);
	}

	[Fact]
	public void ATappedStatueCharmsTheMobsAroundItWhoWalkToItUntilTheCharmBreaks()
	{
		PlayWaveOf(ECurveId.TELEPORT_MONSTER);
		StatueMonster statue = Object<StatueMonster>();
		Assert.True(RunFor(10f, () => Mobs.Count >= 3));

		Tap(statue.transform.position);
		// One extra frame after the tap before the statuses are read.
		PlayerLoop.Frame();

		List<Mob> charmed = MobsWith(MobStatus.Charmed);
		Assert.NotEmpty(charmed);
		// While charmed, the charm effect holds control and the walk to the burrow does not.
		Assert.All(charmed, m => Assert.True(m.GetComponent<CharmedStatusEffect>().HasControl && !m.m_SeekGoalStatusEffect.HasControl));
		Assert.True(RunFor(15f, () => charmed.Any(m => !m.Dying && !m.HasMobStatus(MobStatus.Charmed))));
		Mob freed = charmed.First(m => !m.Dying && !m.HasMobStatus(MobStatus.Charmed));
		// A mob is freed within the statue's remove range of its safe point, with 2 units of
		// slack.
		Assert.True(Vector3.Distance(freed.m_Position, statue.m_SafePosition.position) <= statue.m_RemoveEffectRange + 2f);
		// The status under the charm that the mob still carries (the walk to the burrow, or the idling) takes its walk back
		PlayerLoop.Frame();
		ActiveStatusEffect below = freed.HasMobStatus(MobStatus.SeekGoal) ? (ActiveStatusEffect)freed.m_SeekGoalStatusEffect : freed.m_NormalStatusEffect;
		Assert.True(below.HasControl);
		Assert.False(freed.GetComponent<CharmedStatusEffect>().HasControl);
	}

	[Fact]
	public void ATappedPoisonerPoisonsTheMobsInItsRangeForFiveSeconds()
	{
		PlayWaveOf(ECurveId.ELECTRIC_BOMB_MONSTER);
		PoisonerMonster poisoner = Object<PoisonerMonster>();
		Assert.True(RunFor(10f, () => Mobs.Count >= 3));

		Tap(poisoner.transform.position);

		Assert.NotEmpty(MobsWith(MobStatus.Poisoned));
		List<float> spans = RunAndTimeStatus(7f, MobStatus.Poisoned);
		// Any poisoning timed in full must last between 4.9 and 5.2 s.
		Assert.Contains(spans, t => t > 4.9f && t < 5.2f);
	}

	[Fact]
	public void ATappedElectricBombShocksTheMobsInItsChargedRangeAndTheShockDrainsThemJumpsAndEnds()
	{
		PlayWaveOf(ECurveId.ELECTRIC_BOMB_MONSTER, 5);
		ElectricBombMonster bomb = Object<ElectricBombMonster>();
		// Fully charged, while mobs still come out of the hole next to those already out
		RunFor(5f, () => false);
		// A mob still coming out of the hole is required so that mobs who were not shocked at the
		// tap are near the shocked ones, which is what the jump check below relies on.
		Assert.True(RunFor(10f, () => Mobs.Count >= 3 && MobManager.Instance.GetAllMobs().Any(m => m.IsSpawningOrUnspawning())));

		Tap(bomb.transform.position);
		PlayerLoop.RunFrames(3);

		List<Mob> shocked = MobsWith(MobStatus.Electric);
		Assert.NotEmpty(shocked);
		Assert.All(shocked, m => Assert.True(m.HealthRatio < 1f));
		float health = shocked[0].HealthRatio;
		PlayerLoop.RunFrames(5);
		// Five frames later, the first shocked mob must have lost more health, or be dying.
		Assert.True(shocked[0].Dying || shocked[0].HealthRatio < health);
		HashSet<Mob> carriers;
		List<float> spans = RunAndTimeStatus(8f, MobStatus.Electric, out carriers);
		// A carrier that was not shocked at the tap shows that the shock jumped to another mob.
		Assert.Contains(carriers, m => !shocked.Contains(m));
		Assert.Contains(spans, t => t > 2.9f && t < 3.2f);
	}

	[Fact]
	public void ThePoisonOfAPoisonerTappedAfterTheElectricBombEndsTheShockOfTheMobsItPoisons()
	{
		PlayWaveOf(ECurveId.ELECTRIC_BOMB_MONSTER, 5);
		ElectricBombMonster bomb = Object<ElectricBombMonster>();
		PoisonerMonster poisoner = Object<PoisonerMonster>();
		RunFor(5f, () => false);
		Assert.True(RunFor(10f, () => Mobs.Count >= 3));
		Tap(bomb.transform.position);
		PlayerLoop.RunFrames(3);
		List<Mob> shocked = MobsWith(MobStatus.Electric);
		Assert.NotEmpty(shocked);

		Tap(poisoner.transform.position);

		List<Mob> poisoned = MobsWith(MobStatus.Poisoned);
		// Some poisoned mob must have been shocked, and no poisoned mob may still carry the shock.
		Assert.Contains(poisoned, m => shocked.Contains(m));
		Assert.All(poisoned, m => Assert.False(m.HasMobStatus(MobStatus.Electric)));
	}

	[Fact]
	public void ATappedProximityMineExplodesAndKillsTheMobsAroundIt()
	{
		PlayWaveOf(ECurveId.PROXIMITY_MINE_MONSTER);
		ProximityMineMonster mine = Object<ProximityMineMonster>();
		// Waits until a mob is at least 2 units inside the mine's effect range before tapping.
		Assert.True(RunFor(10f, () => Mobs.Any(m => Vector3.Distance(m.m_Position, mine.transform.position) < mine.m_EffectRange - 2f)));

		Tap(mine.transform.position);

		Assert.Contains(ECurveId.PROXIMITY_MINE_MONSTER, m_Kills);
	}

	[Fact]
	public void AChainMonsterHeldOverTheMobsBitesThem()
	{
		PlayWaveOf(ECurveId.CHAIN_MONSTER);
		ChainMonster chain = Object<ChainMonster>();
		Assert.True(RunFor(10f, () => Mobs.Count >= 3));

		Press(chain.transform.position);
		bool bitten = false;
		// Up to 60 holds of 0.1 s, each aimed at the first live mob as read that turn. When no mob
		// is out, the finger falls back onto the monster. The loop stops at the first chain kill.
		for (int i = 0; i < 60 && !bitten; ++i)
		{
			Hold(Mobs.Count > 0 ? Mobs.First().m_Position : chain.transform.position, 0.1f);
			bitten = m_Kills.Contains(ECurveId.CHAIN_MONSTER);
		}
		Release(chain.transform.position);

		Assert.True(bitten);
	}

	[Fact]
	public void ARotatingRiffleFiresItsLaserWhereTheFingerTurnsItAndBurnsTheMobsOnIt()
	{
		PlayWaveOf(ECurveId.ROTATING_RIFFLE_MONSTER);
		RotatingRiffleMonster riffle = Object<RotatingRiffleMonster>();
		Assert.True(RunFor(10f, () => Mobs.Count >= 3));

		Press(riffle.transform.position);
		bool burnt = false;
		for (int i = 0; i < 60 && !burnt; ++i)
		{
			Hold(Mobs.Count > 0 ? Mobs.First().m_Position : riffle.transform.position, 0.1f);
			burnt = m_Kills.Contains(ECurveId.ROTATING_RIFFLE_MONSTER);
		}
		Release(riffle.transform.position);

		Assert.True(burnt);
		// The laser's line renderer must still be active after the burning kill.
		Assert.True(riffle.m_LineRenderer.gameObject.activeSelf);
	}

	[Fact]
	public void ATappedPuffyMonsterSwellsItsWallForThreeSeconds()
	{
		PlayWaveOf(ECurveId.VACUUM_MONSTER);
		PuffyMonster puffy = Object<PuffyMonster>();
		List<GridTile> largeArea = GridManager.Instance.GetTileByArea(puffy.m_LargeBounds);
		// Blocked tiles in the large area are counted before the tap, to compare the swollen and
		// resting walls.
		int small = largeArea.Count(t => !t.CanWalk());

		Tap(puffy.transform.position);

		Assert.True(largeArea.Count(t => !t.CanWalk()) > small);
		Assert.Equal(new Vector3(7.6f, 7.6f, 7.6f), puffy.m_Visual.transform.localScale);
		// Within 3.5 s, the blocked count must drop back to exactly the count before the tap.
		Assert.True(RunFor(3.5f, () => largeArea.Count(t => !t.CanWalk()) == small));
		Assert.Equal(new Vector3(5f, 5f, 5f), puffy.m_Visual.transform.localScale);
	}

	[Fact]
	public void AnEatingMonsterWakesUpWhenMobsComeNearAndEatsThoseInItsMouth()
	{
		PlayWaveOf(ECurveId.FLAME_THROWER);
		EatingMonster eater = Object<EatingMonster>();
		LegacyAnimation animation = eater.GetComponent<LegacyAnimation>();
		List<GridTile> mouth = GridManager.Instance.GetTileByArea(eater.m_EatArea);
		List<Mob> inMouth = new List<Mob>();
		bool woke = false;

		Assert.True(RunFor(30f, () =>
		{
			woke |= animation.GetNormalizedAnimTime("WakeUp") > 0f;
			// inMouth holds the previous frame's mobs on mouth tiles. The run ends when one of
			// them is dying but not yet finished, meaning it was eaten there. The list is
			// refreshed only after that check.
			if (inMouth.Any(m => m.Dying && !m.Finished))
			{
				return true;
			}
			inMouth = Mobs.Where(m => mouth.Contains(m.m_RegisteredGridTile)).ToList();
			return false;
		}));
		Assert.True(woke);
	}

	[Fact]
	public void AnExplosiveBarrelBlowsUpWhenAMobStepsOnItsFuseAndTheMobsAroundDie()
	{
		PlayWaveOf(ECurveId.FLAME_THROWER);
		ExplosiveObject barrel = Object<ExplosiveObject>();

		// No tap is made. The barrel must explode within 20 s, leaving mobs in the Dead status.
		Assert.True(RunFor(20f, () => barrel.Exploding));
		Assert.NotEmpty(MobsWith(MobStatus.Dead));
		// Within 2 s, the barrel must be destroyed and no Dead mob left, with at least one kill
		// credited to no monster.
		Assert.True(RunFor(2f, () => !barrel && MobsWith(MobStatus.Dead).Count == 0));
		Assert.Contains(ECurveId.NONE, m_Kills);
	}

	[Fact]
	public void AHeldWormHolePullsTheMobsAndSendsThoseThatReachItToTheOtherHole()
	{
		PlayWaveOf(ECurveId.VORTEX_MONSTER);
		WormHole hole = Object<WormHole>();
		Assert.True(RunFor(10f, () => Mobs.Count >= 3));

		Press(hole.transform.position);
		bool sent = false;
		// A mob within 3 units of the destination hole counts as sent. The run ends there or after
		// 8 s.
		RunFor(8f, () => sent |= Mobs.Any(m => Vector3.Distance(m.m_Position, hole.m_Destination.transform.position) < 3f));
		Release(hole.transform.position);

		Assert.True(sent);
	}
}

public class BossTests : MonsterWaveTest
{
	// Taps the boss until it dies or the fight time runs out
	private static void TapUntilDead(InterractiveObject aBoss, Func<bool> aDead)
	{
		// At most 200 taps of three frames each. aDead is checked before every tap, so a boss that
		// is already dead gets none.
		for (int i = 0; i < 200 && !aDead(); ++i)
		{
			Tap(aBoss.transform.position);
		}
	}

	[Theory]
	[InlineData(1)]
	[InlineData(2)]
	public void ABossTakesTheTapsOfTheFingerAndDiesAndTheBossWaveEndsBeaten(int aPlanet)
	{
		int beaten = 0;
		PlayBossOf(aPlanet);
		// Raises the finger after the boss wave is up, so the taps below do more damage.
		UpgradeFinger(30);
		// Registered before any tap, so the boss-killed signal fired by this boss's death is
		// counted.
		SpawnManager.Instance.m_BossKilled.Register(() => ++beaten, SpawnManager.Instance);
		BossMonster boss = InterractiveObjectManager.Instance.GetActiveBossMonster();
		Assert.Equal(LevelManager.Instance.GetCurrentLevelDefinition.m_Boss, boss.m_ObjectType);
		// Waits until the fight timer has started counting down, so the boss is open to taps.
		Assert.True(RunFor(5f, () => boss.TimeLeft < boss.m_FightDuration));
		MobUnit hp = boss.HP;

		Tap(boss.transform.position);
		Assert.True(boss.HP < hp);
		TapUntilDead(boss, () => boss.IsDead);

		Assert.True(boss.IsDead);
		Assert.True(RunFor(5f, () => beaten > 0));
		Assert.True(boss.CanBeRemoved);
		Assert.Empty(Errors);
	}

	[Fact]
	public void TheLastPlanetsBossWaveIsTheMegaBossWaveItsBarShowsTheMegaBossThatLosesItsShareToEachTapAndDies()
	{
		PlayBossOf(5);
		MegaBossMonster megaBoss = InterractiveObjectManager.Instance.GetActiveMegaBossMonster();
		BossBarContainer bar = GameManager.Instance.m_GameUI.m_BossContainer;
		Assert.True(SpawnManager.Instance.IsInMegaBossWave);
		// The finger that the tutorial points at the mega boss has loaded: no loading blocks the taps.
		Assert.True(RunFor(3f, () => megaBoss.IsActive() && megaBoss.IsMegaBossActive && UnityEngine.Object.FindObjectOfType<FullscreenBlocker>() == null));
		Assert.True(bar.m_BossContainer.activeInHierarchy);
		Assert.Equal(megaBoss.BossName, bar.m_BossNameLabel.text);
		MobUnit hp = megaBoss.HP;

		Tap(megaBoss.transform.position);
		// A single tap must take at least 0.9 % of the health read before it.
		Assert.True(megaBoss.HP <= hp * 0.991);
		Assert.Equal(megaBoss.HP.ToString(), bar.m_BossLifeLabel.text);
		// Upgraded only after the first tap check, so that check uses the finger level that the
		// progression gave.
		UpgradeFinger(120);
		TapUntilDead(megaBoss, () => megaBoss.IsDead);

		Assert.True(megaBoss.IsDead);
		Assert.True(RunFor(5f, () => megaBoss.CanBeRemoved));
		// The player taps through the mega boss tutorial's closing bubble; the wave ends once
		Assert.True(RunFor(10f, () => CloseTheShownPopups() && SpawnManager.Instance.IsDoingNothing()));
		// After a win, MegaBossLevel must read 2; the unbeaten test expects 1.
		Assert.Equal(2, SpawnManager.Instance.MegaBossLevel);
		Assert.Empty(Errors);
	}

	[Fact]
	public void ABossTakesATapWhileAnotherFingerRestsOnTheFace()
	{
		PlayBossOf(1);
		BossMonster boss = InterractiveObjectManager.Instance.GetActiveBossMonster();
		Assert.True(RunFor(5f, () => boss.TimeLeft < boss.m_FightDuration));
		Vector3 bossOnScreen = Camera.main.WorldToScreenPoint(boss.transform.position);
		// The resting finger sits at mid-width, 90 % up the screen.
		Vector2 rest = new Vector2(Screen.width * 0.5f, Screen.height * 0.9f);
		// The resting finger kept its id 1 after the first finger lifted; the tapping finger takes id 0
		Input.SetTouches(new Touch { fingerId = 1, position = rest, phase = TouchPhase.Began });
		PlayerLoop.Frame();
		MobUnit hp = boss.HP;

		// Finger 1 stays Stationary while finger 0 goes Began, then Ended, then all touches clear.
		// That is four frames in all, counting the rest's first frame.
		Input.SetTouches(new Touch { fingerId = 1, position = rest, phase = TouchPhase.Stationary }, new Touch { fingerId = 0, position = bossOnScreen, phase = TouchPhase.Began });
		PlayerLoop.Frame();
		Input.SetTouches(new Touch { fingerId = 1, position = rest, phase = TouchPhase.Stationary }, new Touch { fingerId = 0, position = bossOnScreen, phase = TouchPhase.Ended });
		PlayerLoop.Frame();
		Input.SetTouches();
		PlayerLoop.Frame();

		Assert.True(boss.HP < hp);
	}

	[Theory]
	[InlineData(1)]
	[InlineData(5)]
	public void ABossNotBeatenInTimeLeavesAndItsWaveEndsUnbeaten(int aPlanet)
	{
		PlayBossOf(aPlanet);

		// The player taps through the bubbles and closes the popups, and never the boss
		Assert.True(RunFor(60f, () => CloseTheShownPopups() && SpawnManager.Instance.IsDoingNothing()));

		// Neither kind of boss may count as beaten, the planet's boss star stays unearned, and
		// MegaBossLevel stays at 1.
		Assert.False(SpawnManager.Instance.BossBeaten || SpawnManager.Instance.MegaBossBeaten);
		Assert.False(StarManager.Instance.IsBossKilled(aPlanet));
		Assert.Equal(1, SpawnManager.Instance.MegaBossLevel);
		Assert.Empty(Errors);
	}
}

// The statuses that the finger gives: the mobs near a tap take fright, a tapped mob that lives is hit
public class FingerStatusTests : MonsterWaveTest
{
	[Fact]
	public void TheMobsNearATapTakeFrightTheFrightSpreadsAndPasses()
	{
		PlayWaveOf(ECurveId.FREEZE_MONSTER);
		Assert.True(RunFor(10f, () => Mobs.Count >= 6));
		// Beside the hole, out of the finger's reach of the mobs (a kill would frighten them all): the
		// mobs that come out of the hole later take fright only from those frightened
		Vector3 hole = Object<SpawnPoint>().transform.position;
		List<Mob> outAtTap = Mobs;
		// Each candidate offset from the hole is passed through GetValidTouchPosition. The first
		// one kept is farther than 7 units from every mob measured, yet within 14 units of at
		// least one. First throws when no candidate fits.
		Vector3 tap = new[] { new Vector3(8f, 0f, 4f), new Vector3(-8f, 0f, 4f), new Vector3(8f, 0f, 12f), new Vector3(-8f, 0f, 12f), new Vector3(0f, 0f, 20f) }
			.Select(offset => hole + offset)
			.Select(p => GridManager.Instance.GetValidTouchPosition(p))
			.First(p => outAtTap.All(m => Vector3.Distance(m.m_Position, p) > 7f) && outAtTap.Any(m => Vector3.Distance(m.m_Position, p) <= 14f));

		Tap(tap);

		// Within fifteen units of the finger (the mobs walked a little since they were measured)
		Assert.All(outAtTap.Where(m => Vector3.Distance(m.m_Position, tap) < 14f), m => Assert.True(m.HasMobStatus(MobStatus.Fear)));
		Assert.All(outAtTap.Where(m => Vector3.Distance(m.m_Position, tap) > 16f), m => Assert.False(m.HasMobStatus(MobStatus.Fear)));
		HashSet<Mob> frightened;
		List<float> spans = RunAndTimeStatus(10f, MobStatus.Fear, out frightened);
		// A frightened mob that was not out at the tap can only have caught the fear from another
		// mob.
		Assert.Contains(frightened, m => !outAtTap.Contains(m));
		// A fright lasts four to five seconds, read at the frames (within a frame's rounding)
		Assert.All(spans, t => Assert.InRange(t, 4f - PlayerLoop.FrameTime, 5.1f));
		Assert.NotEmpty(spans);
	}

	[Fact]
	public void ATappedMobThatLivesIsHitUntilItsHitAnimationEnds()
	{
		PlayWaveOf(ECurveId.SAW_MONSTER, 5);
		Assert.True(RunFor(10f, () => Mobs.Count >= 3));
		// A mob that no control of the screens covers, where a tap reaches it.
		Mob mob = Mobs.First(m => !UnityEngine.Object.FindObjectsOfType<UICamera>().Any(c => Physics.RaycastAll(c.cachedCamera.ScreenPointToRay(Camera.main.WorldToScreenPoint(m.m_Position)), Mathf.Infinity, 1 << LayerMask.NameToLayer("UI")).Length > 0));

		Tap(mob.m_Position);

		// The tap must leave the mob alive but damaged and in the Hit status. Within 3 s the Hit
		// status must end with the mob still alive.
		Assert.False(mob.Dying);
		Assert.True(mob.HealthRatio < 1f);
		Assert.True(mob.HasMobStatus(MobStatus.Hit));
		Assert.True(RunFor(3f, () => !mob.HasMobStatus(MobStatus.Hit)));
		Assert.False(mob.Dying);
	}
}

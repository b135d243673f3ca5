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

public abstract class MonsterWaveTest : EngineTest
{
	private readonly GameServer m_Server;

	// The mobs killed, by the monster that killed them
	protected readonly List<ECurveId> m_Kills = new List<ECurveId>();

	protected MonsterWaveTest()
	{
		m_Server = GameServerStart.Start();
		FirstScene.Build();
		Assert.True(PlayerLoop.RunUntil(() => GameManager.IsInstantiated && GameManager.Instance.m_Initialized && MainScreenShown(), 600));
	}

	public override void Dispose()
	{
		base.Dispose();
		m_Server.Dispose();
	}

	private static bool MainScreenShown()
	{
		UIScreen screen = ScreenManager.Instance.GetScreen(ScreenEnumMapper.Value[EScreen.MainScreen]);
		return screen != null && screen.gameObject.activeInHierarchy;
	}

	// The player, past the first faces, unlocks the monster and plays: the face starts with the monster's first wave
	protected void PlayWaveOf(ECurveId aMonster)
	{
		PlayerProfile.Instance.ChangePlayerName("Player", true);
		LevelManager.Instance.SetPlayerProgression(new PlayerProgression(3, 1));
		UpgradeManager.Instance.UnlockUpgrade(aMonster, true);
		MobManager.Instance.MobKilled.Register((aSource, aMonster2) => m_Kills.Add(aMonster2), MobManager.Instance);
		GameManager.Instance.OnClickPlay();
		Assert.True(PlayerLoop.RunUntil(() => SpawnManager.Instance.IsInActiveLevel, 900));
	}

	protected static T Object<T>() where T : InterractiveObject
	{
		return InterractiveObjectManager.Instance.GetInterractiveObjectCopy().OfType<T>().First();
	}

	protected static List<Mob> Mobs
	{
		get { return MobManager.Instance.GetAllMobs().Where(m => !m.Dying).ToList(); }
	}

	// Runs frames until the condition holds, within a number of seconds of game time
	protected static bool RunFor(float aSeconds, Func<bool> aCondition)
	{
		return PlayerLoop.RunUntil(aCondition, Mathf.CeilToInt(aSeconds / PlayerLoop.FrameTime));
	}

	#region Touch

	private static Vector2 ScreenPosition(Vector3 aWorld)
	{
		Vector3 screen = Camera.main.WorldToScreenPoint(aWorld);
		return new Vector2(screen.x, screen.y);
	}

	protected static void Press(Vector3 aWorld)
	{
		Input.SetTouches(new Touch { fingerId = 0, position = ScreenPosition(aWorld), phase = TouchPhase.Began });
		PlayerLoop.Frame();
	}

	protected static void Hold(Vector3 aWorld, float aSeconds)
	{
		Input.SetTouches(new Touch { fingerId = 0, position = ScreenPosition(aWorld), phase = TouchPhase.Stationary });
		PlayerLoop.RunFrames(Mathf.Max(1, Mathf.CeilToInt(aSeconds / PlayerLoop.FrameTime)));
	}

	protected static void Release(Vector3 aWorld)
	{
		Input.SetTouches(new Touch { fingerId = 0, position = ScreenPosition(aWorld), phase = TouchPhase.Ended });
		PlayerLoop.Frame();
		Input.SetTouches();
		PlayerLoop.Frame();
	}

	protected static void Tap(Vector3 aWorld)
	{
		Press(aWorld);
		Release(aWorld);
	}

	#endregion
}

public class SawMonsterTests : MonsterWaveTest
{
	[Fact]
	public void ATappedSawRunsAlongItsPathAndItsBladeKillsTheMobsItCrosses()
	{
		PlayWaveOf(ECurveId.SAW_MONSTER);
		SawMonster saw = Object<SawMonster>();
		Vector3 bladeStart = saw.m_MoveOnPath.transform.position;

		Assert.False(RunFor(2f, () => saw.m_MoveOnPath.transform.position != bladeStart));
		Tap(saw.transform.position);

		Assert.True(RunFor(20f, () => m_Kills.Contains(ECurveId.SAW_MONSTER)));
		Assert.NotEqual(bladeStart, saw.m_MoveOnPath.transform.position);
	}
}

// The tutorial (FTUE), from the start of a new player: the FTUE manager and its steps as the
// Start scene's launcher creates them, the game played from the main screen.
using System.Linq;
using FrimaEngine;
using UnityEngine;
using Xunit;

public class FtueTests : EngineTest
{
	private readonly MetaGame m_Game;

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
		return finger != null && finger.gameObject.activeInHierarchy ? finger : null;
	}

	// The player taps the mobs that run, one after the other, until the condition holds
	private void TapMobsUntil(System.Func<bool> aCondition)
	{
		m_Game.RunUntil(() =>
		{
			Mob mob = MonoSingleton<MobManager>.Instance.GetAllMobs().FirstOrDefault(aMob => !aMob.IsSpawningOrUnspawning());
			if (mob != null)
			{
				m_Game.Tap(mob.m_Position);
			}
			return aCondition();
		});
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
			System.Threading.Thread.Sleep((int)(PlayerLoop.FrameTime * 1000));
			return ShownFinger() != null;
		});
		Assert.False(step.IsComplete);

		TapMobsUntil(() => step.IsComplete);
		PlayerLoop.RunFrames(5);
		Assert.Null(ShownFinger());

		// The player comes back and plays the first face again
		m_Game.Restart();
		m_Game.UntilMainScreen();
		step = MonoSingleton<FTUEManager>.Instance.m_TapFirstMob;
		Assert.True(step.IsComplete);
		MonoSingleton<GameManager>.Instance.OnClickPlay();
		m_Game.UntilMobsRun();
		// The finger would show a few seconds after the first mobs run
		m_Game.RunFor(5);
		Assert.Null(ShownFinger());
	}
}

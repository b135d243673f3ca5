/*
 * Checks engine behaviour through the game's own objects: the order singletons are torn down in
 * when the game ends, a screen's delayed animation trigger, events whose handlers change the event
 * while it is being raised, and the main menu's first state change. Time moves only through
 * PlayerLoop (Frame, RunFrames, Reset), so every timing check is counted in frames. MetaGame and
 * GameplayScene sit in using blocks, so the game each one builds is disposed even when an
 * assertion fails.
 */
using System.Collections.Generic;
using FrimaEngine;
using UnityEngine;
using Xunit;

public class EngineCoreTests : EngineTest
{
	[Fact]
	public void ASingletonDestroyedFirstAtTheEndStillAnswersTheManagersThatUnregisterFromItAfter()
	{
		using (MetaGame game = new MetaGame())
		{
			// The ProfileManager has to exist, and the managers that register with it have to be
			// up, before destroying it can test the teardown order.
			game.UntilManagersReady();
			Object.Destroy(ProfileManager.Instance.gameObject);
			// Unity's Object.Destroy takes effect only at the end of a frame, so a frame runs
			// before IsInstantiated is checked.
			PlayerLoop.Frame();
			Assert.False(ProfileManager.IsInstantiated);

			// The end destroys the SaveManager, which unregisters its handlers from the ProfileManager.
			PlayerLoop.Reset();

			// Errors raised while the remaining managers shut down are collected in game.Errors.
			// Joining them into the message prints each one if the count is not zero.
			Assert.True(game.Errors.Count == 0, string.Join("\n", game.Errors));
		}
	}

	[Fact]
	public void PlayingOutBeforeTheDelayedInStopsTheIn()
	{
		GameObject screen = new GameObject("NewBuffScreen", typeof(Animator));
		NewBuffScreenAnimationTriggers triggers = screen.AddComponent<NewBuffScreenAnimationTriggers>();
		triggers.m_InDelay = 0.5f;

		triggers.PlayIn();
		triggers.PlayOut(false);
		// Thirty frames run well past the 0.5 s delay. The In trigger is still unset, so PlayOut
		// cancelled the pending In instead of merely coming before it.
		PlayerLoop.RunFrames(30);

		Assert.False(triggers.IsTriggerSet(NewBuffScreenAnimationTriggers.InTriggerName));
		Assert.True(triggers.IsTriggerSet(NewBuffScreenAnimationTriggers.OutTriggerName));

		triggers.PlayIn();
		// The 14- and 16-frame checks bracket the 0.5 s delay: the In trigger must not be set at
		// frame 14 and must be set by frame 16.
		PlayerLoop.RunFrames(14);
		Assert.False(triggers.IsTriggerSet(NewBuffScreenAnimationTriggers.InTriggerName));
		PlayerLoop.RunFrames(2);
		Assert.True(triggers.IsTriggerSet(NewBuffScreenAnimationTriggers.InTriggerName));
		// The second PlayIn also clears the Out trigger left set by the earlier PlayOut.
		Assert.False(triggers.IsTriggerSet(NewBuffScreenAnimationTriggers.OutTriggerName));
	}
}

public class FrimaEventTests : EngineTest
{
	[Fact]
	public void AQualityChangeReachesEachHandlerOnceUntilItIsRemoved()
	{
		GameObject holder = new GameObject("PlayerProfile");
		// Deactivating the holder before AddComponent keeps Unity from calling the profile's Awake
		// and OnEnable. The test then exercises only the event and the Quality setter.
		holder.SetActive(false);
		PlayerProfile profile = holder.AddComponent<PlayerProfile>();
		List<string> calls = new List<string>();
		System.Action<bool> first = aHigh => calls.Add("first " + aHigh);
		System.Action<bool> second = aHigh => calls.Add("second " + aHigh);

		profile.QualityChangedEvent += first;
		// The same handler is added twice, yet the expected calls show it run once per change, and
		// a single removal stops it.
		profile.QualityChangedEvent += first;
		profile.QualityChangedEvent += second;
		profile.Quality = PlayerProfile.MobQuality.LOW;
		profile.QualityChangedEvent -= first;
		profile.Quality = PlayerProfile.MobQuality.HIGH;

		// LOW reaches first and second with aHigh false. After first is removed, HIGH reaches only
		// second, with true.
		Assert.Equal(new[] { "first False", "second False", "second True" }, calls);
	}

	[Fact]
	public void AMobsEventHandlerThatUnregistersAHandlerBeforeItsTurnOrClearsTheEventLeavesTheOthersCalledAtMostOnce()
	{
		List<string> calls = new List<string>();
		MobsEvent<int> unregistering = new MobsEvent<int>();
		System.Action<int> first = aValue => calls.Add("first");
		unregistering.Register(first, null);
		unregistering.Register(aValue => calls.Add("second"), null);
		unregistering.Register(aValue => { calls.Add("third"); unregistering.Unregister(first); }, null);

		// Handlers run from the last registered to the first. Third runs first and removes first
		// before its turn, so first never runs and second still runs exactly once.
		unregistering.Invoke(1);

		Assert.Equal(new[] { "third", "second" }, calls);
		calls.Clear();
		MobsEvent clearing = new MobsEvent();
		clearing.Register(() => calls.Add("first"));
		clearing.Register(() => { calls.Add("second"); clearing.Clear(); });

		// The second handler runs first and clears the event, so the first one is skipped.
		clearing.Invoke();

		Assert.Equal(new[] { "second" }, calls);
	}
}

public class StateMachineTests : EngineTest
{
	[Fact]
	public void TheGameStateMachineLeavesTheMainMenuForTheFaceWhenPlayIsPressed()
	{
		using (GameplayScene scene = new GameplayScene())
		{
			// GetMobGameState returns the state as an int, hence the casts. Before Play, the game
			// hovers its camera over the main screen.
			Assert.Equal((int)GameManager.MobGameState.CAMERA_HOVER, GameManager.Instance.GetMobGameState());
			Assert.True(GameManager.Instance.IsInMainScreen());

			scene.Play();

			Assert.Equal((int)GameManager.MobGameState.STARTING_FACE, GameManager.Instance.GetMobGameState());
			Assert.False(GameManager.Instance.IsInMainScreen());
		}
	}
}

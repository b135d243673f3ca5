using FrimaEngine;
using UnityEngine;
using Xunit;

public class EngineCoreTests : EngineTest
{
	[Fact]
	public void AManagerSingletonIsMadeOnceAndForgottenWhenDestroyed()
	{
		Assert.False(MonoSingleton<VibrateManager>.IsInstantiated);

		VibrateManager manager = MonoSingleton<VibrateManager>.InstanceOrCreate;
		manager.InitManager();

		Assert.Same(manager, MonoSingleton<VibrateManager>.InstanceOrCreate);
		Assert.True(MonoSingleton<VibrateManager>.Instance.Initialized);
		Object.Destroy(manager.gameObject);
		PlayerLoop.Frame();
		Assert.False(MonoSingleton<VibrateManager>.IsInstantiated);
		Assert.False(manager.Initialized);
	}

	[Fact]
	public void PlayingOutBeforeTheDelayedInStopsTheIn()
	{
		GameObject screen = new GameObject("NewBuffScreen", typeof(Animator));
		NewBuffScreenAnimationTriggers triggers = screen.AddComponent<NewBuffScreenAnimationTriggers>();
		triggers.m_InDelay = 0.5f;

		triggers.PlayIn();
		triggers.PlayOut(false);
		PlayerLoop.RunFrames(30);

		Assert.False(triggers.IsTriggerSet(NewBuffScreenAnimationTriggers.InTriggerName));
		Assert.True(triggers.IsTriggerSet(NewBuffScreenAnimationTriggers.OutTriggerName));

		triggers.PlayIn();
		PlayerLoop.RunFrames(14);
		Assert.False(triggers.IsTriggerSet(NewBuffScreenAnimationTriggers.InTriggerName));
		PlayerLoop.RunFrames(2);
		Assert.True(triggers.IsTriggerSet(NewBuffScreenAnimationTriggers.InTriggerName));
		Assert.False(triggers.IsTriggerSet(NewBuffScreenAnimationTriggers.OutTriggerName));
	}
}

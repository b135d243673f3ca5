/*
 * Tests engine pieces without starting the game: ApplicationVersion parsing and comparison, and,
 * on the EngineTest fixture with frames run by PlayerLoop, when a MobsEvent registration stops,
 * when a particle effect removes itself and how ButtonPressedTransformOffset follows press and
 * hover messages.
 */
using UnityEngine;
using Xunit;

public class ApplicationVersionTests
{
	[Fact]
	public void VersionsCompareFieldByFieldAndMissingPartsReadAsZero()
	{
		ApplicationVersion installed = new ApplicationVersion("1.0.4.1");
		ApplicationVersion target = new ApplicationVersion(1, 1, 0, 0);

		Assert.True(target > installed);
		Assert.True(installed < target);
		Assert.False(installed >= target);
		Assert.Equal(new ApplicationVersion("1.1"), target);
		// The assertion expects a part that is not a number to read as zero, so "1.x.2" is
		// 1.0.2.0.
		Assert.True(new ApplicationVersion("1.x.2").IsVersion(1, 0, 2, 0));
	}
}

public class PlayerLoopTests : EngineTest
{
	[Fact]
	public void ARegistrationDiesWithItsComponentAtTheEndOfTheFrame()
	{
		MobsEvent mobsEvent = new MobsEvent();
		GameObject owner = new GameObject("Owner");
		int calls = 0;
		System.Action handler = () => ++calls;
		mobsEvent.Register(handler, owner.transform);
		// The second registration of the same handler on the same owner adds no call: the invokes
		// give 1 before Destroy, 1 right after it and 0 after the frame, totalling the expected 2.
		mobsEvent.Register(handler, owner.transform);

		mobsEvent.Invoke();
		Object.Destroy(owner);
		mobsEvent.Invoke();
		PlayerLoop.Frame();
		mobsEvent.Invoke();

		Assert.Equal(2, calls);
	}

	[Fact]
	public void AnEffectWithoutEmissionDestroysItselfAfterItsFirstUpdate()
	{
		GameObject effect = new GameObject("Effect");
		GameObject particles = new GameObject("Particles", typeof(ParticleSystem));
		particles.transform.SetParent(effect.transform);
		particles.GetComponent<ParticleSystem>().Play();
		effect.AddComponent<WaitForParticleSystemAndDestroy>();

		Assert.True(effect);
		PlayerLoop.Frame();

		Assert.False(effect);
		Assert.False(particles);
	}

	[Fact]
	public void PressAndHoverMessagesMoveTheButtonUntilBothEnd()
	{
		GameObject button = new GameObject("Button");
		button.SetActive(false);
		ButtonPressedTransformOffset offset = button.AddComponent<ButtonPressedTransformOffset>();
		offset.m_TransformToMove = new GameObject("Label").transform;
		offset.m_TransformToMove.localPosition = new Vector3(1f, 1f, 0f);
		offset.m_LocalOffset = new Vector3(0f, -0.5f, 0f);
		button.SetActive(true);

		button.SendMessage("OnPress", true);
		button.SendMessage("OnHover", true);
		button.SendMessage("OnPress", false);
		// Hover still holds after the press ends, so the label stays offset: 1 + -0.5 gives y 0.5.
		Assert.Equal(new Vector3(1f, 0.5f, 0f), offset.m_TransformToMove.localPosition);

		button.SendMessage("OnHover", false);
		Assert.Equal(new Vector3(1f, 1f, 0f), offset.m_TransformToMove.localPosition);
	}
}

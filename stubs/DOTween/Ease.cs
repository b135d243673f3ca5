// Stand-in for DOTween's DG.Tweening.Ease: the ease curves a tween follows, and their values.
using System;

namespace DG.Tweening
{
	/// <summary>
	/// This enum lacks DOTween's Flash eases and its internal values.
	/// </summary>
	public enum Ease
	{
		Unset,
		Linear,
		InSine, OutSine, InOutSine,
		InQuad, OutQuad, InOutQuad,
		InCubic, OutCubic, InOutCubic,
		InQuart, OutQuart, InOutQuart,
		InQuint, OutQuint, InOutQuint,
		InExpo, OutExpo, InOutExpo,
		InCirc, OutCirc, InOutCirc,
		InElastic, OutElastic, InOutElastic,
		InBack, OutBack, InOutBack,
		InBounce, OutBounce, InOutBounce
	}

	internal static class EaseCurve
	{
		// The eased value at aTime (0 to 1) of the curve family aFamily (0 Sine, 1 Quad, 2 Cubic, 3 Quart,
		// 4 Quint, 5 Expo, 6 Circ, 7 Elastic, 8 Back, 9 Bounce) in mode aMode (0 In, 1 Out, 2 InOut).
		internal static float Evaluate(int aFamily, int aMode, float aTime)
		{
			switch (aMode)
			{
				case 0: return In(aFamily, aTime);
				case 1: return 1f - In(aFamily, 1f - aTime);
				default: return aTime < 0.5f ? In(aFamily, aTime * 2f) * 0.5f : 1f - In(aFamily, 2f - aTime * 2f) * 0.5f;
			}
		}

		internal static float Evaluate(Ease aEase, float aTime)
		{
			// Unset always becomes OutQuad here, while DOTween uses its configurable default ease,
			// OutQuad unless changed.
			if (aEase == Ease.Unset)
			{
				aEase = Ease.OutQuad;
			}
			if (aEase == Ease.Linear || aTime <= 0f || aTime >= 1f)
			{
				return aEase == Ease.Linear ? aTime : (aTime <= 0f ? 0f : 1f);
			}
			int index = (int)aEase - (int)Ease.InSine;
			return Evaluate(index / 3, index % 3, aTime);
		}

		private static float In(int aFamily, float t)
		{
			switch (aFamily)
			{
				case 0: return 1f - (float)Math.Cos(t * Math.PI / 2.0);
				case 1: case 2: case 3: case 4: return (float)Math.Pow(t, aFamily + 1);
				case 5: return t <= 0f ? 0f : (float)Math.Pow(2.0, 10.0 * (t - 1f));
				case 6: return 1f - (float)Math.Sqrt(Math.Max(0f, 1f - t * t));
				case 7: return t <= 0f || t >= 1f ? t : -(float)(Math.Pow(2.0, 10.0 * (t - 1f)) * Math.Sin((t - 1.075) * 2.0 * Math.PI / 0.3));
				case 8: return t * t * (2.70158f * t - 1.70158f);
				default: return 1f - OutBounce(1f - t);
			}
		}

		private static float OutBounce(float t)
		{
			if (t < 1f / 2.75f)
			{
				return 7.5625f * t * t;
			}
			if (t < 2f / 2.75f)
			{
				t -= 1.5f / 2.75f;
				return 7.5625f * t * t + 0.75f;
			}
			if (t < 2.5f / 2.75f)
			{
				t -= 2.25f / 2.75f;
				return 7.5625f * t * t + 0.9375f;
			}
			t -= 2.625f / 2.75f;
			return 7.5625f * t * t + 0.984375f;
		}
	}
}

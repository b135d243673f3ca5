/*
 * Each curve divides time by the duration, reshapes it, then scales by aChange and offsets by
 * aStart. So time 0 gives aStart and time aDuration gives aStart + aChange. The InOut forms
 * rescale time to 0..2 and build the second half as a mirror of the first.
 */
using UnityEngine;

namespace FrimaEngine
{
	// Easing functions: the value at time aTime of a change from aStart by aChange over aDuration.

	public static class Quad
	{
		public static float EaseOut(float aTime, float aStart, float aChange, float aDuration)
		{
			// Example: time 0.5, start 0, change 10, duration 1 gives -10 * 0.5 * -1.5 = 7.5.
			aTime /= aDuration;
			return -aChange * aTime * (aTime - 2f) + aStart;
		}

		public static float EaseInOut(float aTime, float aStart, float aChange, float aDuration)
		{
			aTime /= aDuration / 2f;
			if (aTime < 1f)
			{
				return aChange / 2f * aTime * aTime + aStart;
			}
			// Shifting the second half back to 0..1 mirrors the first half. At the midpoint time
			// becomes 0, giving aStart + aChange/2.
			--aTime;
			return -aChange / 2f * (aTime * (aTime - 2f) - 1f) + aStart;
		}
	}

	public static class Cubic
	{
		public static float EaseOut(float aTime, float aStart, float aChange, float aDuration)
		{
			// Shifting time to -1..0 makes t³ + 1 rise from 0 to 1. At half the duration it is
			// 0.875.
			aTime = aTime / aDuration - 1f;
			return aChange * (aTime * aTime * aTime + 1f) + aStart;
		}

		public static float EaseInOut(float aTime, float aStart, float aChange, float aDuration)
		{
			aTime /= aDuration / 2f;
			if (aTime < 1f)
			{
				return aChange / 2f * aTime * aTime * aTime + aStart;
			}
			aTime -= 2f;
			return aChange / 2f * (aTime * aTime * aTime + 2f) + aStart;
		}
	}

	public static class Quint
	{
		public static float EaseIn(float aTime, float aStart, float aChange, float aDuration)
		{
			aTime /= aDuration;
			return aChange * aTime * aTime * aTime * aTime * aTime + aStart;
		}

		public static float EaseOut(float aTime, float aStart, float aChange, float aDuration)
		{
			aTime = aTime / aDuration - 1f;
			return aChange * (aTime * aTime * aTime * aTime * aTime + 1f) + aStart;
		}
	}

	public static class Back
	{
		private const float OVERSHOOT = 1.70158f;

		public static float EaseInOut(float aTime, float aStart, float aChange, float aDuration)
		{
			// The scaled overshoot makes the curve dip below aStart early in the first half and
			// pass the end value late in the second half.
			float overshoot = OVERSHOOT * 1.525f;
			aTime /= aDuration / 2f;
			if (aTime < 1f)
			{
				return aChange / 2f * (aTime * aTime * ((overshoot + 1f) * aTime - overshoot)) + aStart;
			}
			aTime -= 2f;
			return aChange / 2f * (aTime * aTime * ((overshoot + 1f) * aTime + overshoot) + 2f) + aStart;
		}
	}

	public static class Elastic
	{
		public static float EaseInOut(float aTime, float aStart, float aChange, float aDuration)
		{
			// This is checked before dividing, so the endpoints come out exact. A zero duration
			// with a positive time divides to infinity and returns the end value.
			if (aTime <= 0f)
			{
				return aStart;
			}
			aTime /= aDuration / 2f;
			if (aTime >= 2f)
			{
				return aStart + aChange;
			}
			float period = aDuration * 0.3f * 1.5f;
			float shift = period / 4f;
			--aTime;
			// At the midpoint time is 0 and the sine is sin(-π/2) = -1, so the second branch gives
			// aStart + aChange/2.
			float wave = Mathf.Sin((aTime * aDuration - shift) * (2f * Mathf.PI) / period);
			if (aTime < 0f)
			{
				return -0.5f * (aChange * Mathf.Pow(2f, 10f * aTime) * wave) + aStart;
			}
			return aChange * Mathf.Pow(2f, -10f * aTime) * wave * 0.5f + aChange + aStart;
		}
	}

	public static class Circ
	{
		public static float EaseOut(float aTime, float aStart, float aChange, float aDuration)
		{
			aTime = aTime / aDuration - 1f;
			// A time outside 0..aDuration makes the root's argument negative and the result NaN.
			return aChange * Mathf.Sqrt(1f - aTime * aTime) + aStart;
		}
	}
}

// Stand-in for DOTween's DG.Tweening.ShortcutExtensions: tweens of a Transform's position, scale and
// rotation and of a Material's colour, starting from their values when the tween starts.
using UnityEngine;

namespace DG.Tweening
{
	public static class ShortcutExtensions
	{
		public static Tweener DOMove(this Transform aTarget, Vector3 aEndValue, float aDuration)
		{
			return Targeted(aTarget, new ValueTweener<Vector3>(() => aTarget.position, aValue => aTarget.position = aValue, aEndValue, aDuration, Vector3.LerpUnclamped));
		}

		public static Tweener DOLocalMove(this Transform aTarget, Vector3 aEndValue, float aDuration)
		{
			return Targeted(aTarget, new ValueTweener<Vector3>(() => aTarget.localPosition, aValue => aTarget.localPosition = aValue, aEndValue, aDuration, Vector3.LerpUnclamped));
		}

		public static Tweener DOScale(this Transform aTarget, Vector3 aEndValue, float aDuration)
		{
			return Targeted(aTarget, new ValueTweener<Vector3>(() => aTarget.localScale, aValue => aTarget.localScale = aValue, aEndValue, aDuration, Vector3.LerpUnclamped));
		}

		// Turns the world rotation to the given Euler angles by the shortest way.
		public static Tweener DORotate(this Transform aTarget, Vector3 aEndValue, float aDuration)
		{
			return Targeted(aTarget, new ValueTweener<Quaternion>(() => aTarget.rotation, aValue => aTarget.rotation = aValue, Quaternion.Euler(aEndValue), aDuration, Quaternion.SlerpUnclamped));
		}

		public static Tweener DOColor(this Material aTarget, Color aEndValue, float aDuration)
		{
			return Targeted(aTarget, new ValueTweener<Color>(() => aTarget.color, aValue => aTarget.color = aValue, aEndValue, aDuration, Color.LerpUnclamped));
		}

		// A tween of an engine object is killed when its object is destroyed.
		private static Tweener Targeted(Object aTarget, Tweener aTweener)
		{
			aTweener.m_Target = aTarget;
			return aTweener;
		}
	}
}

// Stand-in for HOTween's Holoville.HOTween.TweenParms and EaseType: the properties a tween moves, with
// their end values, and its ease.
using System.Collections.Generic;

namespace Holoville.HOTween
{
	public enum EaseType
	{
		Linear,
		EaseInSine, EaseOutSine, EaseInOutSine,
		EaseInQuad, EaseOutQuad, EaseInOutQuad,
		EaseInCubic, EaseOutCubic, EaseInOutCubic,
		EaseInQuart, EaseOutQuart, EaseInOutQuart,
		EaseInQuint, EaseOutQuint, EaseInOutQuint,
		EaseInExpo, EaseOutExpo, EaseInOutExpo,
		EaseInCirc, EaseOutCirc, EaseInOutCirc,
		EaseInElastic, EaseOutElastic, EaseInOutElastic,
		EaseInBack, EaseOutBack, EaseInOutBack,
		EaseInBounce, EaseOutBounce, EaseInOutBounce
	}

	public class TweenParms
	{
		internal readonly List<KeyValuePair<string, object>> m_Props = new List<KeyValuePair<string, object>>();
		internal EaseType m_Ease = EaseType.EaseOutQuad;

		// Tweens the target's field or property of that name to aEndValue.
		public TweenParms Prop(string aPropName, object aEndValue)
		{
			m_Props.Add(new KeyValuePair<string, object>(aPropName, aEndValue));
			return this;
		}

		public TweenParms Ease(EaseType aEaseType)
		{
			m_Ease = aEaseType;
			return this;
		}
	}
}

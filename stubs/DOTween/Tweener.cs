// Stand-in for DOTween's DG.Tweening.Tweener and its DG.Tweening.Core getter and setter delegates: a
// tween that moves one value from its start to its end value with its ease.
using System;

namespace DG.Tweening.Core
{
	public delegate T DOGetter<out T>();
	public delegate void DOSetter<in T>(T aNewValue);
}

namespace DG.Tweening
{
	using DG.Tweening.Core;

	public abstract class Tweener : Tween
	{
		internal Ease m_Ease = Ease.OutQuad;
	}

	// A tweener of a value of type T: the start is read from the getter when the tween starts playing,
	// unless it was given.
	internal sealed class ValueTweener<T> : Tweener
	{
		private readonly DOGetter<T> m_Getter;
		private readonly DOSetter<T> m_Setter;
		private readonly Func<T, T, float, T> m_Lerp;
		private readonly T m_End;
		private readonly float m_Duration;
		private T m_Start;
		private bool m_HasStart;

		internal ValueTweener(DOGetter<T> aGetter, DOSetter<T> aSetter, T aEnd, float aDuration, Func<T, T, float, T> aLerp)
		{
			m_Getter = aGetter;
			m_Setter = aSetter;
			m_End = aEnd;
			m_Duration = Math.Max(0f, aDuration);
			m_Lerp = aLerp;
			DOTween.Add(this);
		}

		internal ValueTweener(DOSetter<T> aSetter, T aStart, T aEnd, float aDuration, Func<T, T, float, T> aLerp)
			: this(null, aSetter, aEnd, aDuration, aLerp)
		{
			m_Start = aStart;
			m_HasStart = true;
		}

		internal override float Duration
		{
			get { return m_Duration; }
		}

		protected override void Apply(float aPosition, bool aCallbacks)
		{
			if (!m_HasStart)
			{
				m_Start = m_Getter();
				m_HasStart = true;
			}
			float time = m_Duration > 0f ? aPosition / m_Duration : 1f;
			m_Setter(m_Lerp(m_Start, m_End, EaseCurve.Evaluate(m_Ease, time)));
		}
	}
}

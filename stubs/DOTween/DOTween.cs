// Stand-in for DOTween's DG.Tweening.DOTween: creates tweens and sequences, and the engine that plays
// them: a hidden object, made on the first tween (and again if it was destroyed), whose Update moves
// every playing tween forward by the frame's time.
using System;
using System.Collections.Generic;
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening
{
	public static class DOTween
	{
		private static readonly List<Tween> s_Tweens = new List<Tween>();
		private static DOTweenComponent s_Updater;

		public static Tweener To(DOGetter<float> aGetter, DOSetter<float> aSetter, float aEndValue, float aDuration)
		{
			return new ValueTweener<float>(aGetter, aSetter, aEndValue, aDuration, Mathf.LerpUnclamped);
		}

		// A tween without a target: the setter receives the values from aStartValue to aEndValue.
		public static Tweener To(DOSetter<float> aSetter, float aStartValue, float aEndValue, float aDuration)
		{
			return new ValueTweener<float>(aSetter, aStartValue, aEndValue, aDuration, Mathf.LerpUnclamped);
		}

		// Tweens only the alpha of a colour.
		public static Tweener ToAlpha(DOGetter<Color> aGetter, DOSetter<Color> aSetter, float aEndValue, float aDuration)
		{
			return To(() => aGetter().a, aAlpha =>
			{
				Color color = aGetter();
				color.a = aAlpha;
				aSetter(color);
			}, aEndValue, aDuration);
		}

		public static Sequence Sequence()
		{
			return new Sequence();
		}

		internal static void Add(Tween aTween)
		{
			if (s_Updater == null)
			{
				GameObject go = new GameObject("[DOTween]");
				UnityEngine.Object.DontDestroyOnLoad(go);
				s_Updater = go.AddComponent<DOTweenComponent>();
			}
			s_Tweens.Add(aTween);
		}

		// Moves every playing tween that is not inside a sequence forward by aDeltaTime; a tween that
		// reaches its end is killed.
		internal static void Update(float aDeltaTime)
		{
			foreach (Tween tween in s_Tweens.ToArray())
			{
				if (tween.m_IsActive && !tween.m_IsSequenced && tween.m_IsPlaying)
				{
					try
					{
						tween.Goto(tween.m_Position + aDeltaTime, true);
					}
					catch (Exception e)
					{
						Debug.LogWarning("DOTween: a tween was killed after an error > " + e);
						tween.Kill();
					}
					if (tween.m_IsComplete)
					{
						tween.Kill();
					}
				}
			}
			s_Tweens.RemoveAll(aTween => !aTween.m_IsActive || aTween.m_IsSequenced);
		}

		// The tweens go away with the engine's object.
		internal static void Clear(DOTweenComponent aUpdater)
		{
			if (ReferenceEquals(aUpdater, s_Updater))
			{
				foreach (Tween tween in s_Tweens.ToArray())
				{
					tween.Kill();
				}
				s_Tweens.Clear();
			}
		}
	}
}

namespace DG.Tweening.Core
{
	// The hidden object's script that plays the tweens each frame.
	public class DOTweenComponent : MonoBehaviour
	{
		private void Update()
		{
			DOTween.Update(Time.deltaTime);
		}

		private void OnDestroy()
		{
			DOTween.Clear(this);
		}
	}
}

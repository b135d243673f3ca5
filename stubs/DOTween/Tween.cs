// Stand-in for DOTween's DG.Tweening.Tween: the base of tweeners and sequences, a timeline that the
// tween engine moves forward each frame, with its callbacks and its play, pause, complete and kill state.
using System;
using UnityEngine;

namespace DG.Tweening
{
	public delegate void TweenCallback();

	public abstract class Tween
	{
		internal float m_Position;
		internal bool m_IsActive = true;
		internal bool m_IsPlaying = true;
		internal bool m_IsComplete;
		internal bool m_IsSequenced;
		internal UnityEngine.Object m_Target;
		internal TweenCallback m_OnUpdate;
		internal TweenCallback m_OnComplete;

		internal abstract float Duration { get; }

		// Sets the tween's values for aPosition seconds into its timeline.
		protected abstract void Apply(float aPosition, bool aCallbacks);

		// Moves the tween to aPosition on its timeline, then runs OnUpdate and, at the end, OnComplete.
		internal void Goto(float aPosition, bool aCallbacks)
		{
			if (!m_IsActive || m_IsComplete)
			{
				return;
			}
			if (!ReferenceEquals(m_Target, null) && m_Target == null)
			{
				Kill();
				return;
			}
			m_Position = Mathf.Clamp(aPosition, 0f, Duration);
			Apply(m_Position, aCallbacks);
			if (aCallbacks)
			{
				Call(m_OnUpdate);
			}
			if (m_IsActive && m_Position >= Duration)
			{
				m_IsComplete = true;
				if (aCallbacks)
				{
					Call(m_OnComplete);
				}
			}
		}

		// Jumps to the end; the tween's own OnComplete runs, the callbacks inside it only if aWithCallbacks.
		internal void Complete(bool aWithCallbacks)
		{
			if (!m_IsActive || m_IsComplete)
			{
				return;
			}
			Goto(Duration, aWithCallbacks);
			if (!aWithCallbacks && m_IsComplete)
			{
				Call(m_OnComplete);
			}
			if (!m_IsSequenced)
			{
				Kill();
			}
		}

		internal virtual void Kill()
		{
			m_IsActive = false;
			m_IsPlaying = false;
		}

		// Runs a callback; what it throws is logged and the tween goes on.
		internal static void Call(TweenCallback aCallback)
		{
			if (aCallback == null)
			{
				return;
			}
			try
			{
				aCallback();
			}
			catch (Exception e)
			{
				Debug.LogWarning("DOTween: an error inside a tween callback was caught > " + e);
			}
		}
	}
}

using System;
using System.Collections.Generic;
using UnityEngine;

namespace FrimaEngine
{
	/// <summary>
	/// Plays named clips of Unity's legacy Animation over the frames: a clip that does not loop
	/// calls back when it ends; events send their message to the object at their normalized time.
	/// </summary>
	public class LegacyAnimation : UnityBehaviour
	{
		[Serializable]
		public class Clip
		{
			public string m_Name;
			public float m_Length = 1f;
			public bool m_Loop;
		}

		public List<Clip> m_Clips = new List<Clip>();
		public float m_Speed = 1f;

		private Clip m_Current;
		private bool m_Loop;
		private float m_Time;
		private Action m_OnDone;
		private List<LegacyAnimEvent> m_Events;
		private int m_NextEvent;

		private Clip GetClip(string aName)
		{
			// An unknown name adds a default clip (length 1, no loop), so later calls reuse it.
			Clip clip = m_Clips.Find(c => c.m_Name == aName);
			if (clip == null)
			{
				clip = new Clip { m_Name = aName };
				m_Clips.Add(clip);
			}
			return clip;
		}

		public void PlayAnim(string aAnim, Action aOnDone = null, List<LegacyAnimEvent> aEvents = null)
		{
			m_Current = GetClip(aAnim);
			m_Loop = m_Current.m_Loop;
			m_Time = 0f;
			m_OnDone = aOnDone;
			// Copied, so sorting leaves the caller's list alone. Sorted so Update can walk the
			// events with one index.
			m_Events = aEvents != null ? new List<LegacyAnimEvent>(aEvents) : null;
			if (m_Events != null)
			{
				m_Events.Sort((a, b) => a.m_NormalizedTime.CompareTo(b.m_NormalizedTime));
			}
			m_NextEvent = 0;
			Animation animation = GetComponent<Animation>();
			if (animation != null)
			{
				animation.Play(aAnim);
			}
		}

		/// <summary>Starts the clip looping from a random time, so that objects don't play in step.</summary>
		public void GoToRandomFrame(string aAnim)
		{
			PlayAnim(aAnim);
			// Looping is forced whatever the clip's own setting.
			m_Loop = true;
			m_Time = UnityEngine.Random.Range(0f, m_Current.m_Length);
			Animation animation = GetComponent<Animation>();
			if (animation != null && animation[aAnim] != null)
			{
				animation[aAnim].wrapMode = WrapMode.Loop;
				animation[aAnim].normalizedTime = m_Current.m_Length > 0f ? m_Time / m_Current.m_Length : 0f;
			}
		}

		/// <summary>How far the clip is played (0 to 1), 0 when that clip is not playing.</summary>
		public float GetNormalizedAnimTime(string aAnim)
		{
			if (m_Current == null || m_Current.m_Name != aAnim || m_Current.m_Length <= 0f)
			{
				return 0f;
			}
			return Mathf.Clamp01(m_Time / m_Current.m_Length);
		}

		private void Update()
		{
			if (m_Current == null)
			{
				return;
			}
			m_Time += Time.deltaTime * m_Speed;
			// A zero length counts as finished, so pending events fire and a non-looping clip ends
			// at once.
			float normalized = m_Current.m_Length > 0f ? m_Time / m_Current.m_Length : 1f;
			while (m_Events != null && m_NextEvent < m_Events.Count && m_Events[m_NextEvent].m_NormalizedTime <= normalized)
			{
				gameObject.SendMessage(m_Events[m_NextEvent++].m_FunctionName, null, SendMessageOptions.DontRequireReceiver);
			}
			if (normalized < 1f)
			{
				return;
			}
			if (m_Loop)
			{
				// The overshoot carries over and the events rearm: a clip of length 2 at time 2.3
				// restarts at 0.3.
				m_Time = m_Current.m_Length > 0f ? m_Time % m_Current.m_Length : 0f;
				m_NextEvent = 0;
				return;
			}
			m_Time = m_Current.m_Length;
			// Cleared before invoking, so a PlayAnim called from inside the callback keeps its own
			// callback.
			Action onDone = m_OnDone;
			m_OnDone = null;
			m_Events = null;
			onDone?.Invoke();
		}
	}
}

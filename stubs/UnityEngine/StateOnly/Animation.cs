// Stand-in for Unity's animation types: Animator keeps its parameters (a trigger reads as a bool
// until reset) and the state it was told to play, Animation its playing clip; no animation runs.
// The animation events of a controller's clips are listed on the controller: an Animator sends
// them to its GameObject when the state that plays the clip is played or entered (by a trigger or a
// bool set true), or as long after as the event's time in the clip. A clip that shows or hides a
// child is listed the same way, with the child's path instead of a message.
using System.Collections.Generic;

namespace UnityEngine
{
	public class RuntimeAnimatorController : Object
	{
		// The events that the clips of the controller's states send
		public List<AnimatorStateEvent> m_Events = new List<AnimatorStateEvent>();
	}

	// An animation event of a state's clip: the state (played by its name, or entered by the trigger,
	// or the bool set true, that leads to it) and the message, with its string parameter, sent to the
	// animator's GameObject m_Time seconds after the state starts; or, with m_Path, the child at that
	// path under the animator that the clip makes active (m_Active) or inactive as the state starts
	[System.Serializable]
	public class AnimatorStateEvent
	{
		public string m_State;
		public string m_Trigger;
		public string m_Function;
		public string m_Parameter;
		public float m_Time;
		public string m_Path;
		public bool m_Active;
	}

	public class Animator : Behaviour
	{
		private static readonly List<Animator> s_Waiting = new List<Animator>();
		private readonly Dictionary<int, object> m_Parameters = new Dictionary<int, object>();
		// The events still to come in the clips played, with the time each is due
		private readonly List<KeyValuePair<float, AnimatorStateEvent>> m_Pending = new List<KeyValuePair<float, AnimatorStateEvent>>();

		public float speed { get; set; } = 1f;
		public RuntimeAnimatorController runtimeAnimatorController { get; set; }

		// The hash of the state that Play asked for last.
		public int CurrentStateHash { get; private set; }

		public static int StringToHash(string aName)
		{
			unchecked
			{
				int hash = (int)2166136261;
				foreach (char character in aName)
				{
					hash = (hash ^ character) * 16777619;
				}
				return hash;
			}
		}

		private T Get<T>(int aId)
		{
			object value;
			return m_Parameters.TryGetValue(aId, out value) && value is T ? (T)value : default(T);
		}

		public void SetBool(string aName, bool aValue) { SetBool(StringToHash(aName), aValue); }
		public void SetBool(int aId, bool aValue)
		{
			m_Parameters[aId] = aValue;
			if (aValue)
			{
				SendStateEvents(aId, true);
			}
		}
		public bool GetBool(string aName) { return GetBool(StringToHash(aName)); }
		public bool GetBool(int aId) { return Get<bool>(aId); }
		public void SetInteger(string aName, int aValue) { SetInteger(StringToHash(aName), aValue); }
		public void SetInteger(int aId, int aValue) { m_Parameters[aId] = aValue; }
		public int GetInteger(string aName) { return GetInteger(StringToHash(aName)); }
		public int GetInteger(int aId) { return Get<int>(aId); }
		public void SetTrigger(string aName) { SetTrigger(StringToHash(aName)); }
		public void SetTrigger(int aId)
		{
			m_Parameters[aId] = true;
			SendStateEvents(aId, true);
		}
		public void ResetTrigger(string aName) { ResetTrigger(StringToHash(aName)); }
		public void ResetTrigger(int aId) { m_Parameters[aId] = false; }

		public void Play(string aStateName, int aLayer = -1, float aNormalizedTime = 0f)
		{
			Play(StringToHash(aStateName), aLayer, aNormalizedTime);
		}

		/// <summary>
		/// The layer and normalized time are ignored here; Unity starts the state on that layer at
		/// that point.
		/// </summary>
		public void Play(int aStateHash, int aLayer = -1, float aNormalizedTime = 0f)
		{
			CurrentStateHash = aStateHash;
			SendStateEvents(aStateHash, false);
		}

		// Plays the states that the trigger (or the state's name) starts and sends their clips' events
		private void SendStateEvents(int aHash, bool aTrigger)
		{
			if (runtimeAnimatorController == null || !isActiveAndEnabled)
			{
				return;
			}
			foreach (AnimatorStateEvent stateEvent in runtimeAnimatorController.m_Events.ToArray())
			{
				string name = aTrigger ? stateEvent.m_Trigger : stateEvent.m_State;
				if (string.IsNullOrEmpty(name) || StringToHash(name) != aHash)
				{
					continue;
				}
				if (aTrigger && !string.IsNullOrEmpty(stateEvent.m_State))
				{
					CurrentStateHash = StringToHash(stateEvent.m_State);
				}
				if (!string.IsNullOrEmpty(stateEvent.m_Path))
				{
					transform.Find(stateEvent.m_Path).gameObject.SetActive(stateEvent.m_Active);
					continue;
				}
				if (stateEvent.m_Time > 0f)
				{
					m_Pending.Add(new KeyValuePair<float, AnimatorStateEvent>(Time.time + stateEvent.m_Time, stateEvent));
					if (!s_Waiting.Contains(this))
					{
						s_Waiting.Add(this);
					}
					continue;
				}
				gameObject.SendMessage(stateEvent.m_Function, stateEvent.m_Parameter, SendMessageOptions.DontRequireReceiver);
			}
		}

		// Sends the events whose time has come, for the animators that are still running
		internal static void SendDueEvents()
		{
			foreach (Animator animator in s_Waiting.ToArray())
			{
				foreach (KeyValuePair<float, AnimatorStateEvent> pending in animator.m_Pending.ToArray())
				{
					if (pending.Key <= Time.time)
					{
						animator.m_Pending.Remove(pending);
						if (!animator.m_Destroyed && animator.isActiveAndEnabled)
						{
							animator.gameObject.SendMessage(pending.Value.m_Function, pending.Value.m_Parameter, SendMessageOptions.DontRequireReceiver);
						}
					}
				}
				if (animator.m_Pending.Count == 0)
				{
					s_Waiting.Remove(animator);
				}
			}
		}

		/// <summary>
		/// Empty in this stub, unlike Unity, where it steps the animator by the given time; delayed
		/// clip events go out only through SendDueEvents.
		/// </summary>
		public void Update(float aDeltaTime)
		{
		}
	}

	public enum WrapMode
	{
		Default = 0,
		Loop = 2,
	}

	public class AnimationState
	{
		public float speed { get; set; } = 1f;
		public WrapMode wrapMode { get; set; }
		public float normalizedTime { get; set; }
	}

	public class Animation : Behaviour, System.Collections.IEnumerable
	{
		private readonly Dictionary<string, AnimationState> m_States = new Dictionary<string, AnimationState>();
		public string PlayingClip { get; private set; }

		public AnimationState this[string aName]
		{
			// Makes a state for any name, where Unity gives null for a clip the component lacks.
			get
			{
				AnimationState state;
				if (!m_States.TryGetValue(aName, out state))
				{
					state = new AnimationState();
					m_States[aName] = state;
				}
				return state;
			}
		}

		/// <summary>
		/// Always true here, even for a clip that does not exist; Unity returns false then.
		/// </summary>
		public bool Play(string aName)
		{
			PlayingClip = aName;
			return true;
		}

		/// <summary>
		/// The fade length is ignored; Unity blends over it.
		/// </summary>
		public void CrossFade(string aName, float aFadeLength = 0.3f)
		{
			Play(aName);
		}

		public bool IsPlaying(string aName)
		{
			return PlayingClip == aName;
		}

		public void Stop(string aName)
		{
			if (PlayingClip == aName)
			{
				PlayingClip = null;
			}
		}

		public System.Collections.IEnumerator GetEnumerator()
		{
			return m_States.Values.GetEnumerator();
		}
	}
}

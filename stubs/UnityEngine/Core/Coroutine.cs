// Stand-in for Unity's coroutines: Coroutine and the yield instructions (null, WaitForSeconds,
// WaitForSecondsRealtime, WaitForEndOfFrame, a nested IEnumerator or Coroutine,
// CustomYieldInstruction).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class YieldInstruction
	{
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal readonly MonoBehaviour m_Owner;
		internal readonly IEnumerator m_Root;
		private readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
		private object m_Waiting;
		private float m_ResumeTime;
		internal string m_MethodName;
		internal string m_InvokeName;
		private bool m_Done;
		private int m_LastStepFrame = -1;

		internal Coroutine(MonoBehaviour aOwner, IEnumerator aRoutine)
		{
			m_Owner = aOwner;
			m_Root = aRoutine;
			if (aRoutine != null)
			{
				m_Stack.Push(aRoutine);
			}
			else
			{
				m_Done = true;
			}
		}

		internal bool WaitsForEndOfFrame
		{
			get { return m_Waiting is WaitForEndOfFrame; }
		}

		internal void Stop()
		{
			m_Done = true;
			m_Stack.Clear();
		}

		private bool IsWaiting()
		{
			switch (m_Waiting)
			{
				case null:
					return false;
				case WaitForSeconds _:
					return Time.time < m_ResumeTime;
				case WaitForSecondsRealtime _:
					return Time.realtimeSinceStartup < m_ResumeTime;
				case Coroutine other:
					return !other.m_Done;
				case CustomYieldInstruction custom:
					return custom.keepWaiting;
				case AsyncOperation operation:
					return !operation.isDone;
			}
			return false;
		}

		// Runs the routine up to its next yield; aEndOfFrame is true only in the end of frame pass.
		internal void Step(bool aEndOfFrame)
		{
			if (m_Done)
			{
				return;
			}
			if ((m_Waiting is WaitForEndOfFrame && !aEndOfFrame) || (!aEndOfFrame && m_LastStepFrame == Time.frameCount))
			{
				return;
			}
			m_LastStepFrame = Time.frameCount;
			if (IsWaiting())
			{
				return;
			}
			m_Waiting = null;
			while (m_Stack.Count > 0)
			{
				IEnumerator current = m_Stack.Peek();
				bool hasNext;
				try
				{
					hasNext = current.MoveNext();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
					Stop();
					return;
				}
				if (m_Done)
				{
					return;
				}
				if (!hasNext)
				{
					m_Stack.Pop();
					continue;
				}
				object yielded = current.Current;
				if (yielded is IEnumerator nested)
				{
					m_Stack.Push(nested);
					continue;
				}
				m_Waiting = yielded;
				if (yielded is WaitForSeconds seconds)
				{
					m_ResumeTime = Time.time + seconds.m_Seconds;
				}
				else if (yielded is WaitForSecondsRealtime realtime)
				{
					m_ResumeTime = Time.realtimeSinceStartup + realtime.waitTime;
				}
				return;
			}
			m_Done = true;
			m_Owner.m_Coroutines.Remove(this);
		}
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float m_Seconds;

		public WaitForSeconds(float aSeconds)
		{
			m_Seconds = aSeconds;
		}
	}

	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}

	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }

		public object Current
		{
			get { return null; }
		}

		public bool MoveNext()
		{
			return keepWaiting;
		}

		public virtual void Reset()
		{
		}
	}

	public class WaitForSecondsRealtime : CustomYieldInstruction
	{
		public float waitTime { get; set; }

		/// <summary>
		/// No constructor takes the seconds, unlike Unity's WaitForSecondsRealtime(float), and
		/// m_End is never set, so keepWaiting is false from the start; Unity's keepWaiting stays
		/// true until the given real time has passed.
		/// </summary>
		private readonly float m_End;

		public override bool keepWaiting
		{
			get { return Time.realtimeSinceStartup < m_End; }
		}
	}

	public class AsyncOperation : YieldInstruction
	{
		public bool isDone { get; internal set; }
	}
}

using System.Collections;
using UnityEngine;

namespace FrimaEngine
{
	/// <summary>
	/// A coroutine that yields a value: the last value of type T that the routine yields is its
	/// Value, and the caller waits on it with `yield return coroutine`.
	/// </summary>
	public class Coroutine<T>
	{
		public T Value { get; private set; }
		public bool isDone { get; private set; }
		public Coroutine coroutine { get; private set; }

		public Coroutine(MonoBehaviour aOwner, IEnumerator aRoutine)
		{
			coroutine = aOwner.StartCoroutine(Run(aRoutine));
		}

		private IEnumerator Run(IEnumerator aRoutine)
		{
			while (aRoutine.MoveNext())
			{
				object current = aRoutine.Current;
				if (current is T && !(current is YieldInstruction) && !(current is IEnumerator))
				{
					Value = (T)current;
				}
				else
				{
					yield return current;
				}
			}
			isDone = true;
		}
	}

	/// <summary>
	/// Starts coroutines that yield a value.
	/// </summary>
	public static class MonoBehaviourExt
	{
		public static Coroutine<T> StartCoroutine<T>(this MonoBehaviour aOwner, IEnumerator aRoutine)
		{
			return new Coroutine<T>(aOwner, aRoutine);
		}
	}
}

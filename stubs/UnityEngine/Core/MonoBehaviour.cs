// Stand-in for Unity's UnityEngine.MonoBehaviour: scripts, their coroutines and delayed invokes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		internal readonly List<Coroutine> m_Coroutines = new List<Coroutine>();
		internal bool m_Started;

		public bool useGUILayout { get; set; } = true;

		#region Coroutines

		public Coroutine StartCoroutine(IEnumerator aRoutine)
		{
			if (aRoutine == null)
			{
				throw new NullReferenceException("routine is null");
			}
			if (!gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
				return new Coroutine(this, null);
			}
			Coroutine coroutine = new Coroutine(this, aRoutine);
			m_Coroutines.Add(coroutine);
			coroutine.Step(false);
			return coroutine;
		}

		public Coroutine StartCoroutine(string aMethodName)
		{
			return StartCoroutine(aMethodName, null);
		}

		public Coroutine StartCoroutine(string aMethodName, object aValue)
		{
			MethodInfo method = Messages.Find(GetType(), aMethodName);
			if (method == null)
			{
				Debug.LogError("Coroutine '" + aMethodName + "' couldn't be started!");
				return null;
			}
			object[] args = method.GetParameters().Length == 1 ? new[] { aValue } : new object[0];
			Coroutine coroutine = StartCoroutine((IEnumerator)method.Invoke(this, args));
			coroutine.m_MethodName = aMethodName;
			return coroutine;
		}

		public void StopCoroutine(Coroutine aCoroutine)
		{
			if (aCoroutine != null)
			{
				aCoroutine.Stop();
				m_Coroutines.Remove(aCoroutine);
			}
		}

		public void StopCoroutine(IEnumerator aRoutine)
		{
			foreach (Coroutine coroutine in m_Coroutines.Where(c => c.m_Root == aRoutine).ToArray())
			{
				StopCoroutine(coroutine);
			}
		}

		public void StopCoroutine(string aMethodName)
		{
			foreach (Coroutine coroutine in m_Coroutines.Where(c => c.m_MethodName == aMethodName).ToArray())
			{
				StopCoroutine(coroutine);
			}
		}

		public void StopAllCoroutines()
		{
			foreach (Coroutine coroutine in m_Coroutines.ToArray())
			{
				coroutine.Stop();
			}
			m_Coroutines.Clear();
		}

		#endregion

		#region Invoke

		/// <summary>
		/// Invokes run here as coroutines started by StartCoroutine, so StopAllCoroutines also
		/// cancels them, unlike Unity, where Invoke and InvokeRepeating are kept apart from
		/// coroutines and only CancelInvoke stops them.
		/// </summary>
		public void Invoke(string aMethodName, float aTime)
		{
			InvokeRepeating(aMethodName, aTime, -1f);
		}

		public void InvokeRepeating(string aMethodName, float aTime, float aRepeatRate)
		{
			Coroutine coroutine = StartCoroutine(InvokeRoutine(aMethodName, aTime, aRepeatRate));
			coroutine.m_InvokeName = aMethodName;
		}

		private IEnumerator InvokeRoutine(string aMethodName, float aTime, float aRepeatRate)
		{
			yield return new WaitForSeconds(aTime);
			while (true)
			{
				Messages.Send(this, aMethodName);
				if (aRepeatRate < 0f)
				{
					yield break;
				}
				yield return new WaitForSeconds(aRepeatRate);
			}
		}

		public void CancelInvoke(string aMethodName)
		{
			foreach (Coroutine coroutine in m_Coroutines.Where(c => c.m_InvokeName == aMethodName).ToArray())
			{
				StopCoroutine(coroutine);
			}
		}

		#endregion
	}
}

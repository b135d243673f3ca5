// Stand-in for NGUI's EventDelegate: a callback (a delegate, or a target script and the name of one
// of its methods) that NGUI's lists of delegates (onClick, onChange, onFinished...) run.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;
using UnityEngine;

[Serializable]
public class EventDelegate
{
	public delegate void Callback();

	[SerializeField] private MonoBehaviour m_Target;
	[SerializeField] private string m_MethodName;
	public bool oneShot;

	[NonSerialized] private Callback m_Callback;

	public EventDelegate()
	{
	}

	public EventDelegate(Callback aCallback)
	{
		m_Callback = aCallback;
	}

	// Runs the callback; returns whether there was one to run.
	public bool Execute()
	{
		if (m_Callback != null)
		{
			m_Callback();
			return true;
		}
		if (m_Target == null || string.IsNullOrEmpty(m_MethodName))
		{
			return false;
		}
		MethodInfo method = null;
		for (Type type = m_Target.GetType(); type != null && method == null; type = type.BaseType)
		{
			method = type.GetMethod(m_MethodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
		}
		if (method == null)
		{
			Debug.LogError("Could not find method '" + m_MethodName + "' on " + m_Target.GetType().Name);
			return false;
		}
		try
		{
			method.Invoke(m_Target, null);
		}
		catch (TargetInvocationException e)
		{
			ExceptionDispatchInfo.Capture(e.InnerException).Throw();
		}
		return true;
	}

	private bool Calls(Callback aCallback)
	{
		return m_Callback != null && m_Callback == aCallback;
	}

	// Runs every delegate of the list in order; one-shot delegates are removed once run.
	public static void Execute(List<EventDelegate> aList)
	{
		if (aList == null)
		{
			return;
		}
		foreach (EventDelegate del in aList.ToArray())
		{
			if (del == null)
			{
				continue;
			}
			del.Execute();
			if (del.oneShot)
			{
				aList.Remove(del);
			}
		}
	}

	public static EventDelegate Add(List<EventDelegate> aList, Callback aCallback)
	{
		return Add(aList, aCallback, false);
	}

	// Adds the callback unless the list already holds it.
	public static EventDelegate Add(List<EventDelegate> aList, Callback aCallback, bool aOneShot)
	{
		if (aList == null)
		{
			return null;
		}
		EventDelegate existing = aList.Find(d => d != null && d.Calls(aCallback));
		if (existing != null)
		{
			return existing;
		}
		EventDelegate del = new EventDelegate(aCallback);
		del.oneShot = aOneShot;
		aList.Add(del);
		return del;
	}

	public static bool Remove(List<EventDelegate> aList, Callback aCallback)
	{
		return aList != null && aList.RemoveAll(d => d != null && d.Calls(aCallback)) > 0;
	}
}

using System;
using System.Collections.Generic;
using Pelrotix.Impl.Logging;

namespace Pelrotix.Impl
{
	/// <summary>
	/// Listeners by key. Invoking a key calls a copy of its listeners, so that a listener may add or
	/// remove listeners while it runs, and a listener that throws is logged without stopping the others.
	/// </summary>
	public class SafeDelegateDictionary<TKey, TValue>
	{
		private readonly Dictionary<TKey, List<Action<TValue>>> m_Delegates = new Dictionary<TKey, List<Action<TValue>>>();

		public void Add(TKey a_Key, Action<TValue> a_Delegate)
		{
			List<Action<TValue>> delegates;
			if (!m_Delegates.TryGetValue(a_Key, out delegates))
			{
				delegates = new List<Action<TValue>>();
				m_Delegates[a_Key] = delegates;
			}
			delegates.Add(a_Delegate);
		}

		public void Remove(TKey a_Key, Action<TValue> a_Delegate)
		{
			List<Action<TValue>> delegates;
			if (m_Delegates.TryGetValue(a_Key, out delegates))
			{
				delegates.Remove(a_Delegate);
			}
		}

		public void Clear()
		{
			m_Delegates.Clear();
		}

		public void InvokeDelegate(TKey a_Key, TValue a_Value)
		{
			List<Action<TValue>> delegates;
			if (!m_Delegates.TryGetValue(a_Key, out delegates))
			{
				return;
			}
			foreach (Action<TValue> del in delegates.ToArray())
			{
				try
				{
					del(a_Value);
				}
				catch (Exception ex)
				{
					Logger.Error("A listener of '" + a_Key + "' failed: " + ex);
				}
			}
		}
	}
}

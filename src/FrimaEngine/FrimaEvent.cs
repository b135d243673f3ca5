/*
 * These events are structs wrapping a handler list, in four arities that share the same logic. The
 * operators take the struct by value, create or change its list and return it, so the result must
 * be assigned back, which += and -= do. Invoke runs a snapshot of the handlers in the order they
 * were added.
 */
using System;
using System.Collections.Generic;

namespace FrimaEngine
{
	/// <summary>
	/// An event without argument: handlers are added with += and removed with -=, a handler is
	/// held once, and Invoke runs them (none when nothing was added). A default value is empty.
	/// </summary>
	public struct FrimaEvent
	{
		/// <summary>
		/// This list is null until the first add. Copies made after that share the list, so a
		/// handler added through one copy reaches the others. A copy taken before the first add
		/// keeps a null list and never sees later handlers.
		/// </summary>
		private List<Action> m_Actions;

		public static FrimaEvent operator +(FrimaEvent aEvent, Action aAction)
		{
			if (aEvent.m_Actions == null)
			{
				aEvent.m_Actions = new List<Action>();
			}
			// Delegate equality compares target and method, so adding the same method of the same
			// object twice keeps a single entry. A null action still creates the list.
			if (aAction != null && !aEvent.m_Actions.Contains(aAction))
			{
				aEvent.m_Actions.Add(aAction);
			}
			return aEvent;
		}

		public static FrimaEvent operator -(FrimaEvent aEvent, Action aAction)
		{
			if (aEvent.m_Actions != null)
			{
				// Removing a handler that was never added, or removing from an event that never
				// had one, does nothing.
				aEvent.m_Actions.Remove(aAction);
			}
			return aEvent;
		}

		public void Invoke()
		{
			if (m_Actions == null)
			{
				return;
			}
			// The snapshot lets handlers add or remove handlers during Invoke. Such changes apply
			// from the next call, and a handler removed mid-run still runs this time. An exception
			// thrown by a handler stops the remaining ones.
			foreach (Action action in m_Actions.ToArray())
			{
				action();
			}
		}
	}

	/// <summary>
	/// An event with one argument, as FrimaEvent.
	/// </summary>
	public struct FrimaEvent<T>
	{
		private List<Action<T>> m_Actions;

		public static FrimaEvent<T> operator +(FrimaEvent<T> aEvent, Action<T> aAction)
		{
			if (aEvent.m_Actions == null)
			{
				aEvent.m_Actions = new List<Action<T>>();
			}
			if (aAction != null && !aEvent.m_Actions.Contains(aAction))
			{
				aEvent.m_Actions.Add(aAction);
			}
			return aEvent;
		}

		public static FrimaEvent<T> operator -(FrimaEvent<T> aEvent, Action<T> aAction)
		{
			if (aEvent.m_Actions != null)
			{
				aEvent.m_Actions.Remove(aAction);
			}
			return aEvent;
		}

		public void Invoke(T aArg)
		{
			if (m_Actions == null)
			{
				return;
			}
			// Same snapshot rule as the argument-free Invoke.
			foreach (Action<T> action in m_Actions.ToArray())
			{
				action(aArg);
			}
		}
	}

	/// <summary>
	/// An event with two arguments, as FrimaEvent.
	/// </summary>
	public struct FrimaEvent<T1, T2>
	{
		private List<Action<T1, T2>> m_Actions;

		public static FrimaEvent<T1, T2> operator +(FrimaEvent<T1, T2> aEvent, Action<T1, T2> aAction)
		{
			if (aEvent.m_Actions == null)
			{
				aEvent.m_Actions = new List<Action<T1, T2>>();
			}
			if (aAction != null && !aEvent.m_Actions.Contains(aAction))
			{
				aEvent.m_Actions.Add(aAction);
			}
			return aEvent;
		}

		public static FrimaEvent<T1, T2> operator -(FrimaEvent<T1, T2> aEvent, Action<T1, T2> aAction)
		{
			if (aEvent.m_Actions != null)
			{
				aEvent.m_Actions.Remove(aAction);
			}
			return aEvent;
		}

		public void Invoke(T1 aArg1, T2 aArg2)
		{
			if (m_Actions == null)
			{
				return;
			}
			// Same snapshot rule as the argument-free Invoke.
			foreach (Action<T1, T2> action in m_Actions.ToArray())
			{
				action(aArg1, aArg2);
			}
		}
	}

	/// <summary>
	/// An event with three arguments, as FrimaEvent.
	/// </summary>
	public struct FrimaEvent<T1, T2, T3>
	{
		private List<Action<T1, T2, T3>> m_Actions;

		public static FrimaEvent<T1, T2, T3> operator +(FrimaEvent<T1, T2, T3> aEvent, Action<T1, T2, T3> aAction)
		{
			if (aEvent.m_Actions == null)
			{
				aEvent.m_Actions = new List<Action<T1, T2, T3>>();
			}
			if (aAction != null && !aEvent.m_Actions.Contains(aAction))
			{
				aEvent.m_Actions.Add(aAction);
			}
			return aEvent;
		}

		public static FrimaEvent<T1, T2, T3> operator -(FrimaEvent<T1, T2, T3> aEvent, Action<T1, T2, T3> aAction)
		{
			if (aEvent.m_Actions != null)
			{
				aEvent.m_Actions.Remove(aAction);
			}
			return aEvent;
		}

		public void Invoke(T1 aArg1, T2 aArg2, T3 aArg3)
		{
			if (m_Actions == null)
			{
				return;
			}
			// Same snapshot rule as the argument-free Invoke.
			foreach (Action<T1, T2, T3> action in m_Actions.ToArray())
			{
				action(aArg1, aArg2, aArg3);
			}
		}
	}
}

/*
 * Holds a value that arrives later, or the error that stopped it, and settles once: the first
 * Settle wins under a lock and any later Fulfill or Reject is ignored. Callbacks added while
 * pending are queued in m_Callbacks and run in the order they were added, outside the lock, on the
 * thread that settles. Callbacks added after settling run at once on the caller's thread. Then and
 * Catch each build a new promise whose executor hangs a callback on this one, so a rejection
 * passes down through Then and a fulfillment passes down through Catch.
 */
using System;
using System.Collections.Generic;

namespace FrimaEngine
{
	public enum PromiseState
	{
		Pending,
		Fulfilled,
		Rejected
	}

	/// <summary>
	/// A value to come, or the error that kept it from coming. Then runs once the value is there
	/// (at once when it already is) and Catch once the error is; both hand on a promise that
	/// settles after them, rejected when the callback throws.
	/// </summary>
	public class Promise<T>
	{
		public class Resolver
		{
			private readonly Promise<T> m_Promise;

			internal Resolver(Promise<T> aPromise)
			{
				m_Promise = aPromise;
			}

			public void Fulfill(T aValue)
			{
				m_Promise.Settle(PromiseState.Fulfilled, aValue, null);
			}

			public void Fulfill()
			{
				Fulfill(default(T));
			}

			public void Reject(Exception aError)
			{
				m_Promise.Settle(PromiseState.Rejected, default(T), aError);
			}
		}

		private readonly List<Action> m_Callbacks = new List<Action>();
		private readonly object m_Lock = new object();

		public PromiseState State { get; private set; }
		public T Value { get; private set; }
		public Exception Error { get; private set; }

		/// <summary>
		/// The executor runs synchronously inside the constructor. If it throws, the promise is
		/// rejected, unless the executor had already settled it, in which case that Reject is
		/// ignored.
		/// </summary>
		public Promise(Action<Resolver> aExecutor)
		{
			Resolver resolver = new Resolver(this);
			try
			{
				aExecutor(resolver);
			}
			catch (Exception e)
			{
				resolver.Reject(e);
			}
		}

		public Promise(T aValue)
		{
			State = PromiseState.Fulfilled;
			Value = aValue;
		}

		public Promise(Exception aError)
		{
			State = PromiseState.Rejected;
			Error = aError;
		}

		private void Settle(PromiseState aState, T aValue, Exception aError)
		{
			Action[] callbacks;
			lock (m_Lock)
			{
				if (State != PromiseState.Pending)
				{
					return;
				}
				Value = aValue;
				Error = aError;
				State = aState;
				// The callbacks are copied and cleared inside the lock but run outside it, so a
				// callback that chains further or settles another promise does not run while this
				// lock is held.
				callbacks = m_Callbacks.ToArray();
				m_Callbacks.Clear();
			}
			foreach (Action callback in callbacks)
			{
				callback();
			}
		}

		/// <summary>
		/// The pending check and the enqueue share the lock with Settle. Without that, a callback
		/// added just after Settle copied the list would never run.
		/// </summary>
		private void WhenSettled(Action aCallback)
		{
			lock (m_Lock)
			{
				if (State == PromiseState.Pending)
				{
					m_Callbacks.Add(aCallback);
					return;
				}
			}
			aCallback();
		}

		public Promise<T> Then(Action<T> aOnFulfilled)
		{
			return new Promise<T>(resolver => WhenSettled(() =>
			{
				if (State == PromiseState.Rejected)
				{
					resolver.Reject(Error);
					return;
				}
				try
				{
					// The chained promise is fulfilled with this promise's own Value, not with
					// anything the callback produces.
					aOnFulfilled(Value);
					resolver.Fulfill(Value);
				}
				catch (Exception e)
				{
					resolver.Reject(e);
				}
			}));
		}

		public Promise<TNext> Then<TNext>(Func<T, Promise<TNext>> aOnFulfilled)
		{
			return new Promise<TNext>(resolver => WhenSettled(() =>
			{
				if (State == PromiseState.Rejected)
				{
					resolver.Reject(Error);
					return;
				}
				try
				{
					// The returned inner promise's outcome is forwarded to the chained promise. If
					// aOnFulfilled returns null, the NullReferenceException is caught below and
					// rejects it.
					aOnFulfilled(Value).Then((TNext value) => resolver.Fulfill(value)).Catch(resolver.Reject);
				}
				catch (Exception e)
				{
					resolver.Reject(e);
				}
			}));
		}

		public Promise<T> Catch(Action<Exception> aOnRejected)
		{
			return new Promise<T>(resolver => WhenSettled(() =>
			{
				if (State == PromiseState.Fulfilled)
				{
					resolver.Fulfill(Value);
					return;
				}
				try
				{
					aOnRejected(Error);
					// A handler that returns normally recovers the chain: the result is fulfilled
					// with Value, which is default(T) after a rejection.
					resolver.Fulfill(Value);
				}
				catch (Exception e)
				{
					resolver.Reject(e);
				}
			}));
		}
	}

	/// <summary>
	/// Then with a callback that takes no value.
	/// </summary>
	public static class PromiseExtensions
	{
		public static Promise<T> Then<T>(this Promise<T> aPromise, Action aOnFulfilled)
		{
			return aPromise.Then(value => aOnFulfilled());
		}
	}
}

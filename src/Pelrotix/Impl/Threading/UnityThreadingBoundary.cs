/*
 * Lets any thread hand work to the main thread: Update drains a locked queue each frame, and each
 * promise here is settled from there, even for work run with Task.Run.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

namespace Pelrotix.Impl.Threading
{
	/// <summary>
	/// Runs the queued work in Update, on the main thread; background work runs as a task whose end
	/// is queued.
	/// </summary>
	public class UnityThreadingBoundary : MonoBehaviour, IThreadingBoundary
	{
		private readonly Queue<Action> m_Queue = new Queue<Action>();

		public Promise<Void> QueueOnMainThread(Action a_Action)
		{
			return new Promise<Void>(resolver => Enqueue(() => Settle(a_Action, resolver)));
		}

		public Promise<Void> RunAsync(Action a_Action)
		{
			return new Promise<Void>(resolver => Task.Run(() =>
			{
				try
				{
					a_Action();
					// Settling is queued rather than done here, so the promise settles on the main
					// thread and not on the task's thread.
					Enqueue(() => resolver.Fulfill());
				}
				catch (Exception ex)
				{
					Enqueue(() => resolver.Reject(ex));
				}
			}));
		}

		private void Enqueue(Action a_Action)
		{
			lock (m_Queue)
			{
				m_Queue.Enqueue(a_Action);
			}
		}

		private static void Settle(Action a_Action, Promise<Void>.Resolver a_Resolver)
		{
			try
			{
				a_Action();
			}
			catch (Exception ex)
			{
				a_Resolver.Reject(ex);
				return;
			}
			a_Resolver.Fulfill();
		}

		private void Update()
		{
			Action[] actions;
			lock (m_Queue)
			{
				// Copying and clearing under the lock, then running outside it, lets actions
				// enqueue more work, which runs next frame.
				actions = m_Queue.ToArray();
				m_Queue.Clear();
			}
			foreach (Action action in actions)
			{
				action();
			}
		}
	}
}

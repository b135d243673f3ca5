using System;

namespace Pelrotix.Impl.Threading
{
	/// <summary>
	/// Runs work on the main thread or in the background; the promise settles on the main thread
	/// once the work is done, rejected if it threw.
	/// </summary>
	public interface IThreadingBoundary
	{
		Promise<Void> QueueOnMainThread(Action a_Action);
		Promise<Void> RunAsync(Action a_Action);
	}
}

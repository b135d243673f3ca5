using System;

namespace Pelrotix.Impl.AppState
{
	/// <summary>
	/// Tells listeners when the application gains or loses focus, pauses, resumes or quits.
	/// </summary>
	public interface IAppStateBoundary
	{
		void AddListener(AppStateCallbackType a_CallbackType, Action<Void> a_Del);
	}
}

namespace Pelrotix.Impl.AppState
{
	/// <summary>
	/// The changes of the application's state that listeners can wait for.
	/// </summary>
	public enum AppStateCallbackType
	{
		APP_GOT_FOCUS,
		APP_LOST_FOCUS,
		APP_PAUSE,
		APP_UNPAUSE,
		APP_QUIT
	}
}

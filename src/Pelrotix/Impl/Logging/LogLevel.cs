namespace Pelrotix.Impl.Logging
{
	/// <summary>
	/// The least severe kind of SDK message that is written; Off writes none.
	/// </summary>
	public enum LogLevel
	{
		Debug,
		Info,
		Warn,
		Error,
		Off
	}
}

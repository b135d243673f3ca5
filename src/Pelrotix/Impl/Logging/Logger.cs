using System.Diagnostics;

namespace Pelrotix.Impl.Logging
{
	/// <summary>
	/// Writes the SDK's messages to the Unity log when they are at least as severe as the log level.
	/// </summary>
	public static class Logger
	{
		private static LogLevel s_LogLevel = LogLevel.Warn;

		public static void SetLogLevel(LogLevel a_LogLevel)
		{
			s_LogLevel = a_LogLevel;
		}

		public static void Debug(string a_Message)
		{
			Write(LogLevel.Debug, a_Message);
		}

		public static void Info(string a_Message)
		{
			Write(LogLevel.Info, a_Message);
		}

		public static void Warn(string a_Message)
		{
			Write(LogLevel.Warn, a_Message);
		}

		// Names the method a_CallerDepth frames up the stack from this one as the warning's source.
		public static void Warn(string a_Message, int a_CallerDepth)
		{
			Write(LogLevel.Warn, a_Message + " (in " + new StackFrame(a_CallerDepth).GetMethod().Name + ")");
		}

		public static void Error(string a_Message)
		{
			Write(LogLevel.Error, a_Message);
		}

		private static void Write(LogLevel a_Level, string a_Message)
		{
			if (a_Level < s_LogLevel)
			{
				return;
			}
			string message = "[Pelrotix] " + a_Message;
			if (a_Level == LogLevel.Error)
			{
				UnityEngine.Debug.LogError(message);
			}
			else if (a_Level == LogLevel.Warn)
			{
				UnityEngine.Debug.LogWarning(message);
			}
			else
			{
				UnityEngine.Debug.Log(message);
			}
		}
	}
}

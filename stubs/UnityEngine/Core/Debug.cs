// Stand-in for Unity's UnityEngine.Debug: writes the game's log to the console, and to the
// listeners that the start and the tests add.
using System;

namespace UnityEngine
{
	public enum LogType
	{
		Error,
		Assert,
		Warning,
		Log,
		Exception
	}

	public static class Debug
	{
		// Called with each message and its type; the console writer is the first listener.
		public static event Action<string, LogType> LogReceived;

		public static bool WriteToConsole { get; set; } = true;

		private static void Write(object aMessage, LogType aType)
		{
			string text = aMessage == null ? "Null" : aMessage.ToString();
			if (WriteToConsole)
			{
				string prefix = aType == LogType.Log ? string.Empty : aType + ": ";
				Console.WriteLine(prefix + text);
			}
			LogReceived?.Invoke(text, aType);
		}

		public static void Log(object aMessage)
		{
			Write(aMessage, LogType.Log);
		}

		public static void LogWarning(object aMessage)
		{
			Write(aMessage, LogType.Warning);
		}

		public static void LogError(object aMessage)
		{
			Write(aMessage, LogType.Error);
		}

		public static void LogException(Exception aException)
		{
			Write(aException, LogType.Exception);
		}
	}
}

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

		public static bool isDebugBuild
		{
			get { return true; }
		}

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

		public static void Log(object aMessage, Object aContext)
		{
			Write(aMessage, LogType.Log);
		}

		public static void LogFormat(string aFormat, params object[] aArgs)
		{
			Write(string.Format(aFormat, aArgs), LogType.Log);
		}

		public static void LogWarning(object aMessage)
		{
			Write(aMessage, LogType.Warning);
		}

		public static void LogWarning(object aMessage, Object aContext)
		{
			Write(aMessage, LogType.Warning);
		}

		public static void LogWarningFormat(string aFormat, params object[] aArgs)
		{
			Write(string.Format(aFormat, aArgs), LogType.Warning);
		}

		public static void LogError(object aMessage)
		{
			Write(aMessage, LogType.Error);
		}

		public static void LogError(object aMessage, Object aContext)
		{
			Write(aMessage, LogType.Error);
		}

		public static void LogErrorFormat(string aFormat, params object[] aArgs)
		{
			Write(string.Format(aFormat, aArgs), LogType.Error);
		}

		public static void LogException(Exception aException)
		{
			Write(aException, LogType.Exception);
		}

		public static void LogException(Exception aException, Object aContext)
		{
			Write(aException, LogType.Exception);
		}

		public static void Assert(bool aCondition)
		{
			if (!aCondition)
			{
				Write("Assertion failed", LogType.Assert);
			}
		}

		public static void Assert(bool aCondition, object aMessage)
		{
			if (!aCondition)
			{
				Write(aMessage, LogType.Assert);
			}
		}

		public static void DrawLine(Vector3 aStart, Vector3 aEnd, Color aColor = default(Color), float aDuration = 0f, bool aDepthTest = true)
		{
		}

		public static void DrawRay(Vector3 aStart, Vector3 aDirection, Color aColor = default(Color), float aDuration = 0f, bool aDepthTest = true)
		{
		}

		public static void Break()
		{
		}
	}
}

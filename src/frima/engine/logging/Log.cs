using UnityEngine;

namespace frima.engine.logging
{
	/// <summary>
	/// The engine's log: each message goes to the Unity log under its key.
	/// </summary>
	public static class Log
	{
		public static void Error(object aKey, string aMessage)
		{
			Debug.LogError("[" + aKey + "] " + aMessage);
		}
	}
}

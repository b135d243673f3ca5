using UnityEngine;

namespace FrimaEngine
{
	/// <summary>
	/// Time that the game's time scale does not slow.
	/// </summary>
	public static class RealTime
	{
		public static float time
		{
			get { return Time.unscaledTime; }
		}

		public static float deltaTime
		{
			get { return Time.unscaledDeltaTime; }
		}
	}
}

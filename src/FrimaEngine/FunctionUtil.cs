using System;

namespace FrimaEngine
{
	/// <summary>
	/// Calls a callback that may be null.
	/// </summary>
	public static class FunctionUtil
	{
		public static void SafeInvoke(this Action aAction)
		{
			if (aAction != null)
			{
				aAction();
			}
		}

		public static void SafeInvoke<T>(this Action<T> aAction, T aArg)
		{
			if (aAction != null)
			{
				aAction(aArg);
			}
		}
	}
}

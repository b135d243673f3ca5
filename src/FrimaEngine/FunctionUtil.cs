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

		public static void SafeInvoke<T1, T2>(this Action<T1, T2> aAction, T1 aArg1, T2 aArg2)
		{
			if (aAction != null)
			{
				aAction(aArg1, aArg2);
			}
		}
	}
}

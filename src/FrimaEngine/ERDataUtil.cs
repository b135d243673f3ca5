using System;

namespace FrimaEngine
{
	/// <summary>
	/// The asset named by an enum value: Resources/&lt;enum type&gt;/&lt;value&gt;.
	/// </summary>
	public static class ERDataUtil
	{
		public static RData ToRData(Enum aValue)
		{
			return new RData(aValue.GetType().Name, aValue.ToString(), null);
		}
	}
}

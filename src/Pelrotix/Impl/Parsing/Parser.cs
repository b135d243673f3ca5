using System;
using System.Globalization;

namespace Pelrotix.Impl.Parsing
{
	/// <summary>
	/// Reads a value of the type asked from its text: strings as they are, enums by name or number,
	/// other values in the invariant culture.
	/// </summary>
	public static class Parser
	{
		public static T Parse<T>(string a_Text)
		{
			Type type = typeof(T);
			if (type == typeof(string))
			{
				return (T)(object)a_Text;
			}
			if (type.IsEnum)
			{
				return (T)Enum.Parse(type, a_Text, true);
			}
			return (T)Convert.ChangeType(a_Text, type, CultureInfo.InvariantCulture);
		}
	}
}

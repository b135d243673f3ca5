using System.Collections.Generic;

namespace FrimaEngine
{
	/// <summary>
	/// Writes collections for the log.
	/// </summary>
	public static class EnumerableExtensions
	{
		/// <summary>The elements, separated by commas, in brackets.</summary>
		public static string ToStringElement<T>(this IEnumerable<T> aElements)
		{
			return "[" + string.Join(", ", aElements) + "]";
		}
	}
}

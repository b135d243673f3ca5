using System.Collections.Generic;

namespace FrimaEngine
{
	/// <summary>
	/// Writes a collection as text: its elements between brackets, separated by commas.
	/// </summary>
	public static class ListExtensions
	{
		public static string ToStringElement<T>(this IEnumerable<T> aElements)
		{
			return "[" + string.Join(", ", aElements) + "]";
		}
	}
}

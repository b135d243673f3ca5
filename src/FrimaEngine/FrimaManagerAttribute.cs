using System;

namespace FrimaEngine
{
	/// <summary>
	/// Marks a class as one of the game's managers.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, Inherited = false)]
	public class FrimaManagerAttribute : Attribute
	{
	}
}

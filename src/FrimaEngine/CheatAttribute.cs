using System;

namespace FrimaEngine
{
	/// <summary>
	/// Marks a method (an action) or a field (a value, with its default) that the cheat menu
	/// offers, under a category and a name.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method | AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = true)]
	public class CheatAttribute : Attribute
	{
		public CheatAttribute(string aCategory, string aName)
		{
		}

		public CheatAttribute(string aCategory, string aName, object aDefaultValue) : this(aCategory, aName)
		{
		}
	}
}

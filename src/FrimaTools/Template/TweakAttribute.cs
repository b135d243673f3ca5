using System;

namespace FrimaTools.Template
{
	/// <summary>
	/// Marks a field as a design value that tweaking tools show, under its category.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field)]
	public class TweakAttribute : Attribute
	{
		public TweakAttribute(string aCategory)
		{
		}
	}
}

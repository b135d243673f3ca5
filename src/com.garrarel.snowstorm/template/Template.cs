using System;

namespace com.garrarel.snowstorm.template
{
	/// <summary>
	/// Game data served by the templates census: each template has a unique Id and the fields of
	/// its type.
	/// </summary>
	[Serializable]
	public abstract class Template
	{
		public string Id;
	}
}

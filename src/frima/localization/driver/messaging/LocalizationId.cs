using System;

namespace frima.localization.driver.messaging
{
	/// <summary>
	/// A localized string that data names: its section and its key.
	/// </summary>
	[Serializable]
	public class LocalizationId
	{
		public string sectionName;
		public string stringGuid;

		public override string ToString()
		{
			return "[LocalizationId sectionName=\"" + sectionName + "\", stringGuid=\"" + stringGuid + "\"]";
		}
	}
}

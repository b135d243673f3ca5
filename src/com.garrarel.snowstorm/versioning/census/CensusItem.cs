using System;

namespace com.garrarel.snowstorm.versioning.census
{
	/// <summary>
	/// One file of a versioning census: its kind (TEMPLATE...), the type of the data it holds
	/// and its path in the versioning tree.
	/// </summary>
	[Serializable]
	public class CensusItem
	{
		public string id;
		public string type;
		public string dataType;
		public string path;

		public override string ToString()
		{
			return "[CensusItem id=\"" + id + "\", type=\"" + type + "\", dataType=\"" + dataType + "\", path=\"" + path + "\"]";
		}
	}
}

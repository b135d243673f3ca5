using System;

namespace com.garrarel.snowstorm.versioning.loaders
{
	/// <summary>
	/// Loads the text of a versioning JSON file by its path in the versioning tree; the callback
	/// gets whether it was loaded and the text.
	/// </summary>
	public abstract class JSONLoader
	{
		public abstract void Load(string aPath, Action<bool, string> aCallback);
	}
}

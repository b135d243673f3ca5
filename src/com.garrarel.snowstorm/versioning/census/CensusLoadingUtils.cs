/*
 * Reads a census file through the given loader and, when it parses, stores its items in the census
 * cache under aVersion, then reports the outcome to the optional callback.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using com.garrarel.snowstorm.versioning.loaders;
using UnityEngine;

namespace com.garrarel.snowstorm.versioning.census
{
	/// <summary>
	/// Loads a census file ({ "items": [ census items ] }) into the census cache.
	/// </summary>
	public static class CensusLoadingUtils
	{
		private class CensusFile
		{
			public List<CensusItem> items;
		}

		public static void Load(string aPath, int aVersion, JSONLoader aLoader, Action<bool> aCallback)
		{
			aLoader.Load(aPath, delegate(bool aSuccess, string aText)
			{
				if (aSuccess)
				{
					try
					{
						CensusFile census = JsonSerializer.Deserialize<CensusFile>(aText, new JsonSerializerOptions { IncludeFields = true });
						CensusCache.Instance.Set(aVersion, census.items);
					}
					catch (JsonException e)
					{
						Debug.LogError("CensusLoadingUtils: " + aPath + ": " + e.Message);
						// A parse failure counts as a failed load, so the callback gets false and
						// nothing is cached.
						aSuccess = false;
					}
				}
				if (aCallback != null)
				{
					aCallback(aSuccess);
				}
			});
		}
	}
}

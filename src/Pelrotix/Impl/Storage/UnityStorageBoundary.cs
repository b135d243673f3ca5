/*
 * Stores each StorageKey under the prefix plus its enum name, such as Pelrotix.INSTALL_ID, saving
 * to disk after every write or delete.
 */
using UnityEngine;

namespace Pelrotix.Impl.Storage
{
	/// <summary>
	/// Keeps the SDK's values in PlayerPrefs, saved at once.
	/// </summary>
	public class UnityStorageBoundary : MonoBehaviour, IStorageBoundary
	{
		private const string KEY_PREFIX = "Pelrotix.";

		public string Retrieve(StorageKey a_Key)
		{
			// HasKey is checked so that a key never stored reads as null rather than an empty
			// string.
			return PlayerPrefs.HasKey(KEY_PREFIX + a_Key) ? PlayerPrefs.GetString(KEY_PREFIX + a_Key) : null;
		}

		public void Store(StorageKey a_Key, string a_Value)
		{
			if (a_Value == null)
			{
				PlayerPrefs.DeleteKey(KEY_PREFIX + a_Key);
			}
			else
			{
				PlayerPrefs.SetString(KEY_PREFIX + a_Key, a_Value);
			}
			PlayerPrefs.Save();
		}
	}
}

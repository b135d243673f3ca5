using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace FrimaEngine
{
	/// <summary>
	/// Loads a list of assets once begun, one a frame, counting how many are loaded; a prefab
	/// of the list (the game's managers) is launched: instantiated under the launcher, under
	/// its own name.
	/// </summary>
	public class RDataLauncher : UnityBehaviour
	{
		public List<RData> m_ToLoad = new List<RData>();

		private readonly List<Object> m_Loaded = new List<Object>();

		public int CountObjectLoading
		{
			get { return m_ToLoad.Count; }
		}

		public int ProgressionLoading { get; private set; }

		public void Begin()
		{
			ProgressionLoading = 0;
			m_Loaded.Clear();
			StartCoroutine(LoadAll());
		}

		private IEnumerator LoadAll()
		{
			foreach (RData data in m_ToLoad)
			{
				Object asset = data.Load();
				GameObject prefab = asset as GameObject;
				if (prefab != null)
				{
					GameObject instance = Instantiate(prefab, transform);
					instance.name = prefab.name;
					asset = instance;
				}
				m_Loaded.Add(asset);
				++ProgressionLoading;
				yield return null;
			}
		}
	}
}

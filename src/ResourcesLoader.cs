using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Loads the game's configuration assets that its list names, and keeps them loaded.
/// </summary>
public class ResourcesLoader : MonoSingleton<ResourcesLoader>
{
	public List<RData> m_Configs = new List<RData>();

	private readonly List<Object> m_Loaded = new List<Object>();

	protected override void Init()
	{
		DontDestroyOnLoad(gameObject);
	}

	public void LoadConfig()
	{
		// Cleared first so calling again replaces the held assets rather than adding duplicates.
		m_Loaded.Clear();
		foreach (RData config in m_Configs)
		{
			m_Loaded.Add(config.Load());
		}
	}
}

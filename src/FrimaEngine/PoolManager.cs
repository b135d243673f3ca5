using System.Collections.Generic;
using UnityEngine;

namespace FrimaEngine
{
	/// <summary>
	/// Holds the game's pool groups by name, each on a child object kept across levels.
	/// </summary>
	public class PoolManager : MonoSingleton<PoolManager>
	{
		private readonly Dictionary<string, PoolGroup> m_Groups = new Dictionary<string, PoolGroup>();

		protected override void Init()
		{
			DontDestroyOnLoad(gameObject);
		}

		/// <summary>The group of that name, made when asked first.</summary>
		public PoolGroup GetPoolGroup(string aName)
		{
			PoolGroup group;
			if (!m_Groups.TryGetValue(aName, out group) || group == null)
			{
				GameObject holder = new GameObject(aName);
				holder.transform.SetParent(transform, false);
				group = holder.AddComponent<PoolGroup>();
				m_Groups[aName] = group;
			}
			return group;
		}

		public void DestroyPoolGroup(string aName)
		{
			PoolGroup group;
			if (m_Groups.TryGetValue(aName, out group))
			{
				m_Groups.Remove(aName);
				if (group != null)
				{
					group.RemoveAllPools();
					Destroy(group.gameObject);
				}
			}
		}
	}
}

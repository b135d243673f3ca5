/*
 * Moves instances of one prefab between a waiting list and a given-out list. GetInstance takes the
 * most recently returned waiting instance, or makes a new one when none is waiting.
 * ReleaseInstance tells the instance's poolable components, parks it inactive and makes it
 * available again. Instances leave the pool still inactive, and the caller activates them.
 */
using System.Collections.Generic;
using UnityEngine;

namespace FrimaEngine
{
	/// <summary>
	/// A pool that makes its instances up front (unless its option says otherwise) and makes
	/// more when all are taken.
	/// </summary>
	public class BasicPool : IPool
	{
		protected GameObject m_Prefab;
		protected Transform m_Root;
		protected Vector3 m_WaitPosition;
		protected readonly List<GameObject> m_Available = new List<GameObject>();
		// Instances given out, oldest first.
		protected readonly List<GameObject> m_InUse = new List<GameObject>();

		public bool IsInitialized
		{
			get { return m_Prefab != null; }
		}

		public virtual void Init(GameObject aPrefab, int aCount, BasicPoolOption aOption, Transform aRoot)
		{
			m_Prefab = aPrefab;
			m_Root = aRoot;
			m_WaitPosition = aOption != null ? aOption.m_PreloadPosition : Vector3.zero;
			// With no option, aCount instances are preloaded at the origin. With an option, the
			// count preloaded is still aCount, not m_PreloadCount.
			if (aOption == null || aOption.m_DoPreload)
			{
				for (int i = 0; i < aCount; ++i)
				{
					m_Available.Add(MakeInstance());
				}
			}
		}

		protected GameObject MakeInstance()
		{
			GameObject instance = Object.Instantiate(m_Prefab, m_Root, false);
			instance.name = m_Prefab.name;
			Wait(instance);
			return instance;
		}

		protected void Wait(GameObject aInstance)
		{
			aInstance.SetActive(false);
			// Reparenting keeps the local values, and the world position is then overwritten, so
			// every waiting instance sits at the same spot.
			aInstance.transform.SetParent(m_Root, false);
			aInstance.transform.position = m_WaitPosition;
		}

		// Tells the instance's poolable components that it is back in the pool.
		protected static void EnterPool(GameObject aInstance)
		{
			foreach (IPoolableObject poolable in aInstance.GetComponentsInChildren<IPoolableObject>(true))
			{
				poolable.OnEnterPool();
			}
		}

		public virtual GameObject GetInstance()
		{
			if (m_Prefab == null)
			{
				return null;
			}
			GameObject instance;
			if (m_Available.Count > 0)
			{
				instance = m_Available[m_Available.Count - 1];
				m_Available.RemoveAt(m_Available.Count - 1);
			}
			else
			{
				instance = MakeInstance();
			}
			m_InUse.Add(instance);
			return instance;
		}

		public virtual bool ReleaseInstance(GameObject aInstance)
		{
			// Remove fails for an instance this pool did not give out or has already taken back,
			// so a second release returns false and adds no duplicate.
			if (!m_InUse.Remove(aInstance))
			{
				return false;
			}
			// A destroyed instance is dropped from the in-use list but not made available again,
			// and the release still reports success.
			if (aInstance != null)
			{
				EnterPool(aInstance);
				Wait(aInstance);
				m_Available.Add(aInstance);
			}
			return true;
		}

		public void ReleaseAll()
		{
			// Iterates over a copy, because ReleaseInstance removes from m_InUse.
			foreach (GameObject instance in m_InUse.ToArray())
			{
				ReleaseInstance(instance);
			}
		}

		public void Destroy()
		{
			// m_Prefab stays set, so the pool still reports itself initialized, and a later
			// GetInstance makes new instances.
			m_Available.AddRange(m_InUse);
			m_InUse.Clear();
			foreach (GameObject instance in m_Available)
			{
				if (instance != null)
				{
					Object.Destroy(instance);
				}
			}
			m_Available.Clear();
		}
	}
}

using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace FrimaEngine
{
	/// <summary>
	/// A named group of pools, each keyed by the asset (RData) of its prefab or by an id of the
	/// caller's. A pool of an asset is made when the group loads; GetInstance takes an instance
	/// out of a pool (active, its IPoolableObject components told, then sent OnObjectActivated once
	/// placed), ReleaseInstance puts it back.
	/// </summary>
	public class PoolGroup : UnityBehaviour
	{
		private class PendingPool
		{
			public RData m_RData;
			public int m_Count;
			public BasicPoolOption m_Option;
		}

		private readonly Dictionary<object, IPool> m_Pools = new Dictionary<object, IPool>();
		private readonly Dictionary<IPool, PendingPool> m_Pending = new Dictionary<IPool, PendingPool>();

		#region Pools

		public bool HasPool(object aId)
		{
			return aId != null && m_Pools.ContainsKey(aId);
		}

		/// <summary>Adds a pool of the asset's prefab, made when the group loads.</summary>
		public IPool AddPool(RData aData, int aCount, BasicPoolOption aOption = null)
		{
			IPool pool = CreatePool(aData, aOption);
			m_Pending[pool] = new PendingPool { m_RData = aData, m_Count = aCount, m_Option = aOption };
			return pool;
		}

		/// <summary>Adds a pool of a prefab at hand, under the caller's id, made at once.</summary>
		public IPool AddPool(GameObject aPrefab, object aId, int aCount, BasicPoolOption aOption = null)
		{
			IPool pool = CreatePool(aId, aOption);
			pool.Init(aPrefab, aCount, aOption, transform);
			return pool;
		}

		private IPool CreatePool(object aId, BasicPoolOption aOption)
		{
			RemovePool(aId);
			IPool pool = (IPool)Activator.CreateInstance(aOption != null && aOption.m_PoolType != null ? aOption.m_PoolType : typeof(BasicPool));
			m_Pools[aId] = pool;
			return pool;
		}

		/// <summary>Makes the pools added since the last load, one a frame, then calls back.</summary>
		public Coroutine Load(Action<PoolGroup> aCallback)
		{
			return StartCoroutine(LoadPools(aCallback));
		}

		private IEnumerator LoadPools(Action<PoolGroup> aCallback)
		{
			foreach (IPool pool in new List<IPool>(m_Pending.Keys))
			{
				InitPending(pool);
				yield return null;
			}
			aCallback?.Invoke(this);
		}

		private void InitPending(IPool aPool)
		{
			PendingPool pending;
			if (!m_Pending.TryGetValue(aPool, out pending))
			{
				return;
			}
			m_Pending.Remove(aPool);
			GameObject prefab = pending.m_RData.Load() as GameObject;
			if (prefab != null)
			{
				aPool.Init(prefab, pending.m_Count, pending.m_Option, transform);
			}
		}

		public void RemovePool(object aId)
		{
			IPool pool;
			if (aId != null && m_Pools.TryGetValue(aId, out pool))
			{
				m_Pools.Remove(aId);
				m_Pending.Remove(pool);
				pool.Destroy();
			}
		}

		public void RemoveAllPools()
		{
			foreach (object id in new List<object>(m_Pools.Keys))
			{
				RemovePool(id);
			}
		}

		/// <summary>Puts back every instance given out by the group's pools.</summary>
		public void Clear()
		{
			foreach (IPool pool in m_Pools.Values)
			{
				pool.ReleaseAll();
			}
		}

		#endregion

		#region Instances

		public GameObject GetInstance(object aId, Transform aParent)
		{
			GameObject instance = Take(aId);
			if (instance != null)
			{
				instance.transform.SetParent(aParent, false);
				ExitPool(instance);
			}
			return instance;
		}

		public GameObject GetInstance(object aId, Vector3 aPosition, Quaternion aRotation, Transform aParent = null)
		{
			GameObject instance = Take(aId);
			if (instance != null)
			{
				instance.transform.SetParent(aParent, false);
				instance.transform.position = aPosition;
				instance.transform.rotation = aRotation;
				ExitPool(instance);
			}
			return instance;
		}

		public GameObject GetInstance(object aId, Vector3 aPosition, Quaternion aRotation, Vector3 aScale, Transform aParent)
		{
			GameObject instance = Take(aId);
			if (instance != null)
			{
				instance.transform.SetParent(aParent, false);
				instance.transform.position = aPosition;
				instance.transform.rotation = aRotation;
				instance.transform.localScale = aScale;
				ExitPool(instance);
			}
			return instance;
		}

		private GameObject Take(object aId)
		{
			IPool pool;
			if (aId == null || !m_Pools.TryGetValue(aId, out pool))
			{
				Debug.LogError("PoolGroup " + name + ": no pool for " + aId);
				return null;
			}
			if (!pool.IsInitialized)
			{
				InitPending(pool);
			}
			return pool.GetInstance();
		}

		private static void ExitPool(GameObject aInstance)
		{
			aInstance.SetActive(true);
			foreach (IPoolableObject poolable in aInstance.GetComponentsInChildren<IPoolableObject>(true))
			{
				poolable.OnExitPool();
			}
			aInstance.SendMessage("OnObjectActivated", SendMessageOptions.DontRequireReceiver);
		}

		/// <summary>Puts the instance back in the pool that gave it.</summary>
		public void ReleaseInstance(GameObject aInstance)
		{
			foreach (IPool pool in m_Pools.Values)
			{
				if (pool.ReleaseInstance(aInstance))
				{
					return;
				}
			}
		}

		public void ReleaseInstance(object aId, GameObject aInstance)
		{
			IPool pool;
			if (aId != null && m_Pools.TryGetValue(aId, out pool))
			{
				pool.ReleaseInstance(aInstance);
			}
		}

		#endregion

		protected override void OnDestroy()
		{
			RemoveAllPools();
			base.OnDestroy();
		}
	}
}

using System.Collections.Generic;
using UnityEngine;

namespace FrimaEngine
{
	/// <summary>
	/// A pool of at most CurrentCap instances in use: when all are taken, the oldest instance
	/// given out is taken back and given again. The cap can change while the pool lives.
	/// </summary>
	public class DynamicCyclingPool : BasicPool
	{
		public int CurrentCap { get; set; }

		public override void Init(GameObject aPrefab, int aCount, BasicPoolOption aOption, Transform aRoot)
		{
			CurrentCap = aCount;
			int preload = aOption != null && aOption.m_DoPreload ? Mathf.Max(aCount, aOption.m_PreloadCount) : aCount;
			base.Init(aPrefab, preload, null, aRoot);
			m_WaitPosition = aOption != null ? aOption.m_PreloadPosition : Vector3.zero;
			m_Available.ForEach(Wait);
		}

		public override GameObject GetInstance()
		{
			if (m_Prefab == null)
			{
				return null;
			}
			if (m_InUse.Count >= Mathf.Max(1, CurrentCap))
			{
				GameObject oldest = m_InUse[0];
				m_InUse.RemoveAt(0);
				if (oldest != null)
				{
					EnterPool(oldest);
					Wait(oldest);
					m_InUse.Add(oldest);
					return oldest;
				}
			}
			return base.GetInstance();
		}

		/// <summary>Every instance the pool holds, given out or waiting.</summary>
		public List<GameObject> GetAllAvailableInstance()
		{
			List<GameObject> all = new List<GameObject>(m_Available);
			all.AddRange(m_InUse);
			return all;
		}
	}
}

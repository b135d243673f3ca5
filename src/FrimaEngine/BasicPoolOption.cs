using System;
using UnityEngine;

namespace FrimaEngine
{
	/// <summary>
	/// How a pool is made: the pool class, and whether it makes its instances when created
	/// (how many, where they wait) or one by one when asked.
	/// </summary>
	public class BasicPoolOption
	{
		public readonly Type m_PoolType;
		public readonly bool m_DoPreload;
		public readonly int m_PreloadCount;
		public readonly Vector3 m_PreloadPosition;

		public BasicPoolOption(Type poolType, bool doPreload, int preloadCount, Vector3 preloadPosition)
		{
			m_PoolType = poolType;
			m_DoPreload = doPreload;
			m_PreloadCount = preloadCount;
			m_PreloadPosition = preloadPosition;
		}
	}
}

using System;
using UnityEngine;

namespace FrimaEngine
{
	/// <summary>
	/// The option of a DynamicCyclingPool: a pool of a capped size that reuses its oldest instance
	/// when all are taken.
	/// </summary>
	public class DynamicCyclingPoolOption : BasicPoolOption
	{
		public DynamicCyclingPoolOption(Type poolType, bool doPreload, int preloadCount, Vector3 preloadPosition)
			: base(poolType, doPreload, preloadCount, preloadPosition)
		{
		}
	}
}

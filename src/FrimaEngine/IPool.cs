using UnityEngine;

namespace FrimaEngine
{
	/// <summary>
	/// A pool of instances of one prefab, waiting inactive under the pool's root.
	/// </summary>
	public interface IPool
	{
		/// <summary>Gives the pool its prefab and root, and preloads its instances as its option says.</summary>
		void Init(GameObject aPrefab, int aCount, BasicPoolOption aOption, Transform aRoot);

		bool IsInitialized { get; }

		/// <summary>Takes an instance out of the pool; null when none is left.</summary>
		GameObject GetInstance();

		/// <summary>Puts back an instance that this pool gave; false when it is not one of its own.</summary>
		bool ReleaseInstance(GameObject aInstance);

		/// <summary>Puts back every instance given out.</summary>
		void ReleaseAll();

		/// <summary>Destroys every instance of the pool.</summary>
		void Destroy();
	}
}

using UnityEngine;

namespace FrimaEngine
{
	/// <summary>
	/// A basic pool that logs each instance it gives out and takes back, with its counts.
	/// </summary>
	public class DebugPool : BasicPool
	{
		public override GameObject GetInstance()
		{
			GameObject instance = base.GetInstance();
			Debug.Log("DebugPool : get " + (instance != null ? instance.name : "nothing") + " (in use " + m_InUse.Count + ", available " + m_Available.Count + ")");
			return instance;
		}

		public override bool ReleaseInstance(GameObject aInstance)
		{
			bool released = base.ReleaseInstance(aInstance);
			Debug.Log("DebugPool : release " + (aInstance != null ? aInstance.name : "nothing") + " (in use " + m_InUse.Count + ", available " + m_Available.Count + ")");
			return released;
		}
	}
}

using UnityEngine;

namespace FrimaEngine
{
	/// <summary>
	/// Base of the engine's scripts: a MonoBehaviour whose OnDestroy the scripts extend.
	/// </summary>
	public class UnityBehaviour : MonoBehaviour
	{
		protected virtual void OnDestroy()
		{
		}
	}
}

using UnityEngine;

namespace com.garrarel.snowstorm.versioning.unity.loaders.scripts
{
	/// <summary>
	/// The component that runs a Unity JSON loader's downloads on its GameObject.
	/// </summary>
	public class JSONLoadingScript : MonoBehaviour
	{
	}
}

using UnityEngine;

namespace FrimaEngine
{
	/// <summary>
	/// The version of the application bundle.
	/// </summary>
	public static class BundleVersion
	{
		public static string GetBundleVersion
		{
			get { return Application.version; }
		}
	}
}

// Stand-in for Unity's UnityEngine.Caching: the asset bundle cache is the run folder's cache folder.
using System.IO;

namespace UnityEngine
{
	public static class Caching
	{
		public static bool CleanCache()
		{
			string path = Application.temporaryCachePath;
			foreach (string file in Directory.GetFiles(path))
			{
				File.Delete(file);
			}
			return true;
		}
	}
}

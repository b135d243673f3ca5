// Stand-in for Unity's UnityEngine.SceneManagement: there are no scene files. Loading a scene
// (at the start of the next frame) destroys what was not kept with DontDestroyOnLoad, makes the
// scene active and raises sceneLoaded; the start or a test then builds the scene's objects.
using System;
using System.Linq;

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode
	{
		Single,
		Additive
	}

	public struct Scene
	{
		public string name { get; internal set; }
	}

	public static class SceneManager
	{
		private static Scene s_Active = new Scene { name = "Start" };
		private static Scene? s_Pending;
		private static LoadSceneMode s_PendingMode;
		private static AsyncOperation s_PendingOperation;

		public static event Action<Scene, LoadSceneMode> sceneLoaded;
		public static event Action<Scene> sceneUnloaded;
		public static event Action<Scene, Scene> activeSceneChanged;

		public static Scene GetActiveScene()
		{
			return s_Active;
		}

		public static AsyncOperation LoadSceneAsync(string aName, LoadSceneMode aMode = LoadSceneMode.Single)
		{
			s_Pending = new Scene { name = aName };
			s_PendingMode = aMode;
			s_PendingOperation = new AsyncOperation();
			return s_PendingOperation;
		}

		internal static void ProcessPendingLoad()
		{
			if (s_Pending == null)
			{
				return;
			}
			Scene scene = s_Pending.Value;
			LoadSceneMode mode = s_PendingMode;
			AsyncOperation operation = s_PendingOperation;
			s_Pending = null;
			if (mode == LoadSceneMode.Single)
			{
				foreach (GameObject go in GameObject.s_SceneObjects.ToArray())
				{
					if (go.transform.parent == null && !go.m_DontDestroyOnLoad)
					{
						go.DestroyNow();
					}
				}
				Scene previous = s_Active;
				sceneUnloaded?.Invoke(previous);
				s_Active = scene;
				Time.LevelLoaded();
				activeSceneChanged?.Invoke(previous, scene);
			}
			operation.isDone = true;
			sceneLoaded?.Invoke(scene, mode);
		}
	}
}

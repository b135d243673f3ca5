// The first scene, as the scene file would hold it: the Start scene's prefab
// (Resources/Scenes/Start: the Starter component, the objects its fields name, the managers and
// the cameras), instantiated under its own name. A level that the game loads later is built
// the same way from Resources/Scenes/<level name> when that prefab exists.
using UnityEngine;
using UnityEngine.SceneManagement;

public static class FirstScene
{
	public const string SCENES_FOLDER = "Scenes/";
	public const string START_SCENE = "Start";

	public static GameObject Build()
	{
		SceneManager.sceneLoaded -= OnSceneLoaded;
		SceneManager.sceneLoaded += OnSceneLoaded;
		return BuildScene(START_SCENE);
	}

	// Instantiates the scene's prefab and gives the copy the prefab's name.
	private static GameObject BuildScene(string aName)
	{
		GameObject prefab = Resources.Load<GameObject>(SCENES_FOLDER + aName);
		if (prefab == null)
		{
			return null;
		}
		GameObject scene = Object.Instantiate(prefab);
		scene.name = prefab.name;
		return scene;
	}

	private static void OnSceneLoaded(Scene aScene, LoadSceneMode aMode)
	{
		BuildScene(aScene.name);
	}
}

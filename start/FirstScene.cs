// The first scene, as the scene file would hold it: the main camera and the Starter component with
// the objects that its fields name.
using System;
using UnityEngine;

public static class FirstScene
{
	public static GameObject Build()
	{
		GameObject camera = new GameObject("Main Camera", typeof(Camera));
		camera.tag = "MainCamera";
		camera.transform.position = new Vector3(0f, 0f, -10f);

		Type starterType = Type.GetType("Starter, Assembly-CSharp");
		if (starterType == null)
		{
			Debug.Log("Starter is not in the build yet: the first scene holds only the main camera.");
			return camera;
		}
		GameObject starter = new GameObject("Starter");
		starter.AddComponent(starterType);
		return starter;
	}
}

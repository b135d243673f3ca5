/*
 * Static helpers that walk a GameObject's hierarchy depth-first by recursion: one tests whether an
 * object is the root or a descendant, one gathers every T component from root and descendants, and
 * one finds the first object with a given name. Inactive children are visited too.
 */
using UnityEngine;
using System.Collections.Generic;

public class GameObjectUtil : MonoBehaviour
{
	public GameObjectUtil ()
	{

	}

	/// <summary>
	/// /!\ THIS METHOD DOESN T IGNORE INACTIVE GAMEOBJECTS !!!
	/// </summary>
	public static bool IsGameObjectInChildrens(GameObject aGameObject, GameObject aSearchedGameObject)
	{
		// Unity's bool conversion makes a destroyed object count as false here, like null.
		if (aGameObject == false)
			return false;
			
		if (aGameObject == aSearchedGameObject)
			return true;

		for (int i = 0; i < aGameObject.transform.childCount; i++)
		{
			Transform theTransform = aGameObject.transform.GetChild(i);
			if (GameObjectUtil.IsGameObjectInChildrens(theTransform.gameObject, aSearchedGameObject))
			{
				return true;
			}
		}

		return false;
	}

	public static List<T> GetComponentsInChildsRecurse<T>(GameObject aGameObject)
	{
		List<T> theList = new List<T>();
		GetComponentsInChildsRecurse_Private(aGameObject, theList);
		
		return theList;
	}
	
	private static void GetComponentsInChildsRecurse_Private<T>(GameObject aGameObject, List<T> aList)
	{
		if (aGameObject == null)
			return;
			
		for (int i = 0; i < aGameObject.transform.childCount; i++)
		{
			// Children are recursed before this node's own components are added, so deeper
			// components come earlier in the list.
			GetComponentsInChildsRecurse_Private<T>(aGameObject.transform.GetChild(i).gameObject, aList);
		}
		
		T[] theComponents = aGameObject.GetComponents<T>();
		if (theComponents != null)
		{
			for (int i = 0; i < theComponents.Length; i++)
			{
				aList.Add(theComponents[i]);
			}
		}
		
	}

	public static GameObject FindNameGameObject(GameObject aSource, string aName)
	{
		if (aSource.name == aName)
		{
			return aSource;
		}

		for (int i = 0; i < aSource.transform.childCount; i++)
		{
			GameObject theGameObject = GameObjectUtil.FindNameGameObject(aSource.transform.GetChild(i).gameObject, aName);
			// The first match in depth-first order wins, so with duplicate names the earliest
			// child branch is returned.
			if (theGameObject)
				return theGameObject;
		}

		return null;
	}
}

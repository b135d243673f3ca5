// Stand-in for Unity's UnityEngine.ScriptableObject: a data asset (see Resources for its file form).
using System;

namespace UnityEngine
{
	public class ScriptableObject : Object
	{
		public static T CreateInstance<T>() where T : ScriptableObject
		{
			return (T)CreateInstance(typeof(T));
		}

		public static ScriptableObject CreateInstance(Type aType)
		{
			ScriptableObject instance = (ScriptableObject)Cloner.CreateInstance(aType);
			Cloner.FillSerializedDefaults(instance);
			Messages.SendScriptable(instance, "Awake");
			Messages.SendScriptable(instance, "OnEnable");
			return instance;
		}
	}
}

// Part of the Unity stand-in: Instantiate. A GameObject tree is cloned with its components'
// serialized fields (public or [SerializeField]); references to objects inside the tree point at
// their clones, references to anything else (assets) are kept.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	internal static class Cloner
	{
		private const BindingFlags FLAGS = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		private const int MAX_DEPTH = 10;

		internal static Object Clone(Object aOriginal, Transform aParent, bool aWorldSpace, Vector3? aPosition, Quaternion? aRotation)
		{
			if (aOriginal == null)
			{
				throw new ArgumentException("The Object you want to instantiate is null.");
			}
			GameObject source = aOriginal as GameObject ?? (aOriginal as Component)?.gameObject;
			if (source == null)
			{
				Object copy = (Object)CreateInstance(aOriginal.GetType());
				CopyFields(aOriginal, copy, new Dictionary<Object, Object>(), 0);
				copy.name = aOriginal.name + "(Clone)";
				return copy;
			}

			Dictionary<Object, Object> map = new Dictionary<Object, Object>();
			bool wasBuilding = PlayerLoop.s_BuildingAsset;
			PlayerLoop.s_BuildingAsset = true;
			GameObject clone;
			try
			{
				clone = CloneTree(source, map);
			}
			finally
			{
				PlayerLoop.s_BuildingAsset = wasBuilding;
			}
			foreach (KeyValuePair<Object, Object> pair in map)
			{
				if (pair.Key is Component && !(pair.Key is Transform))
				{
					CopyFields(pair.Key, pair.Value, map, 0);
				}
			}
			clone.name = source.name + "(Clone)";
			Transform transform = clone.transform;
			if (aParent != null)
			{
				transform.Reparent(aParent, aWorldSpace && !aPosition.HasValue);
			}
			if (aPosition.HasValue)
			{
				transform.position = aPosition.Value;
				transform.rotation = aRotation.Value;
			}
			if (aParent == null || !aParent.gameObject.m_IsAsset)
			{
				clone.EnterScene();
				clone.RefreshActiveState();
			}
			return aOriginal is GameObject ? clone : map[aOriginal];
		}

		private static GameObject CloneTree(GameObject aSource, Dictionary<Object, Object> aMap)
		{
			GameObject clone = new GameObject(aSource.name);
			clone.m_ActiveSelf = aSource.m_ActiveSelf;
			clone.tag = aSource.tag;
			clone.layer = aSource.layer;
			aMap[aSource] = clone;
			aMap[aSource.transform] = clone.transform;
			clone.transform.localPosition = aSource.transform.localPosition;
			clone.transform.localRotation = aSource.transform.localRotation;
			clone.transform.localScale = aSource.transform.localScale;
			foreach (Component component in aSource.m_Components)
			{
				if (component is Transform || component.m_Destroyed)
				{
					continue;
				}
				Component copy = clone.AddComponentWithoutMessages(component.GetType());
				if (component is Behaviour behaviour)
				{
					((Behaviour)copy).enabled = behaviour.enabled;
				}
				aMap[component] = copy;
			}
			foreach (Transform child in aSource.transform.m_Children)
			{
				CloneTree(child.gameObject, aMap).transform.Reparent(clone.transform, false);
			}
			return clone;
		}

		internal static object CreateInstance(Type aType)
		{
			try
			{
				return Activator.CreateInstance(aType, true);
			}
			catch (MissingMethodException)
			{
				return RuntimeHelpers.GetUninitializedObject(aType);
			}
		}

		private static bool IsEngineType(Type aType)
		{
			return aType.Assembly == typeof(Object).Assembly;
		}

		// The fields that Unity serializes: public or [SerializeField], neither static, readonly, const nor [NonSerialized].
		// The stand-ins' own types keep all their state.
		internal static IEnumerable<FieldInfo> SerializedFields(Type aType)
		{
			for (Type type = aType; type != null && type != typeof(MonoBehaviour) && type != typeof(Behaviour) && type != typeof(Component) && type != typeof(ScriptableObject) && type != typeof(Object) && type != typeof(object); type = type.BaseType)
			{
				bool engine = IsEngineType(type);
				foreach (FieldInfo field in type.GetFields(FLAGS))
				{
					if (field.IsInitOnly || field.IsLiteral || field.IsNotSerialized || typeof(Delegate).IsAssignableFrom(field.FieldType))
					{
						continue;
					}
					if (engine || field.IsPublic || field.IsDefined(typeof(SerializeField), true))
					{
						yield return field;
					}
				}
			}
		}

		// As Unity's serializer does, a script's serialized string, list, array and serializable
		// class fields that hold nothing get an empty value.
		internal static void FillSerializedDefaults(object aTarget, int aDepth = 0)
		{
			if (IsEngineType(aTarget.GetType()) || aDepth > MAX_DEPTH)
			{
				return;
			}
			foreach (FieldInfo field in SerializedFields(aTarget.GetType()))
			{
				if (field.GetValue(aTarget) != null)
				{
					continue;
				}
				Type type = field.FieldType;
				if (type == typeof(string))
				{
					field.SetValue(aTarget, string.Empty);
				}
				else if (type.IsArray && type.GetArrayRank() == 1)
				{
					field.SetValue(aTarget, Array.CreateInstance(type.GetElementType(), 0));
				}
				else if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
				{
					field.SetValue(aTarget, Activator.CreateInstance(type));
				}
				else if (type.IsClass && !type.IsAbstract && !type.IsGenericType && type.IsSerializable && !typeof(Object).IsAssignableFrom(type) && !typeof(Delegate).IsAssignableFrom(type))
				{
					object value = CreateInstance(type);
					FillSerializedDefaults(value, aDepth + 1);
					field.SetValue(aTarget, value);
				}
			}
		}

		private static void CopyFields(object aSource, object aTarget, Dictionary<Object, Object> aMap, int aDepth)
		{
			foreach (FieldInfo field in SerializedFields(aSource.GetType()))
			{
				field.SetValue(aTarget, CopyValue(field.GetValue(aSource), aMap, aDepth));
			}
		}

		private static object CopyValue(object aValue, Dictionary<Object, Object> aMap, int aDepth)
		{
			if (aValue == null)
			{
				return null;
			}
			if (aValue is Object unityObject)
			{
				Object mapped;
				return aMap.TryGetValue(unityObject, out mapped) ? mapped : aValue;
			}
			Type type = aValue.GetType();
			if (type.IsPrimitive || type.IsEnum || type == typeof(string) || aDepth > MAX_DEPTH)
			{
				return aValue;
			}
			if (type.IsValueType)
			{
				// A script's serializable struct: its references are remapped like a class's (aValue is a box of its own).
				if (type.IsSerializable && !IsEngineType(type))
				{
					CopyFields(aValue, aValue, aMap, aDepth + 1);
				}
				return aValue;
			}
			if (aValue is Array array)
			{
				Array copy = Array.CreateInstance(type.GetElementType(), array.Length);
				for (int i = 0; i < array.Length; ++i)
				{
					copy.SetValue(CopyValue(array.GetValue(i), aMap, aDepth + 1), i);
				}
				return copy;
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList copy = (IList)Activator.CreateInstance(type);
				foreach (object item in (IList)aValue)
				{
					copy.Add(CopyValue(item, aMap, aDepth + 1));
				}
				return copy;
			}
			if (type.IsSerializable || IsEngineType(type))
			{
				object copy = CreateInstance(type);
				CopyFields(aValue, copy, aMap, aDepth + 1);
				return copy;
			}
			// A class not marked Serializable is not copied here: the clone's field gets the very
			// instance the original holds, so both share it. Unity does not serialize such fields,
			// so its clone keeps whatever its own field initializer or constructor gave.
			return aValue;
		}
	}
}

// Part of the Unity stand-in: finds Unity's messages (Awake, Start, Update, ...) on a script by name
// and sends them, logging what a message throws as Unity does.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal static class Messages
	{
		private const BindingFlags FLAGS = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		private static readonly Dictionary<(Type, string), MethodInfo> s_Methods = new Dictionary<(Type, string), MethodInfo>();

		internal static MethodInfo Find(Type aType, string aName)
		{
			MethodInfo method;
			if (s_Methods.TryGetValue((aType, aName), out method))
			{
				return method;
			}
			for (Type type = aType; type != null && type != typeof(MonoBehaviour) && type != typeof(ScriptableObject) && method == null; type = type.BaseType)
			{
				foreach (MethodInfo candidate in type.GetMethods(FLAGS))
				{
					if (candidate.Name == aName && candidate.GetParameters().Length <= 1 && !candidate.IsGenericMethodDefinition)
					{
						method = candidate;
						break;
					}
				}
			}
			s_Methods[(aType, aName)] = method;
			return method;
		}

		internal static bool Has(Component aComponent, string aName)
		{
			return aComponent is MonoBehaviour && Find(aComponent.GetType(), aName) != null;
		}

		internal static bool Send(Component aComponent, string aName, object aValue = null)
		{
			if (!(aComponent is MonoBehaviour))
			{
				return false;
			}
			MethodInfo method = Find(aComponent.GetType(), aName);
			if (method == null)
			{
				return false;
			}
			object[] args = method.GetParameters().Length == 1 ? new[] { aValue } : new object[0];
			try
			{
				object result = method.Invoke(aComponent, args);
				if (result is System.Collections.IEnumerator && aComponent is MonoBehaviour mono)
				{
					mono.StartCoroutine((System.Collections.IEnumerator)result);
				}
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException);
			}
			return true;
		}

		internal static void SendScriptable(ScriptableObject aObject, string aName)
		{
			MethodInfo method = Find(aObject.GetType(), aName);
			if (method != null && method.GetParameters().Length == 0)
			{
				try
				{
					method.Invoke(aObject, new object[0]);
				}
				catch (TargetInvocationException e)
				{
					Debug.LogException(e.InnerException);
				}
			}
		}

		internal static void Activate(Component aComponent)
		{
			Behaviour behaviour = aComponent as Behaviour;
			if (behaviour == null || aComponent.m_Destroyed)
			{
				return;
			}
			if (!behaviour.m_Awoken)
			{
				behaviour.m_Awoken = true;
				Send(aComponent, "Awake");
			}
			if (behaviour.enabled && !aComponent.m_Destroyed && aComponent.gameObject.activeInHierarchy)
			{
				Send(aComponent, "OnEnable");
			}
		}

		internal static void Deactivate(Component aComponent)
		{
			Behaviour behaviour = aComponent as Behaviour;
			if (behaviour == null || !behaviour.m_Awoken)
			{
				return;
			}
			if (behaviour.enabled)
			{
				Send(aComponent, "OnDisable");
			}
			MonoBehaviour mono = aComponent as MonoBehaviour;
			if (mono != null)
			{
				mono.StopAllCoroutines();
			}
		}
	}
}

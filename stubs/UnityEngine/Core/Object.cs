// Stand-in for Unity's UnityEngine.Object: the base of every engine object, with destruction at the
// end of the frame, Instantiate (a copy of the serialized fields) and the scene searches.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class Object
	{
		private static int s_NextId = 1;

		private readonly int m_InstanceId = s_NextId++;
		private string m_Name;

		internal bool m_Destroyed;

		public Object()
		{
		}

		public virtual string name
		{
			get { return m_Name ?? string.Empty; }
			set { m_Name = value; }
		}

		public override string ToString()
		{
			return name + " (" + GetType().FullName + ")";
		}

		public override bool Equals(object aOther)
		{
			return ReferenceEquals(this, aOther) || (aOther == null && m_Destroyed);
		}

		public override int GetHashCode()
		{
			return m_InstanceId;
		}

		#region Equality with destroyed objects

		private static bool IsNull(Object aObject)
		{
			return ReferenceEquals(aObject, null) || aObject.m_Destroyed;
		}

		public static bool operator ==(Object aLeft, Object aRight)
		{
			bool leftNull = IsNull(aLeft);
			bool rightNull = IsNull(aRight);
			if (leftNull || rightNull)
			{
				return leftNull && rightNull;
			}
			return ReferenceEquals(aLeft, aRight);
		}

		public static bool operator !=(Object aLeft, Object aRight)
		{
			return !(aLeft == aRight);
		}

		public static implicit operator bool(Object aObject)
		{
			return !IsNull(aObject);
		}

		#endregion

		#region Destruction

		public static void Destroy(Object aObject)
		{
			Destroy(aObject, 0f);
		}

		public static void Destroy(Object aObject, float aDelay)
		{
			if (IsNull(aObject))
			{
				return;
			}
			PlayerLoop.QueueDestroy(aObject, Time.time + aDelay);
		}

		public static void DestroyImmediate(Object aObject)
		{
			DestroyImmediate(aObject, false);
		}

		/// <summary>
		/// aAllowDestroyingAssets is ignored in this stub and any object that is not null or
		/// already destroyed is destroyed, unlike Unity, which refuses to destroy an asset and logs
		/// an error unless the flag is true.
		/// </summary>
		public static void DestroyImmediate(Object aObject, bool aAllowDestroyingAssets)
		{
			if (!IsNull(aObject))
			{
				aObject.DestroyNow();
			}
		}

		internal virtual void DestroyNow()
		{
			m_Destroyed = true;
		}

		public static void DontDestroyOnLoad(Object aObject)
		{
			GameObject go = aObject as GameObject ?? (aObject as Component)?.gameObject;
			if (go != null)
			{
				go.transform.root.gameObject.m_DontDestroyOnLoad = true;
			}
		}

		#endregion

		#region Instantiate

		public static Object Instantiate(Object aOriginal)
		{
			return Cloner.Clone(aOriginal, null, false, null, null);
		}

		public static Object Instantiate(Object aOriginal, Transform aParent)
		{
			return Cloner.Clone(aOriginal, aParent, false, null, null);
		}

		public static T Instantiate<T>(T aOriginal) where T : Object
		{
			return (T)Cloner.Clone(aOriginal, null, false, null, null);
		}

		public static T Instantiate<T>(T aOriginal, Transform aParent) where T : Object
		{
			return (T)Cloner.Clone(aOriginal, aParent, false, null, null);
		}

		public static T Instantiate<T>(T aOriginal, Transform aParent, bool aInstantiateInWorldSpace) where T : Object
		{
			return (T)Cloner.Clone(aOriginal, aParent, aInstantiateInWorldSpace, null, null);
		}

		#endregion

		#region Finding

		public static T FindObjectOfType<T>() where T : Object
		{
			return (T)FindObjectOfType(typeof(T));
		}

		public static Object FindObjectOfType(Type aType)
		{
			return FindObjectsOfType(aType).FirstOrDefault();
		}

		public static T[] FindObjectsOfType<T>() where T : Object
		{
			return FindObjectsOfType(typeof(T)).Cast<T>().ToArray();
		}

		public static Object[] FindObjectsOfType(Type aType)
		{
			List<Object> found = new List<Object>();
			foreach (GameObject go in GameObject.s_SceneObjects.ToArray())
			{
				if (go.m_Destroyed || !go.activeInHierarchy)
				{
					continue;
				}
				if (aType.IsInstanceOfType(go))
				{
					found.Add(go);
				}
				foreach (Component component in go.m_Components)
				{
					Behaviour behaviour = component as Behaviour;
					if (aType.IsInstanceOfType(component) && !component.m_Destroyed && (behaviour == null || behaviour.enabled))
					{
						found.Add(component);
					}
				}
			}
			return found.ToArray();
		}

		#endregion
	}
}

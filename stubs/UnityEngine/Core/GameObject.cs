// Stand-in for Unity's UnityEngine.GameObject: a named node of the scene with its components, active
// state (Awake, OnEnable and OnDisable sent as it changes), messages and searches.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal static readonly List<GameObject> s_SceneObjects = new List<GameObject>();

		internal readonly List<Component> m_Components = new List<Component>();
		internal bool m_ActiveSelf = true;
		internal bool m_IsAsset;
		internal bool m_DontDestroyOnLoad;
		private bool m_WasActive;
		private Transform m_Transform;

		public GameObject() : this("New Game Object")
		{
		}

		public GameObject(string aName) : this(aName, new Type[0])
		{
		}

		public GameObject(string aName, params Type[] aComponents)
		{
			name = aName;
			m_Transform = new Transform();
			m_Transform.m_GameObject = this;
			m_Components.Add(m_Transform);
			if (PlayerLoop.s_BuildingAsset)
			{
				m_IsAsset = true;
			}
			else
			{
				s_SceneObjects.Add(this);
				m_WasActive = true;
			}
			foreach (Type type in aComponents)
			{
				AddComponent(type);
			}
		}

		public Transform transform
		{
			get { return m_Transform; }
		}

		public GameObject gameObject
		{
			get { return this; }
		}

		/// <summary>
		/// Any string is accepted as a tag here; Unity throws when the tag is not defined in the
		/// project's tag list.
		/// </summary>
		public string tag { get; set; } = "Untagged";

		/// <summary>
		/// Any int is stored here; Unity accepts only layers 0 to 31 and logs an error otherwise.
		/// </summary>
		public int layer { get; set; }

		public bool CompareTag(string aTag)
		{
			// A plain string comparison, so an undefined tag just gives false; Unity reports an
			// error when the tag is not defined.
			return tag == aTag;
		}

		#region Active state

		public bool activeSelf
		{
			get { return m_ActiveSelf; }
		}

		public bool activeInHierarchy
		{
			get
			{
				if (m_IsAsset || m_Destroyed || !m_ActiveSelf)
				{
					return false;
				}
				Transform parent = m_Transform.parent;
				return parent == null || parent.gameObject.activeInHierarchy;
			}
		}

		public bool active
		{
			get { return activeInHierarchy; }
			set { SetActive(value); }
		}

		public void SetActive(bool value)
		{
			if (m_ActiveSelf == value)
			{
				return;
			}
			m_ActiveSelf = value;
			RefreshActiveState();
		}

		// Sends Awake/OnEnable or OnDisable through this subtree where its state in the hierarchy changed.
		internal void RefreshActiveState()
		{
			bool isActive = activeInHierarchy;
			if (isActive != m_WasActive)
			{
				m_WasActive = isActive;
				foreach (Component component in m_Components.ToArray())
				{
					if (isActive)
					{
						Messages.Activate(component);
					}
					else
					{
						Messages.Deactivate(component);
					}
				}
			}
			foreach (Transform child in m_Transform.m_Children.ToArray())
			{
				child.gameObject.RefreshActiveState();
			}
		}

		// A prefab asset becoming part of the scene (its clone): it starts inactive in the hierarchy.
		internal void EnterScene()
		{
			m_IsAsset = false;
			m_WasActive = false;
			s_SceneObjects.Add(this);
			foreach (Transform child in m_Transform.m_Children)
			{
				child.gameObject.EnterScene();
			}
		}

		#endregion

		#region Components

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		public Component AddComponent(Type aType)
		{
			foreach (RequireComponent require in aType.GetCustomAttributes(typeof(RequireComponent), true))
			{
				foreach (Type required in new[] { require.m_Type0, require.m_Type1, require.m_Type2 })
				{
					if (required != null && GetComponent(required) == null)
					{
						AddComponent(required);
					}
				}
			}
			Component component = (Component)Activator.CreateInstance(aType, true);
			component.m_GameObject = this;
			Cloner.FillSerializedDefaults(component);
			m_Components.Add(component);
			if (activeInHierarchy)
			{
				Messages.Activate(component);
			}
			return component;
		}

		internal Component AddComponentWithoutMessages(Type aType)
		{
			if (aType == typeof(Transform))
			{
				return m_Transform;
			}
			Component component = (Component)Activator.CreateInstance(aType, true);
			component.m_GameObject = this;
			Cloner.FillSerializedDefaults(component);
			m_Components.Add(component);
			return component;
		}

		public T GetComponent<T>()
		{
			foreach (Component component in m_Components)
			{
				if (component is T && !component.m_Destroyed)
				{
					return (T)(object)component;
				}
			}
			return default(T);
		}

		public Component GetComponent(Type aType)
		{
			return m_Components.FirstOrDefault(c => aType.IsInstanceOfType(c) && !c.m_Destroyed);
		}

		public T[] GetComponents<T>()
		{
			return m_Components.Where(c => !c.m_Destroyed).OfType<T>().ToArray();
		}

		private IEnumerable<GameObject> SelfAndDescendants(bool aIncludeInactive)
		{
			if (!aIncludeInactive && !activeInHierarchy && !m_IsAsset)
			{
				yield break;
			}
			yield return this;
			foreach (Transform child in m_Transform.m_Children.ToArray())
			{
				if (!aIncludeInactive && !child.gameObject.m_ActiveSelf)
				{
					continue;
				}
				foreach (GameObject go in child.gameObject.SelfAndDescendants(aIncludeInactive))
				{
					yield return go;
				}
			}
		}

		public T GetComponentInChildren<T>()
		{
			return GetComponentInChildren<T>(false);
		}

		public T GetComponentInChildren<T>(bool aIncludeInactive)
		{
			return GetComponentsInChildren<T>(aIncludeInactive).FirstOrDefault();
		}

		public T[] GetComponentsInChildren<T>()
		{
			return GetComponentsInChildren<T>(false);
		}

		public T[] GetComponentsInChildren<T>(bool aIncludeInactive)
		{
			return SelfAndDescendants(aIncludeInactive).SelectMany(go => go.GetComponents<T>()).ToArray();
		}

		public void GetComponentsInChildren<T>(List<T> aResults)
		{
			GetComponentsInChildren(false, aResults);
		}

		public void GetComponentsInChildren<T>(bool aIncludeInactive, List<T> aResults)
		{
			aResults.Clear();
			aResults.AddRange(GetComponentsInChildren<T>(aIncludeInactive));
		}

		public T GetComponentInParent<T>()
		{
			return GetComponentsInParent<T>(false).FirstOrDefault();
		}

		public T[] GetComponentsInParent<T>(bool aIncludeInactive = false)
		{
			List<T> found = new List<T>();
			for (Transform current = m_Transform; current != null; current = current.parent)
			{
				if (aIncludeInactive || current.gameObject.activeInHierarchy || current.gameObject.m_IsAsset)
				{
					found.AddRange(current.gameObject.GetComponents<T>());
				}
			}
			return found.ToArray();
		}

		#endregion

		#region Messages

		public void SendMessage(string aMethodName, object aValue = null, SendMessageOptions aOptions = SendMessageOptions.RequireReceiver)
		{
			bool received = false;
			foreach (Component component in m_Components.ToArray())
			{
				if (component is MonoBehaviour)
				{
					received |= Messages.Send(component, aMethodName, aValue);
				}
			}
			if (!received && aOptions == SendMessageOptions.RequireReceiver)
			{
				Debug.LogError("SendMessage " + aMethodName + " has no receiver!");
			}
		}

		public void SendMessage(string aMethodName, SendMessageOptions aOptions)
		{
			SendMessage(aMethodName, null, aOptions);
		}

		#endregion

		#region Destruction

		internal override void DestroyNow()
		{
			if (m_Destroyed)
			{
				return;
			}
			foreach (Transform child in m_Transform.m_Children.ToArray())
			{
				child.gameObject.DestroyNow();
			}
			foreach (Component component in m_Components.ToArray())
			{
				if (!(component is Transform))
				{
					component.DestroyNow();
				}
			}
			if (m_Transform.parent != null)
			{
				m_Transform.parent.m_Children.Remove(m_Transform);
			}
			s_SceneObjects.Remove(this);
			m_Transform.m_Destroyed = true;
			base.DestroyNow();
		}

		#endregion

		#region Static

		public static GameObject CreatePrimitive(PrimitiveType aType)
		{
			GameObject go = new GameObject(aType.ToString());
			MeshFilter filter = go.AddComponent<MeshFilter>();
			filter.mesh = new Mesh { name = aType.ToString() };
			go.AddComponent<MeshRenderer>();
			switch (aType)
			{
				case PrimitiveType.Sphere:
					go.AddComponent<SphereCollider>();
					break;
				case PrimitiveType.Capsule:
					go.AddComponent<CapsuleCollider>();
					break;
				// Cylinder, Cube, Plane and Quad all get a BoxCollider here; in Unity only Cube
				// does, Cylinder gets a CapsuleCollider and Plane and Quad get a MeshCollider.
				default:
					go.AddComponent<BoxCollider>();
					break;
			}
			return go;
		}

		#endregion
	}

	public enum PrimitiveType
	{
		Sphere,
		Capsule,
		Cylinder,
		Cube,
		Plane,
		Quad
	}
}

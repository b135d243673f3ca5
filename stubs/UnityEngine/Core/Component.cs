// Stand-in for Unity's UnityEngine.Component and Behaviour: what is attached to a GameObject.

namespace UnityEngine
{
	public class Component : Object
	{
		internal GameObject m_GameObject;

		public GameObject gameObject
		{
			get { return m_GameObject; }
		}

		public Transform transform
		{
			get { return m_GameObject != null ? m_GameObject.transform : null; }
		}

		public string tag
		{
			get { return m_GameObject.tag; }
			set { m_GameObject.tag = value; }
		}

		public override string name
		{
			get { return m_GameObject != null ? m_GameObject.name : base.name; }
			set { if (m_GameObject != null) { m_GameObject.name = value; } else { base.name = value; } }
		}

		public bool CompareTag(string aTag)
		{
			return m_GameObject.CompareTag(aTag);
		}

		public T GetComponent<T>()
		{
			return m_GameObject.GetComponent<T>();
		}

		public T[] GetComponents<T>()
		{
			return m_GameObject.GetComponents<T>();
		}

		public T GetComponentInChildren<T>()
		{
			return m_GameObject.GetComponentInChildren<T>();
		}

		public T[] GetComponentsInChildren<T>()
		{
			return m_GameObject.GetComponentsInChildren<T>();
		}

		public T[] GetComponentsInChildren<T>(bool aIncludeInactive)
		{
			return m_GameObject.GetComponentsInChildren<T>(aIncludeInactive);
		}

		public T GetComponentInParent<T>()
		{
			return m_GameObject.GetComponentInParent<T>();
		}

		internal override void DestroyNow()
		{
			if (m_Destroyed)
			{
				return;
			}
			// Destroying a Transform here destroys its whole GameObject; Unity refuses to destroy
			// a Transform component and logs an error saying to destroy the GameObject instead.
			if (this is Transform)
			{
				m_GameObject.DestroyNow();
				return;
			}
			Behaviour behaviour = this as Behaviour;
			if (behaviour != null && behaviour.m_Awoken)
			{
				if (behaviour.enabled && m_GameObject.activeInHierarchy)
				{
					Messages.Send(this, "OnDisable");
				}
				MonoBehaviour mono = this as MonoBehaviour;
				if (mono != null)
				{
					mono.StopAllCoroutines();
				}
				Messages.Send(this, "OnDestroy");
			}
			m_GameObject.m_Components.Remove(this);
			base.DestroyNow();
		}
	}

	public class Behaviour : Component
	{
		private bool m_Enabled = true;
		internal bool m_Awoken;

		public bool enabled
		{
			get { return m_Enabled; }
			set
			{
				if (m_Enabled == value)
				{
					return;
				}
				m_Enabled = value;
				if (m_Awoken && m_GameObject != null && m_GameObject.activeInHierarchy)
				{
					Messages.Send(this, value ? "OnEnable" : "OnDisable");
				}
			}
		}

		public bool isActiveAndEnabled
		{
			get { return m_Enabled && m_GameObject != null && m_GameObject.activeInHierarchy; }
		}
	}

	public enum SendMessageOptions
	{
		RequireReceiver,
		DontRequireReceiver
	}
}

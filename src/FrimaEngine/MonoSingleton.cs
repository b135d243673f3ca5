using UnityEngine;

namespace FrimaEngine
{
	/// <summary>
	/// A script of which the scene holds one instance. The instance registers itself when it
	/// awakes (then runs Init) and forgets itself when destroyed.
	/// </summary>
	public abstract class MonoSingleton<T> : UnityBehaviour where T : MonoSingleton<T>
	{
		private static T s_Instance;

		/// <summary>The registered instance, or the one found in the scene.</summary>
		public static T Instance
		{
			get
			{
				if (s_Instance == null)
				{
					s_Instance = FindObjectOfType<T>();
				}
				return s_Instance;
			}
		}

		/// <summary>The registered instance, without searching the scene.</summary>
		public static T InstanceQuick
		{
			get { return s_Instance; }
		}

		/// <summary>The instance; a new GameObject holding one is made when there is none.</summary>
		public static T InstanceOrCreate
		{
			get
			{
				if (Instance == null)
				{
					new GameObject(typeof(T).Name).AddComponent<T>();
				}
				return s_Instance;
			}
		}

		public static bool IsInstantiated
		{
			get { return s_Instance != null; }
		}

		protected virtual void Awake()
		{
			if (s_Instance != null && s_Instance != this)
			{
				Debug.LogWarning("A second " + typeof(T).Name + " was destroyed.");
				Destroy(gameObject);
				return;
			}
			s_Instance = (T)this;
			Init();
		}

		protected virtual void Init()
		{
		}

		protected override void OnDestroy()
		{
			if (s_Instance == this)
			{
				s_Instance = null;
			}
			base.OnDestroy();
		}
	}
}

using UnityEngine;

namespace FrimaEngine
{
	/// <summary>
	/// A script of which the scene holds one instance. The instance registers itself when it
	/// awakes (then runs Init). Once destroyed it stays registered as Unity keeps it: a destroyed
	/// object that compares equal to null, whose own fields and methods still answer (the managers
	/// that the application's end destroys later unregister from it), until another one awakes.
	/// </summary>
	public abstract class MonoSingleton<T> : UnityBehaviour where T : MonoSingleton<T>
	{
		private static T s_Instance;

		/// <summary>The registered instance, or the one found in the scene when the registered one is destroyed or there is none.</summary>
		public static T Instance
		{
			get
			{
				if (s_Instance == null)
				{
					T found = FindObjectOfType<T>();
					if (found != null)
					{
						s_Instance = found;
					}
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

		/// <summary>True while the registered instance is alive.</summary>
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
	}
}

using System;
using System.Collections.Generic;
using UnityEngine;

namespace Pelrotix.Impl
{
	/// <summary>
	/// Makes each registered service and boundary once, when first asked for. Boundaries that are
	/// components live on one object kept across scenes; once that object is gone, every instance
	/// is made anew on the next request. An override stands in for what is registered.
	/// </summary>
	public class ServiceContainer
	{
		private readonly Dictionary<Type, Func<GameObject, object>> m_BoundaryFactories = new Dictionary<Type, Func<GameObject, object>>();
		private readonly Dictionary<Type, Func<ServiceContainer, object>> m_ServiceFactories = new Dictionary<Type, Func<ServiceContainer, object>>();
		private readonly Dictionary<Type, object> m_Overrides = new Dictionary<Type, object>();
		private readonly Dictionary<Type, object> m_Instances = new Dictionary<Type, object>();
		private GameObject m_Host;

		public void RegisterBoundary<T>(Func<GameObject, T> a_Factory) where T : class
		{
			m_BoundaryFactories[typeof(T)] = go => a_Factory(go);
		}

		public void RegisterService<T>(Func<ServiceContainer, T> a_Factory) where T : class
		{
			m_ServiceFactories[typeof(T)] = c => a_Factory(c);
		}

		public void OverrideService<T>(T a_Impl) where T : class
		{
			m_Overrides[typeof(T)] = a_Impl;
		}

		public void OverrideBoundary<T>(T a_Impl) where T : class
		{
			m_Overrides[typeof(T)] = a_Impl;
			m_Instances.Clear();
		}

		public T GetService<T>() where T : class
		{
			return Get<T>();
		}

		public T Get<T>() where T : class
		{
			object instance;
			if (m_Overrides.TryGetValue(typeof(T), out instance))
			{
				return (T)instance;
			}
			if (m_Host == null)
			{
				m_Instances.Clear();
				m_Host = new GameObject("Pelrotix");
				UnityEngine.Object.DontDestroyOnLoad(m_Host);
			}
			if (!m_Instances.TryGetValue(typeof(T), out instance))
			{
				Func<GameObject, object> boundaryFactory;
				Func<ServiceContainer, object> serviceFactory;
				if (m_BoundaryFactories.TryGetValue(typeof(T), out boundaryFactory))
				{
					instance = boundaryFactory(m_Host);
				}
				else if (m_ServiceFactories.TryGetValue(typeof(T), out serviceFactory))
				{
					instance = serviceFactory(this);
				}
				else
				{
					throw new InvalidOperationException("No Pelrotix service or boundary is registered for " + typeof(T).Name);
				}
				m_Instances[typeof(T)] = instance;
			}
			return (T)instance;
		}
	}
}

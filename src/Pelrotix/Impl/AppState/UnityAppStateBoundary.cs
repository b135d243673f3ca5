/*
 * Unity component that turns application focus, pause and quit callbacks into events for listeners
 * registered per AppStateCallbackType. Each Unity callback picks the matching type from its flag
 * and invokes that type's listeners with a default Void. The first instance to wake is kept in a
 * static field, and any later instance removes itself. Destroying a component clears its
 * listeners.
 */
using System;
using UnityEngine;
using Pelrotix.Impl.Logging;
using Logger = Pelrotix.Impl.Logging.Logger;

namespace Pelrotix.Impl.AppState
{
	public class UnityAppStateBoundary : MonoBehaviour, IAppStateBoundary
	{
		private SafeDelegateDictionary<AppStateCallbackType,Void> m_Listeners = new SafeDelegateDictionary<AppStateCallbackType, Void>();

		#region Unity methods

		private static UnityAppStateBoundary m_Instance = null;

		private void OnDestroy() 
		{
			m_Listeners.Clear();
		}

		private void Awake()
		{
			if (m_Instance == null)
			{
				Initialize();
			}
			else if (m_Instance != this)
			{
				// Destroys only this component, leaving its GameObject in place.
				DestroyImmediate(this);
			}
		}

		private void OnApplicationFocus( bool a_HasFocus ) 
		{
			// Unity passes true when focus returns, so true maps to APP_GOT_FOCUS and false to
			// APP_LOST_FOCUS.
			if (a_HasFocus) 
			{
				Logger.Debug("Invoking listeners for AppStateCallbackType.APP_GOT_FOCUS");
				m_Listeners.InvokeDelegate(AppStateCallbackType.APP_GOT_FOCUS, default(Void));
			} 
			else 
			{
				Logger.Debug("Invoking listeners for AppStateCallbackType.APP_LOST_FOCUS");
				m_Listeners.InvokeDelegate(AppStateCallbackType.APP_LOST_FOCUS, default(Void));
			}
		}

		private void OnApplicationPause( bool a_IsPaused ) 
		{
			if (a_IsPaused) 
			{
				Logger.Debug("Invoking listeners for AppStateCallbackType.APP_PAUSE");
				m_Listeners.InvokeDelegate(AppStateCallbackType.APP_PAUSE, default(Void));
			} 
			else 
			{
				Logger.Debug("Invoking listeners for AppStateCallbackType.APP_UNPAUSE");
				m_Listeners.InvokeDelegate(AppStateCallbackType.APP_UNPAUSE, default(Void));
			}
		}

		private void OnApplicationQuit()
		{
			Logger.Debug("Invoking listeners for AppStateCallbackType.APP_QUIT");
			m_Listeners.InvokeDelegate(AppStateCallbackType.APP_QUIT, default(Void));
		}

		#endregion

		#region Public methods

		public void AddListener(AppStateCallbackType a_CallbackType, Action<Void> a_Del) 
		{
			m_Listeners.Add(a_CallbackType, a_Del);
		}

		public void RemoveListener(AppStateCallbackType a_CallbackType, Action<Void> a_Del) 
		{
			m_Listeners.Remove(a_CallbackType, a_Del);
		}

		#endregion

		private void Initialize()
		{
			m_Instance = this;
		}
	}
}

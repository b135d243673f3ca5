// Stand-in for the Fyber ads SDK (FyberPlugin): Fyber's start, its logger and its callbacks. A
// request always finds an ad, and a started ad ends as if watched to the end. The callbacks are
// raised on the next frame, from a FyberCallbacks object that the SDK keeps in the scene.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace FyberPlugin
{
	public class Fyber
	{
		private readonly string m_AppId;
		private string m_UserId;

		public static bool Started { get; private set; }

		private Fyber(string aAppId)
		{
			m_AppId = aAppId;
		}

		public static Fyber With(string aAppId)
		{
			return new Fyber(aAppId);
		}

		public Fyber WithUserId(string aUserId)
		{
			m_UserId = aUserId;
			return this;
		}

		public Fyber WithSecurityToken(string aSecurityToken)
		{
			return this;
		}

		// Starts the SDK with the settings given; requests made before fail.
		public void Start()
		{
			Started = true;
			FyberLogger.Log("started for app " + m_AppId + ", user " + m_UserId);
		}
	}

	public static class FyberLogger
	{
		private static bool s_Enabled;

		public static void EnableLogging(bool aEnabled)
		{
			s_Enabled = aEnabled;
		}

		internal static void Log(string aMessage)
		{
			if (s_Enabled)
			{
				Debug.Log("[Fyber] " + aMessage);
			}
		}
	}

	public static class FyberCallback
	{
		// An ad is always available and there is no native layer, so these two are never raised.
#pragma warning disable 0067
		public static event Action<string> NativeError;
		public static event Action<AdFormat> AdNotAvailable;
#pragma warning restore 0067
		public static event Action<Ad> AdAvailable;
		public static event Action<RequestError> RequestFail;
		public static event Action<AdResult> AdFinished;

		internal static void RaiseAdAvailable(Ad aAd)
		{
			FyberCallbacks.Post(() => AdAvailable?.Invoke(aAd));
		}

		internal static void RaiseRequestFail(RequestError aError)
		{
			FyberCallbacks.Post(() => RequestFail?.Invoke(aError));
		}

		internal static void RaiseAdFinished(AdResult aResult)
		{
			FyberCallbacks.Post(() => AdFinished?.Invoke(aResult));
		}
	}

	// The SDK's object in the scene: it raises on its Update the callbacks posted before.
	internal class FyberCallbacks : MonoBehaviour
	{
		private static readonly Queue<Action> s_Pending = new Queue<Action>();
		private static FyberCallbacks s_Instance;

		// Queues a callback; once the object was destroyed (the scene was reset), the callbacks
		// still queued for it are dropped and a new object is made.
		internal static void Post(Action aCallback)
		{
			if (s_Instance == null)
			{
				s_Pending.Clear();
				GameObject go = new GameObject("FyberCallbacks");
				DontDestroyOnLoad(go);
				s_Instance = go.AddComponent<FyberCallbacks>();
			}
			s_Pending.Enqueue(aCallback);
		}

		private void Update()
		{
			Action[] callbacks = s_Pending.ToArray();
			s_Pending.Clear();
			foreach (Action callback in callbacks)
			{
				callback();
			}
		}
	}
}

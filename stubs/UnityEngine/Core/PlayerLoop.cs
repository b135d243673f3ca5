// Part of the Unity stand-in: the player loop that the start and the tests drive. Each call to
// Frame() runs one frame with a fixed time step: Start, Update, coroutines, LateUpdate, the end of
// frame, then the destructions that the frame queued.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public static class PlayerLoop
	{
		private static readonly List<KeyValuePair<Object, float>> s_DestroyQueue = new List<KeyValuePair<Object, float>>();
		internal static bool s_BuildingAsset;

		// The simulated time of one frame, in seconds.
		public static float FrameTime { get; set; } = 1f / 30f;

		// True once Application.Quit was called.
		public static bool QuitRequested { get; internal set; }

		internal static void QueueDestroy(Object aObject, float aTime)
		{
			s_DestroyQueue.Add(new KeyValuePair<Object, float>(aObject, aTime));
		}

		public static void RunFrames(int aCount)
		{
			for (int i = 0; i < aCount && !QuitRequested; ++i)
			{
				Frame();
			}
		}

		// Runs frames until the condition holds or aMaxFrames ran; returns whether it holds.
		public static bool RunUntil(Func<bool> aCondition, int aMaxFrames)
		{
			for (int i = 0; i < aMaxFrames && !QuitRequested; ++i)
			{
				if (aCondition())
				{
					return true;
				}
				Frame();
			}
			return aCondition();
		}

		public static void Frame()
		{
			WWW.WaitForRunning();
			Time.Advance(FrameTime);
			Input.BeginFrame();
			SceneManagement.SceneManager.ProcessPendingLoad();

			List<MonoBehaviour> behaviours = CollectBehaviours();
			foreach (MonoBehaviour behaviour in behaviours)
			{
				if (!behaviour.m_Started && IsRunning(behaviour))
				{
					behaviour.m_Started = true;
					Messages.Send(behaviour, "Start");
				}
			}
			Send(behaviours, "FixedUpdate");
			Send(behaviours, "Update");
			Animator.SendDueEvents();
			foreach (MonoBehaviour behaviour in behaviours)
			{
				foreach (Coroutine coroutine in behaviour.m_Coroutines.ToArray())
				{
					coroutine.Step(false);
				}
			}
			Send(behaviours, "LateUpdate");
			foreach (MonoBehaviour behaviour in CollectBehaviours())
			{
				foreach (Coroutine coroutine in behaviour.m_Coroutines.ToArray())
				{
					if (coroutine.WaitsForEndOfFrame)
					{
						coroutine.Step(true);
					}
				}
			}
			ProcessDestroyQueue();
		}

		private static bool IsRunning(MonoBehaviour aBehaviour)
		{
			return !aBehaviour.m_Destroyed && aBehaviour.enabled && aBehaviour.m_Awoken && aBehaviour.gameObject.activeInHierarchy;
		}

		private static void Send(List<MonoBehaviour> aBehaviours, string aMessage)
		{
			foreach (MonoBehaviour behaviour in aBehaviours)
			{
				if (behaviour.m_Started && IsRunning(behaviour) && Messages.Has(behaviour, aMessage))
				{
					Messages.Send(behaviour, aMessage);
				}
			}
		}

		private static List<MonoBehaviour> CollectBehaviours()
		{
			List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
			foreach (GameObject go in GameObject.s_SceneObjects.ToArray())
			{
				if (go.activeInHierarchy)
				{
					behaviours.AddRange(go.m_Components.OfType<MonoBehaviour>());
				}
			}
			return behaviours;
		}

		private static void ProcessDestroyQueue()
		{
			foreach (KeyValuePair<Object, float> entry in s_DestroyQueue.ToArray())
			{
				if (entry.Value <= Time.time)
				{
					s_DestroyQueue.Remove(entry);
					if (!entry.Key.m_Destroyed)
					{
						entry.Key.DestroyNow();
					}
				}
			}
		}

		// Sends a message to every running script of the scene (OnApplicationPause, OnApplicationQuit...).
		public static void SendToAll(string aMessage, object aValue = null)
		{
			foreach (MonoBehaviour behaviour in CollectBehaviours())
			{
				if (IsRunning(behaviour))
				{
					Messages.Send(behaviour, aMessage, aValue);
				}
			}
		}

		// Destroys every object of the scene and resets the clock, the input and the quit request.
		public static void Reset()
		{
			foreach (GameObject go in GameObject.s_SceneObjects.ToArray())
			{
				if (go.transform.parent == null)
				{
					go.DestroyNow();
				}
			}
			s_DestroyQueue.Clear();
			Time.Reset();
			Input.Reset();
			Random.InitState(0);
			QuitRequested = false;
		}
	}

	public static class Time
	{
		public static float time { get; private set; }
		public static float deltaTime { get; private set; }
		public static float unscaledDeltaTime { get; private set; }
		public static float realtimeSinceStartup { get; private set; }
		public static float timeSinceLevelLoad { get { return time - s_LevelLoadTime; } }
		public static int frameCount { get; private set; }
		public static float timeScale { get; set; } = 1f;

		private static float s_LevelLoadTime;

		internal static void Advance(float aFrameTime)
		{
			++frameCount;
			unscaledDeltaTime = aFrameTime;
			realtimeSinceStartup += aFrameTime;
			deltaTime = aFrameTime * timeScale;
			time += deltaTime;
		}

		internal static void LevelLoaded()
		{
			s_LevelLoadTime = time;
		}

		internal static void Reset()
		{
			time = deltaTime = unscaledDeltaTime = realtimeSinceStartup = s_LevelLoadTime = 0f;
			frameCount = 0;
			timeScale = 1f;
		}
	}
}

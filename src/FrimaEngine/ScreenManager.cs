using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace FrimaEngine
{
	/// <summary>
	/// What the ScreenManager knows of a screen it shows.
	/// </summary>
	public class ScreenInfos
	{
		public UIScreen m_UIScreen;
		public RData m_RData;
		public ScreenManager.Layer m_Layer;

		/// <summary>The screen is leaving: showing it again makes a new one.</summary>
		public bool m_Hiding;

		/// <summary>The screen hid itself when given its infos (its owner shows it): hiding it deactivates it and keeps it.</summary>
		public bool m_Kept;
	}

	/// <summary>
	/// How a popup leaves: hidden to be shown again, or destroyed.
	/// </summary>
	public enum HideMethod
	{
		DESTROY,
		HIDE
	}

	/// <summary>
	/// Shows screens and popups from their prefabs (RData) in named layers: a screen is made
	/// once, given its infos, and plays its intro with input blocked; hiding plays its outro and
	/// destroys it (a screen that hid itself when given its infos is deactivated and kept). It also
	/// changes the level (scene), behind the transition screen or not.
	/// </summary>
	public class ScreenManager : MonoSingleton<ScreenManager>
	{
		/// <summary>A named layer of screens, drawn above the layers of lower depth.</summary>
		[Serializable]
		public class Layer
		{
			public string m_Name;
			public int m_Depth;

			[NonSerialized]
			internal Transform m_Root;
		}

		public static event Action<RData, UIScreen> OnScreenDestroyed;

		public List<Layer> m_Layers = new List<Layer>();
		public string m_TransitionLayerName = "Transition";
		public RData m_TransitionScreen;

		private readonly List<ScreenInfos> m_Screens = new List<ScreenInfos>();

		protected override void Init()
		{
			DontDestroyOnLoad(gameObject);
		}

		#region Layers

		public Layer GetLayerByName(string aName)
		{
			Layer layer = m_Layers.Find(l => l.m_Name == aName);
			if (layer == null)
			{
				layer = new Layer { m_Name = aName, m_Depth = m_Layers.Count };
				m_Layers.Add(layer);
			}
			return layer;
		}

		private Transform LayerRoot(Layer aLayer)
		{
			if (aLayer.m_Root == null)
			{
				aLayer.m_Root = new GameObject(aLayer.m_Name).transform;
				aLayer.m_Root.SetParent(transform, false);
				aLayer.m_Root.localPosition = new Vector3(0f, 0f, -aLayer.m_Depth);
			}
			return aLayer.m_Root;
		}

		// A layer that a script holds (serialized with its name) stands for the manager's layer of that name.
		private Layer OwnLayer(Layer aLayer)
		{
			return aLayer == null || string.IsNullOrEmpty(aLayer.m_Name) ? DefaultLayer : GetLayerByName(aLayer.m_Name);
		}

		private Layer DefaultLayer
		{
			get { return m_Layers.Count > 0 ? m_Layers[0] : GetLayerByName("Default"); }
		}

		#endregion

		#region Showing

		public Coroutine ShowScreen(RData aScreen, Action<UIScreen> aCallback = null)
		{
			return ShowScreen(aScreen, null, aCallback, DefaultLayer);
		}

		public Coroutine ShowScreen(RData aScreen, Action<UIScreen> aCallback, Layer aLayer)
		{
			return ShowScreen(aScreen, null, aCallback, aLayer);
		}

		public Coroutine ShowScreen(RData aScreen, object aInfos, Action<UIScreen> aCallback)
		{
			return ShowScreen(aScreen, aInfos, aCallback, DefaultLayer);
		}

		public Coroutine ShowScreen(RData aScreen, object aInfos, Action<UIScreen> aCallback, Layer aLayer)
		{
			return StartCoroutine(Show(aScreen, aInfos, aCallback, OwnLayer(aLayer)));
		}

		public Coroutine<UIScreen> ShowAndGetScreen(RData aScreen, object aInfos = null)
		{
			return this.StartCoroutine<UIScreen>(Show(aScreen, aInfos, null, DefaultLayer));
		}

		public Coroutine<UIScreen> ShowAndGetScreen(RData aScreen, int aUnityLayer)
		{
			return this.StartCoroutine<UIScreen>(Show(aScreen, null, null, GetLayerByName(LayerMask.LayerToName(aUnityLayer))));
		}

		// Makes the screen (or takes the one already shown), plays its intro, then yields it. A
		// screen shown again while it is up is taken a frame later, so that a hide asked meanwhile
		// (a bubble that closes and opens the next one) leaves it and a new one is made.
		private IEnumerator Show(RData aScreen, object aInfos, Action<UIScreen> aCallback, Layer aLayer)
		{
			ScreenInfos infos = Find(aScreen);
			if (infos != null && infos.m_UIScreen.gameObject.activeInHierarchy)
			{
				yield return null;
				infos = Find(aScreen);
			}
			if (infos == null)
			{
				GameObject prefab = aScreen.target as GameObject;
				if (prefab == null)
				{
					Debug.LogError("ScreenManager: " + aScreen + " is not a screen prefab");
					yield break;
				}
				GameObject instance = Instantiate(prefab, LayerRoot(aLayer), false);
				instance.name = prefab.name;
				infos = new ScreenInfos { m_UIScreen = instance.GetComponent<UIScreen>(), m_RData = aScreen, m_Layer = aLayer };
				m_Screens.Add(infos);
				OnScreenFinishedLoading(infos);
			}
			UIScreen screen = infos.m_UIScreen;
			screen.gameObject.SetActive(true);
			screen.InitInfos(aInfos);
			infos.m_Kept = !screen.gameObject.activeSelf;
			ChangeScreenInput(infos, false);
			yield return screen.StartIntro();
			if (screen != null)
			{
				ChangeScreenInput(infos, true);
				aCallback?.Invoke(screen);
				yield return screen;
			}
		}

		protected virtual void OnScreenFinishedLoading(ScreenInfos aScreen)
		{
		}

		protected virtual void ChangeScreenInput(ScreenInfos aScreen, bool aAllowInput)
		{
		}

		public UIScreen GetScreen(RData aScreen)
		{
			ScreenInfos infos = Find(aScreen);
			return infos != null ? infos.m_UIScreen : null;
		}

		private ScreenInfos Find(RData aScreen)
		{
			return m_Screens.Find(s => s.m_RData.Equals(aScreen) && s.m_UIScreen != null && !s.m_Hiding);
		}

		#endregion

		#region Hiding

		public Coroutine HideScreen(RData aScreen)
		{
			return StartCoroutine(Hide(Find(aScreen)));
		}

		public Coroutine HideScreen(UIScreen aScreen)
		{
			return StartCoroutine(Hide(m_Screens.Find(s => s.m_UIScreen == aScreen)));
		}

		public Coroutine HideScreenLayer(Layer aLayer)
		{
			Layer layer = OwnLayer(aLayer);
			return StartCoroutine(HideAll(m_Screens.FindAll(s => s.m_Layer == layer)));
		}

		private IEnumerator HideAll(List<ScreenInfos> aScreens)
		{
			foreach (ScreenInfos infos in aScreens)
			{
				yield return StartCoroutine(Hide(infos));
			}
		}

		private IEnumerator Hide(ScreenInfos aInfos)
		{
			if (aInfos == null || aInfos.m_UIScreen == null || aInfos.m_Hiding)
			{
				yield break;
			}
			if (aInfos.m_Kept)
			{
				aInfos.m_UIScreen.gameObject.SetActive(false);
				yield break;
			}
			aInfos.m_Hiding = true;
			ChangeScreenInput(aInfos, false);
			if (aInfos.m_UIScreen.gameObject.activeInHierarchy)
			{
				yield return aInfos.m_UIScreen.StartOutro();
			}
			if (aInfos.m_UIScreen != null)
			{
				Destroy(aInfos.m_UIScreen.gameObject);
			}
		}

		internal void ScreenDestroyed(UIScreen aScreen)
		{
			ScreenInfos infos = m_Screens.Find(s => s.m_UIScreen == aScreen);
			if (infos == null)
			{
				return;
			}
			m_Screens.Remove(infos);
			OnScreenDestroyed?.Invoke(infos.m_RData, aScreen);
		}

		#endregion

		#region Levels

		public Coroutine ChangeLevel(string aLevel)
		{
			return StartCoroutine(LoadLevel(aLevel, true));
		}

		public Coroutine ChangeLevelWithoutTransition(string aLevel)
		{
			return StartCoroutine(LoadLevel(aLevel, false));
		}

		public Coroutine ChangeLevelWithoutTransition(RData aLevel)
		{
			return ChangeLevelWithoutTransition(aLevel.name);
		}

		// Loads the scene behind the transition screen when asked, keeping the screens
		// (the ScreenManager is kept across levels).
		private IEnumerator LoadLevel(string aLevel, bool aWithTransition)
		{
			if (aWithTransition && !RData.IsNullOrEmpty(m_TransitionScreen))
			{
				yield return StartCoroutine(Show(m_TransitionScreen, null, null, GetLayerByName(m_TransitionLayerName)));
			}
			yield return SceneManager.LoadSceneAsync(aLevel);
			if (aWithTransition && !RData.IsNullOrEmpty(m_TransitionScreen))
			{
				yield return HideScreen(m_TransitionScreen);
			}
		}

		#endregion
	}
}

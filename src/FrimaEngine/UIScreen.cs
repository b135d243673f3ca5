using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace FrimaEngine
{
	/// <summary>
	/// Animations that a screen plays when it opens (intro) and closes (outro).
	/// </summary>
	public interface IUIScreenAnimation
	{
		IEnumerator PlayIntro();

		IEnumerator PlayOutro();
	}

	/// <summary>
	/// A screen or popup shown by the ScreenManager: its prefab's root script. It receives the
	/// infos it was shown with, plays its intro and outro animations, and tells the
	/// ScreenManager when it is destroyed.
	/// </summary>
	public class UIScreen : UnityBehaviour
	{
		public List<Camera> m_ScreenCameras = new List<Camera>();

		public virtual void InitInfos(object aInfos)
		{
		}

		// A screen that is inactive (one that hid itself when given its infos) plays nothing.
		public virtual Coroutine StartIntro()
		{
			return gameObject.activeInHierarchy ? StartCoroutine(PlayAnimations(true)) : null;
		}

		public virtual Coroutine StartOutro()
		{
			return gameObject.activeInHierarchy ? StartCoroutine(PlayAnimations(false)) : null;
		}

		private IEnumerator PlayAnimations(bool aIntro)
		{
			foreach (IUIScreenAnimation animation in GetComponents<IUIScreenAnimation>())
			{
				yield return aIntro ? animation.PlayIntro() : animation.PlayOutro();
			}
		}

		protected override void OnDestroy()
		{
			if (ScreenManager.IsInstantiated)
			{
				ScreenManager.Instance.ScreenDestroyed(this);
			}
			base.OnDestroy();
		}
	}
}

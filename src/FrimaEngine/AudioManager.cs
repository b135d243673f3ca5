/*
 * Instantiates sound bank prefabs under one object that survives scene loads, spreading the work
 * over frames, and forwards play, stop, pause and volume calls by name to the static
 * AudioController. The list of loaded banks is the only state it keeps.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace FrimaEngine
{
	/// <summary>
	/// The game's sounds: loads the sound banks (prefabs holding an AudioController with the
	/// banks' categories and items) and keeps them across levels, then plays, stops and pauses
	/// sounds and music by name and sets the volume of each category.
	/// </summary>
	public class AudioManager : MonoSingleton<AudioManager>
	{
		/// <summary>
		/// Bank instances made so far. A prefab whose name matches one of these is skipped, so bank
		/// names work as keys.
		/// </summary>
		private readonly List<GameObject> m_Banks = new List<GameObject>();

		protected override void Init()
		{
			// Init runs from the singleton's Awake. The banks survive level loads too, because
			// they are instantiated as children of this object.
			DontDestroyOnLoad(gameObject);
		}

		public bool IsMusicPaused
		{
			get { return AudioController.IsMusicPaused(); }
		}

		public Coroutine LoadSoundBanks(List<RData> aBanks, Action aCallback)
		{
			return StartCoroutine(DoLoadSoundBanks(aBanks, aCallback));
		}

		/// <summary>
		/// Yields one frame after each entry, whether it was loaded or skipped, so five banks take
		/// five frames. With an empty list the callback runs at once, inside the StartCoroutine
		/// call.
		/// </summary>
		private IEnumerator DoLoadSoundBanks(List<RData> aBanks, Action aCallback)
		{
			foreach (RData bank in aBanks)
			{
				GameObject prefab = bank.target as GameObject;
				if (prefab != null && !m_Banks.Exists(b => b.name == prefab.name))
				{
					GameObject instance = Instantiate(prefab, transform);
					// Instantiate adds a "(Clone)" suffix to the name, so the prefab's name is
					// restored to keep the duplicate check working.
					instance.name = prefab.name;
					m_Banks.Add(instance);
				}
				yield return null;
			}
			if (aCallback != null)
			{
				aCallback();
			}
		}

		public AudioObject PlaySound(string aName, float aVolume = 1f, float aDelay = 0f, float aStartTime = 0f)
		{
			return AudioController.Play(aName, aVolume, aDelay, aStartTime);
		}

		public void StopSound(string aName, float aFadeOut = 0f)
		{
			AudioController.Stop(aName, aFadeOut);
		}

		public AudioObject PlayMusic(string aName, float aVolume = 1f)
		{
			return AudioController.PlayMusic(aName, aVolume);
		}

		public void StopMusic(float aFadeOut = 0f)
		{
			AudioController.StopMusic(aFadeOut);
		}

		public void PauseMusic(float aFadeOut)
		{
			AudioController.PauseMusic(aFadeOut);
		}

		public void UnPauseMusic(float aFadeIn)
		{
			AudioController.UnpauseMusic(aFadeIn);
		}

		public void PauseAll(float aFadeOut)
		{
			AudioController.PauseAll(aFadeOut);
		}

		public void UnPauseAll(float aFadeIn)
		{
			AudioController.UnpauseAll(aFadeIn);
		}

		public void SetCategoryVolume(string aCategory, float aVolume)
		{
			AudioController.SetCategoryVolume(aCategory, aVolume);
		}
	}
}

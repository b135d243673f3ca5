// Stand-in for ClockStone's Audio Toolkit AudioController: a sound bank component that holds
// categories of named audio items, and the static API that plays, stops and pauses them by
// name. Each sound plays on an AudioObject (an AudioSource that keeps its state); nothing is heard.
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class AudioItem
{
	public string Name;
	public bool Loop;
	public float Volume = 1f;
	public AudioClip Clip;
}

[Serializable]
public class AudioCategory
{
	public string Name;
	public float Volume = 1f;
	public List<AudioItem> AudioItems = new List<AudioItem>();
}

public class AudioController : MonoBehaviour
{
	private static readonly List<AudioController> s_Controllers = new List<AudioController>();
	private static readonly Dictionary<string, float> s_CategoryVolumes = new Dictionary<string, float>();
	private static AudioObject s_CurrentMusic;
	private static bool s_MusicPaused;

	public List<AudioCategory> AudioCategories = new List<AudioCategory>();

	private void Awake()
	{
		s_Controllers.Add(this);
	}

	private void OnDestroy()
	{
		s_Controllers.Remove(this);
	}

	public static AudioObject Play(string aAudioId, float aVolume = 1f, float aDelay = 0f, float aStartTime = 0f)
	{
		AudioController controller;
		AudioCategory category;
		AudioItem item = Find(aAudioId, out controller, out category);
		if (item == null)
		{
			Debug.LogWarning("AudioController: no audio item " + aAudioId);
			return null;
		}
		GameObject go = new GameObject("AudioObject " + aAudioId);
		go.transform.parent = controller.transform;
		AudioObject audioObject = go.AddComponent<AudioObject>();
		audioObject.Init(aAudioId, category.Name, item, aVolume * item.Volume * category.Volume, aDelay, aStartTime);
		audioObject.SetCategoryVolume(GetCategoryVolume(category.Name));
		return audioObject;
	}

	public static AudioObject PlayMusic(string aAudioId, float aVolume = 1f, float aDelay = 0f, float aStartTime = 0f)
	{
		StopMusic();
		s_MusicPaused = false;
		s_CurrentMusic = Play(aAudioId, aVolume, aDelay, aStartTime);
		return s_CurrentMusic;
	}

	public static bool Stop(string aAudioId, float aFadeOut = 0f)
	{
		List<AudioObject> playing = GetPlaying(aAudioId);
		playing.ForEach(o => o.Stop(aFadeOut));
		return playing.Count > 0;
	}

	public static bool StopMusic(float aFadeOut = 0f)
	{
		AudioObject music = GetCurrentMusic();
		s_CurrentMusic = null;
		if (music == null)
		{
			return false;
		}
		music.Stop(aFadeOut);
		return true;
	}

	public static bool IsPlaying(string aAudioId)
	{
		return GetPlaying(aAudioId).Exists(o => o.IsPlaying());
	}

	/// <summary>The music last played, while it has not been stopped.</summary>
	public static AudioObject GetCurrentMusic()
	{
		return s_CurrentMusic != null && !s_CurrentMusic.IsStopped ? s_CurrentMusic : null;
	}

	/// <summary>
	/// aFadeOut is ignored: the music pauses at once, whereas the Audio Toolkit fades it out before
	/// pausing.
	/// </summary>
	public static void PauseMusic(float aFadeOut = 0f)
	{
		AudioObject music = GetCurrentMusic();
		if (music != null)
		{
			music.Pause();
			s_MusicPaused = true;
		}
	}

	/// <summary>
	/// aFadeIn is ignored: the music resumes at full volume at once, unlike the Audio Toolkit,
	/// which fades it in.
	/// </summary>
	public static void UnpauseMusic(float aFadeIn = 0f)
	{
		AudioObject music = GetCurrentMusic();
		if (music != null)
		{
			music.Unpause();
		}
		s_MusicPaused = false;
	}

	public static bool IsMusicPaused()
	{
		return s_MusicPaused && GetCurrentMusic() != null;
	}

	/// <summary>
	/// The fade times of PauseAll and UnpauseAll are ignored too, so every sound pauses or resumes
	/// at once.
	/// </summary>
	public static void PauseAll(float aFadeOut = 0f)
	{
		GetAll().ForEach(o => o.Pause());
		s_MusicPaused = GetCurrentMusic() != null;
	}

	public static void UnpauseAll(float aFadeIn = 0f)
	{
		GetAll().ForEach(o => o.Unpause());
		s_MusicPaused = false;
	}

	public static void SetCategoryVolume(string aCategory, float aVolume)
	{
		s_CategoryVolumes[aCategory] = aVolume;
		GetAll().FindAll(o => o.category == aCategory).ForEach(o => o.SetCategoryVolume(aVolume));
	}

	public static float GetCategoryVolume(string aCategory)
	{
		float volume;
		return s_CategoryVolumes.TryGetValue(aCategory, out volume) ? volume : 1f;
	}

	private static AudioItem Find(string aAudioId, out AudioController aController, out AudioCategory aCategory)
	{
		foreach (AudioController controller in s_Controllers)
		{
			foreach (AudioCategory category in controller.AudioCategories)
			{
				AudioItem item = category.AudioItems.Find(i => i.Name == aAudioId);
				if (item != null)
				{
					aController = controller;
					aCategory = category;
					return item;
				}
			}
		}
		aController = null;
		aCategory = null;
		return null;
	}

	private static List<AudioObject> GetAll()
	{
		List<AudioObject> all = new List<AudioObject>();
		foreach (AudioController controller in s_Controllers)
		{
			all.AddRange(controller.GetComponentsInChildren<AudioObject>(true));
		}
		return all.FindAll(o => !o.IsStopped);
	}

	private static List<AudioObject> GetPlaying(string aAudioId)
	{
		return GetAll().FindAll(o => o.audioID == aAudioId);
	}
}

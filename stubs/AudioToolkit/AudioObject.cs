// Stand-in for ClockStone's Audio Toolkit AudioObject: one playing audio item on its own
// AudioSource, that keeps its id, category, volume and pitch, fades out when stopped with a
// fade time, and is destroyed once stopped or finished.
using UnityEngine;

public class AudioObject : MonoBehaviour
{
	private AudioSource m_Source;
	private float m_Volume;
	private float m_CategoryVolume = 1f;
	private float m_FadeOutTime;
	private float m_FadeOutLeft;
	private bool m_Paused;

	public string audioID { get; private set; }

	public string category { get; private set; }

	public bool IsStopped { get; private set; }

	public float pitch
	{
		get { return m_Source.pitch; }
		set { m_Source.pitch = value; }
	}

	public float volume
	{
		get { return m_Source.volume; }
	}

	/// <summary>
	/// aStartTime is never used, so the clip is not started partway in as the Audio Toolkit would
	/// start it.
	/// </summary>
	internal void Init(string aAudioId, string aCategory, AudioItem aItem, float aVolume, float aDelay, float aStartTime)
	{
		audioID = aAudioId;
		category = aCategory;
		m_Volume = aVolume;
		m_Source = gameObject.AddComponent<AudioSource>();
		m_Source.playOnAwake = false;
		m_Source.clip = aItem.Clip;
		m_Source.loop = aItem.Loop;
		m_Source.volume = m_Volume;
		m_Source.PlayDelayed(aDelay);
	}

	internal void SetCategoryVolume(float aVolume)
	{
		m_CategoryVolume = aVolume;
		m_Source.volume = m_Volume * m_CategoryVolume;
	}

	public bool IsPlaying()
	{
		return !IsStopped && !m_Paused && m_Source.isPlaying;
	}

	public void Stop(float aFadeOut = 0f)
	{
		if (aFadeOut > 0f && !IsStopped)
		{
			m_FadeOutTime = m_FadeOutLeft = aFadeOut;
			return;
		}
		IsStopped = true;
		m_Source.Stop();
		Destroy(gameObject);
	}

	public void Pause()
	{
		m_Paused = true;
		m_Source.Pause();
	}

	public void Unpause()
	{
		if (m_Paused)
		{
			m_Paused = false;
			m_Source.UnPause();
		}
	}

	private void Update()
	{
		if (IsStopped || m_Paused)
		{
			return;
		}
		if (m_FadeOutLeft > 0f)
		{
			m_FadeOutLeft -= Time.deltaTime;
			m_Source.volume = m_Volume * m_CategoryVolume * Mathf.Max(0f, m_FadeOutLeft / m_FadeOutTime);
			if (m_FadeOutLeft <= 0f)
			{
				Stop();
			}
		}
		else if (!m_Source.isPlaying)
		{
			Stop();
		}
	}
}

// Stand-in for Unity's audio types: an AudioSource keeps its clip, volume and whether it plays; a
// clip that does not loop ends once its length has passed. No sound is made.
namespace UnityEngine
{
	public class AudioClip : Object
	{
		public float length { get; set; }
		public int samples { get; set; }
		public int channels { get; set; } = 2;
		public int frequency { get; set; } = 44100;
	}

	public class AudioListener : Behaviour
	{
		public static float volume { get; set; } = 1f;
		public static bool pause { get; set; }
	}

	public class AudioSource : Behaviour
	{
		private float m_StartTime;
		private bool m_Playing;

		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1f;
		public float pitch { get; set; } = 1f;
		public bool loop { get; set; }
		public bool mute { get; set; }
		public bool playOnAwake { get; set; } = true;
		public float time { get; set; }
		public float spatialBlend { get; set; }
		public int priority { get; set; } = 128;
		public AudioClip LastOneShot { get; private set; }

		public bool isPlaying
		{
			get { return m_Playing && (loop || clip == null || Time.time - m_StartTime < clip.length / Mathf.Max(Mathf.Abs(pitch), 0.0001f)); }
		}

		public void Play()
		{
			m_Playing = true;
			m_StartTime = Time.time;
		}

		public void Play(ulong aDelay)
		{
			Play();
		}

		public void PlayDelayed(float aDelay)
		{
			Play();
			m_StartTime += aDelay;
		}

		public void PlayOneShot(AudioClip aClip, float aVolumeScale = 1f)
		{
			LastOneShot = aClip;
		}

		public void Stop()
		{
			m_Playing = false;
		}

		public void Pause()
		{
			m_Playing = false;
		}

		public void UnPause()
		{
			m_Playing = true;
		}

		public static void PlayClipAtPoint(AudioClip aClip, Vector3 aPosition, float aVolume = 1f)
		{
		}
	}
}

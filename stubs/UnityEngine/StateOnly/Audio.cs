// Stand-in for Unity's audio types: an AudioSource keeps its clip, volume and whether it plays; a
// clip that does not loop ends once its length has passed. No sound is made.
namespace UnityEngine
{
	public class AudioClip : Object
	{
		public float length { get; set; }
	}

	public class AudioSource : Behaviour
	{
		private float m_StartTime;
		private bool m_Playing;

		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1f;
		public float pitch { get; set; } = 1f;
		public bool loop { get; set; }
		public bool playOnAwake { get; set; } = true;

		public bool isPlaying
		{
			get { return m_Playing && (loop || clip == null || Time.time - m_StartTime < clip.length / Mathf.Max(Mathf.Abs(pitch), 0.0001f)); }
		}

		public void Play()
		{
			m_Playing = true;
			m_StartTime = Time.time;
		}

		public void PlayDelayed(float aDelay)
		{
			Play();
			m_StartTime += aDelay;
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
	}
}

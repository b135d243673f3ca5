// Stand-in for Unity's UnityEngine.ParticleSystem: keeps whether it plays, is paused or stopped and
// its settings; a playing system that does not loop stops by itself once its duration has passed.
namespace UnityEngine
{
	public class ParticleSystem : Component
	{
		private float m_StartTime;
		private bool m_Playing;

		public float duration { get; set; } = 5f;
		public bool loop { get; set; } = true;
		public float startDelay { get; set; }
		public float startSize { get; set; } = 1f;
		public float playbackSpeed { get; set; } = 1f;
		public bool playOnAwake { get; set; } = true;
		public bool isPaused { get; private set; }
		internal bool m_EmissionEnabled = true;

		public bool isPlaying
		{
			get { return m_Playing && !isPaused && (loop || Time.time - m_StartTime < startDelay + duration / Mathf.Max(playbackSpeed, 0.0001f)); }
		}

		public int particleCount
		{
			// At most 1 here; Unity counts the live particles.
			get { return isPlaying && m_EmissionEnabled ? 1 : 0; }
		}

		public EmissionModule emission
		{
			get { return new EmissionModule(this); }
		}

		private ParticleSystem[] Systems(bool aWithChildren)
		{
			return aWithChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };
		}

		public void Play(bool aWithChildren = true)
		{
			foreach (ParticleSystem system in Systems(aWithChildren))
			{
				if (!system.isPaused || !system.m_Playing)
				{
					system.m_StartTime = Time.time;
				}
				system.m_Playing = true;
				system.isPaused = false;
			}
		}

		public void Stop(bool aWithChildren = true)
		{
			foreach (ParticleSystem system in Systems(aWithChildren))
			{
				// Stops at once here; Unity's Stop by default only stops emitting, so in Unity
				// IsAlive stays true until the particles left have died.
				system.m_Playing = false;
				system.isPaused = false;
			}
		}

		public void Pause(bool aWithChildren = true)
		{
			foreach (ParticleSystem system in Systems(aWithChildren))
			{
				system.isPaused = true;
			}
		}

		public void Clear(bool aWithChildren = true)
		{
		}

		public bool IsAlive(bool aWithChildren = true)
		{
			foreach (ParticleSystem system in Systems(aWithChildren))
			{
				if (system.isPlaying || system.isPaused)
				{
					return true;
				}
			}
			return false;
		}

		public struct EmissionModule
		{
			private readonly ParticleSystem m_System;

			internal EmissionModule(ParticleSystem aSystem)
			{
				m_System = aSystem;
			}

			public bool enabled
			{
				get { return m_System.m_EmissionEnabled; }
				set { m_System.m_EmissionEnabled = value; }
			}
		}
	}
}

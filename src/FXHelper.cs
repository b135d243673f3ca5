/*
 * Pooled effect component that drives every particle system under its object. When a non-looping
 * effect has run its full length, it returns the object to FXManager's pool. On leaving the pool,
 * it caches the systems once, computes the longest start delay plus duration, and plays them.
 * Update counts up and pools the object at that time, and entering the pool stops emission and
 * playback. The remaining methods toggle emission, speed and pause on the cached systems.
 */
using FrimaEngine;

using System.Collections.Generic;
using System.Linq;

using UnityEngine;

public class FXHelper : UnityBehaviour, IPoolableObject
{
    private List<ParticleSystem> m_PS;
    private bool m_Active;
    /// <summary>
    /// Longest start delay plus duration among the cached systems, which is the time after which a
    /// non-looping effect is pooled.
    /// </summary>
    private float m_Lifetimer;
    /// <summary>
    /// Seconds since the object last left the pool; it is reset in OnExitPool.
    /// </summary>
    private float m_Lifetime;
    private bool m_Looping;

    public void OnEnterPool()
    {
        StopParticleSystem();

        m_Active = false;
    }

    public void OnExitPool()
    {
        // Children are scanned only on first use. Later exits from the pool reuse the cached list
        // and lifetime.
        if (m_PS == null)
        {
            m_PS = GetComponentsInChildren<ParticleSystem>().ToList();
            float maxTime = 0f;

            for (int i = 0; i < m_PS.Count; i++)
            {
                // A single looping system keeps the whole effect alive until something calls
                // FXManager.PoolFx.
                if (m_PS[i].loop) { m_Looping = true; }

                // For example, systems with a 0.5 s delay plus 2 s duration and a 0 s delay plus
                // 1.5 s duration give a lifetime of 2.5 s.
                maxTime = m_PS[i].startDelay + m_PS[i].duration;

                if (maxTime > m_Lifetimer)
                {
                    m_Lifetimer = maxTime;
                }
            }
        }

        m_Lifetime = 0f;
        m_Active = true;

        PlayParticleSystem(false);
    }

    void Update()
    {
        m_Lifetime += Time.deltaTime;

        // m_Active ensures each use sends the object back to the pool only once.
        if (!m_Looping && m_Lifetime >= m_Lifetimer && m_Active)
        {
            m_Active = false;
            MonoSingleton<FXManager>.Instance.PoolFx(this.gameObject);
        }
    }

    public void PlayParticleSystem(bool aWithChildren = false)
    {
        if (m_PS != null)
        {
            ParticleSystem.EmissionModule tmpEmission;

            for (int i = 0; i < m_PS.Count; i++)
            {
                tmpEmission = m_PS[i].emission;
                tmpEmission.enabled = true;

                m_PS[i].Play(aWithChildren);
            }
        }
    }

    public void SetEmission(bool aEnable)
    {
        if (m_PS != null)
        {
            ParticleSystem.EmissionModule tmpEmission;

            for (int i = 0; i < m_PS.Count; i++)
            {
                tmpEmission = m_PS[i].emission;
                tmpEmission.enabled = aEnable;
            }
        }
    }

    public void SetPlaybackSpeed(float aSpeed)
    {
        if (m_PS != null)
        {
            for (int i = 0; i < m_PS.Count; i++)
            {
                m_PS[i].playbackSpeed = aSpeed;
            }
        }
    }

    /// <summary>
    /// Starts playback with emission off, so no new particles appear until SetEmission(true).
    /// </summary>
    public void PlayWithoutEmission()
    {
        if (m_PS != null)
        {
            ParticleSystem.EmissionModule tmpEmission;

            for (int i = 0; i < m_PS.Count; i++)
            {
                tmpEmission = m_PS[i].emission;
                tmpEmission.enabled = false;

                m_PS[i].Play(false);
            }
        }
    }

    public void StopParticleSystem()
    {
        if (m_PS != null)
        {
            ParticleSystem.EmissionModule tmpEmission;

            for (int i = 0; i < m_PS.Count; i++)
            {
                // Null entries are skipped, so stopping tolerates child systems that were
                // destroyed.
                if (m_PS[i] != null)
                {
                    tmpEmission = m_PS[i].emission;
                    tmpEmission.enabled = false;

                    m_PS[i].Stop(false);
                }
            }
        }
    }

    public void PauseParticleSystem()
    {
        m_PS.ForEach(x => x.Pause(true));
    }

    public void UnpauseParticleSystem()
    {
        m_PS.ForEach(x => x.Play(true));
    }

    public void PauseParticleSystem(bool aIsPaused)
    {
        if(aIsPaused)
        {
            PauseParticleSystem();
        }
        else
        {
            UnpauseParticleSystem();
        }
    }

    public List<ParticleSystem> GetParticles
    {
        get { return m_PS; }
    }
}

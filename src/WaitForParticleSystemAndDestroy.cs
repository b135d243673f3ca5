/*
 * Stops emission of the first child particle system on Start, then destroys the object once that
 * system is dead or empty.
 */
using UnityEngine;

public class WaitForParticleSystemAndDestroy : MonoBehaviour
{
    private ParticleSystem m_PS = null;

    void Start()
    {
        m_PS = gameObject.GetComponentInChildren<ParticleSystem>();
        
        var em = m_PS.emission;
        em.enabled = false;
    }

    void Update()
    {
        if (!m_PS.IsAlive() || m_PS.particleCount == 0)
        {
            m_PS = null;
            Destroy(gameObject);
        }
    }
}

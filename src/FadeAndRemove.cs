/*
 * Removes its object after a delay: m_WaitTimer seconds of waiting, then m_FadeDurationTimer
 * seconds of countdown, then release to the GAMEPLAY pool, or Destroy when there is no pool
 * manager; nothing here touches visuals.
 */
using FrimaEngine;
using UnityEngine;

public class FadeAndRemove : MonoBehaviour
{
    public float m_WaitTimer = 3f;
    public float m_FadeDurationTimer = 2f;

    private bool m_IsFading = false;
    private float m_WaitTime = 0f;
    private float m_FadeDurationTime = 0f;

    void OnEnable()
    {
        m_IsFading = false;
        m_WaitTime = 0f;
        // OnEnable resets every timer, so a pooled instance restarts the full 3 + 2 second cycle
        // on reuse.
        m_FadeDurationTime = m_FadeDurationTimer;
    }

    void Update()
    {
        if (!m_IsFading)
        {
            m_WaitTime += Time.deltaTime;
            if (m_WaitTime >= m_WaitTimer)
            {
                m_IsFading = true;
            }
        }
        else
        {
            m_FadeDurationTime -= Time.deltaTime;

            if (m_FadeDurationTime < 0f)
            {
                if(PoolManager.Instance != null)
                {
                    PoolManager.Instance.GetPoolGroup(EPoolGroup.GAMEPLAY.ToString()).ReleaseInstance(gameObject);
                }
                else
                {
                    Destroy(gameObject);
                }

                return;
            }
        }
    }
}

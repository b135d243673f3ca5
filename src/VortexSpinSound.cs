/*
 * Remembers whether the looping vortex attack sound was started, so it starts only once. As a
 * struct, each copy keeps its own flag.
 */
using UnityEngine;

struct VortexSpinSound
{
    private bool m_IsPlayingSpinSound;

    public void PlaySpinSound()
    {
        if (!m_IsPlayingSpinSound)
        {
            FrimaEngine.AudioManager.Instance.PlaySound(ESFXs.SFX_Monster_Vortex_Atk_Lp.ToString());
            m_IsPlayingSpinSound = true;
        }
    }

    /// <summary>
    /// Stops the sound and clears the flag even if it was never started.
    /// </summary>
    public void StopSpinSound()
    {
        FrimaEngine.AudioManager.Instance.StopSound(ESFXs.SFX_Monster_Vortex_Atk_Lp.ToString(), 0.5f);
        m_IsPlayingSpinSound = false;
    }

}

/*
 * Sound companion for fairy popups. On enable it starts the talk animation and mumble sounds,
 * unless m_PlayManually leaves that to an explicit StartTalk call. On disable it stops them.
 */
using FrimaEngine;
using UnityEngine;

public class MobsPopupFairySounds : MobsPopupSounds
{
    public bool m_PlayManually;

    public Animator m_FairyAnimator;

    protected void OnEnable()
    {
        if (!m_PlayManually)
        {
            StartTalk();
        }
    }

    protected void OnDisable()
    {
        OnDestroy();
        StopTalk();
    }

    public void StartTalk()
    {
        // The animator is optional; the sounds play even without it.
        if (m_FairyAnimator)
        {
            m_FairyAnimator.SetBool("Talk", true);
        }
        AudioController.Play(ESFXs.SFX_GUI_Feedback_FuglyMumbleIn.ToString());
        // The loop keeps running until StopTalk stops it.
        AudioController.Play(ESFXs.SFX_GUI_Feedback_FuglyMumble_Loop.ToString());
    }

    public void StopTalk()
    {
        if (m_FairyAnimator)
        {
            m_FairyAnimator.SetBool("Talk", false);
        }
        AudioController.Play(ESFXs.SFX_GUI_Feedback_FuglyMumbleOut.ToString());
        AudioController.Stop(ESFXs.SFX_GUI_Feedback_FuglyMumble_Loop.ToString());
    }
}

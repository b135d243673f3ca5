/*
 * Plays the generic popup-in sound on enable and the popup-out sound on disable.
 */
using FrimaEngine;

public class MobsPopupGenericSounds : MobsPopupSounds
{
    protected void OnEnable()
    {
        AudioController.Play(ESFXs.SFX_GUI_Feedback_PopupIn.ToString());
    }

    protected void OnDisable()
    {
        OnDestroy();
        AudioController.Play(ESFXs.SFX_GUI_Feedback_PopupOut.ToString());
    }
}

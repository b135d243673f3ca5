/*
 * Plays the bubble-in and bubble-out interface sounds through AudioController, naming each clip by
 * its ESFXs value's string.
 */
using UnityEngine;
using FrimaEngine;

public class NewBuffScreenBubbleSounds : UnityBehaviour {

    #region Method
    public void PlayBubbleIn()
    {
        AudioController.Play(ESFXs.SFX_GUI_Feedback_BubbleIn.ToString());
    }

    public void PlayBubbleOut()
    {
        AudioController.Play(ESFXs.SFX_GUI_Feedback_BubbleOut.ToString());
    }
    #endregion
}

/*
 * Screen manager that, after the base class changes a screen's input state, also passes that state
 * to the UICamera on each of the screen's cameras.
 */
using FrimaEngine;

/// <summary>
/// Mobile Version for the Screen manager
/// </summary>
[FrimaManager()]
public class NGUIScreenManager : ScreenManager
{
    #region MonoBehaviour

    #endregion

    #region MonoSingleton
    protected override void OnScreenFinishedLoading(ScreenInfos a_Screen)
    {
        base.OnScreenFinishedLoading(a_Screen);
    }

    protected override void ChangeScreenInput(ScreenInfos a_Screen, bool a_AllowInput)
    {
        base.ChangeScreenInput(a_Screen, a_AllowInput);

        foreach (UnityEngine.Camera l_Camera in a_Screen.m_UIScreen.m_ScreenCameras)
        {
            // Cameras without a UICamera component are skipped.
            UICamera l_UICamera = l_Camera.GetComponent<UICamera>();
            if(l_UICamera != null)
	        {
                l_UICamera.AllowInputs = a_AllowInput;
	        }
        }
    }
    #endregion
}

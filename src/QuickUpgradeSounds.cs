/*
 * Two public methods play the tray-open and tray-close interface sounds through AudioController,
 * each by a fixed sound name.
 */
using FrimaEngine;
using UnityEngine;

public class QuickUpgradeSounds : UnityBehaviour
{
    readonly string m_TrayOpenSound = "SFX_GUI_Select_OpenTray";
    readonly string m_TrayCloseSound = "SFX_GUI_Select_CloseTray";

    public void PlayTrayOpenSound()
    {
        AudioController.Play(m_TrayOpenSound);
    }
    public void PlayTrayCloseSound()
    {
        AudioController.Play(m_TrayCloseSound);
    }
}

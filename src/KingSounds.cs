/// <summary>
/// Each method turns one ESFXs entry into its name string and passes it to AudioController; the
/// loop sound has both a play and a stop method, while the popup-in, popup-out, start and stop
/// sounds are only played.
/// </summary>
public class KingSounds : UnityBehaviour
{
    public void PlayKingSoundLoop()
    {
        AudioController.Play(ESFXs.SFX_GUI_Mumble_King_Loop.ToString());
    }

    public void StopKingSoundLoop()
    {
        AudioController.Stop(ESFXs.SFX_GUI_Mumble_King_Loop.ToString());
    }

    public void PlayKingInSound()
    {
        AudioController.Play(ESFXs.SFX_GUI_Mumble_King_PopupIn.ToString());
    }

    public void PlayKingOutSound()
    {
        AudioController.Play(ESFXs.SFX_GUI_Mumble_King_PopupOut.ToString());
    }

    public void PlayKingStartSound()
    {
        AudioController.Play(ESFXs.SFX_GUI_Mumble_King_Start.ToString());
    }

    public void PlayKingStopSound()
    {
        AudioController.Play(ESFXs.SFX_GUI_Mumble_King_Stop.ToString());
    }
}

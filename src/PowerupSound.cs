/*
 * Plays the power-up sounds, and plays the activate sound only once until a cooldown starts or the
 * component is enabled or disabled again.
 */
using UnityEngine;

public class PowerupSound : MonoBehaviour
{
	/// <summary>
	/// Set by the first activate sound to block repeats, and cleared by PlayStartCooldownSound,
	/// OnEnable and OnDisable.
	/// </summary>
	private bool m_IsActive;

	public void PlayActivateSound()
	{
		if (!m_IsActive)
		{
			AudioController.Play(ESFXs.SFX_GUI_Select_PowerUpActiv.ToString());
			m_IsActive = true;
		}
	}

	public void PlayStartCooldownSound()
	{
		m_IsActive = false;
		AudioController.Play(ESFXs.SFX_GUI_Select_PowerUpActiv_Cooldown.ToString());
	}

	public void PlayReadySound()
	{
		AudioController.Play(ESFXs.SFX_GUI_Feedback_PowerUpRdy.ToString());
	}

	private void OnEnable()
	{
		m_IsActive = false;
	}

	private void OnDisable()
	{
		m_IsActive = false;
	}
}

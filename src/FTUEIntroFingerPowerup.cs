/*
 * Configures the shop tutorial for the finger power-up with two text slides and finger rotation
 * 135, and its extra show check always passes.
 */
using FrimaEngine;
using UnityEngine;

public class FTUEIntroFingerPowerup: FTUEShopTuto, FTUE
{
	
	public override void ResetGame()
	{
		base.ResetGame();
		m_PowerUpID = ECurveId.FINGER_POWERUP;
		m_RotationFinger = 135;
	}

	public override string[] GetTexts() {
		return new string[]{
			MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_TUTORIAL_POPUP, "TUTORIAL_POWERUP_FINGER_UNLOCK_1"),
			MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_TUTORIAL_POPUP, "TUTORIAL_POWERUP_FINGER_UNLOCK_2")
		};
	}

	protected override bool AdditionalCheclShowFTUE()
	{
		return true; // always display
	}
}

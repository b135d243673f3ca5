/*
 * Configures the shop tutorial for the monster power-up with one text slide, finger rotation 45
 * and a top bubble. It passes its extra show check only after the finger power-up tutorial is
 * complete.
 */
using FrimaEngine;
using UnityEngine;

public class FTUEIntroMonsterPowerup: FTUEShopTuto, FTUE
{
	
	public override void ResetGame()
	{
		base.ResetGame();
		m_PowerUpID = ECurveId.MONSTER_POWERUP;
		m_RotationFinger = 45;
        m_PositionText = TextBubblePosition.Top;
	}

	public override string[] GetTexts() {
		return new string[]{
			MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_TUTORIAL_POPUP, "TUTORIAL_POWERUP_MONSTER_UNLOCK")
		};
	}

	protected override void Complete()
	{
		base.Complete();
	}

	protected override void ShowText()
	{
		// When the finger power-up tutorial is unfinished, Complete runs first, and the base text
		// is still shown afterwards.
		if (! MonoSingleton<FTUEManager>.Instance.m_IntroFingerPowerupFTUE.IsComplete)
		{
			this.Complete(); 
		}
		
		base.ShowText();
	}

	protected override bool AdditionalCheclShowFTUE()
	{
		// another case where fingerpowerup is not complete
		// by design, we should not display because fingerpowetup will appear.

		return MonoSingleton<FTUEManager>.Instance.m_IntroFingerPowerupFTUE.IsComplete;
	}
}

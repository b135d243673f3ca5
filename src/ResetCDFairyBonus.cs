/// <summary>
/// Ends the cooldown of a power-up.
/// </summary>
public class ResetCDFairyBonus : BaseFairyBonus
{
	public EPowerUp m_PowerUpType;

	/// <summary>
	/// aIsAds is not read: the bonus is the same either way.
	/// </summary>
	public override void ActivateBonus(bool aIsAds)
	{
		PowerUpsManager.Instance.GetPowerUp(m_PowerUpType).ResetCooldown();
	}

	public override string GetBonusLabel(bool aIsAds)
	{
		return PowerUpsManager.Instance.GetPowerUpName(m_PowerUpType);
	}
}

/// <summary>
/// Runs a power-up for a while, without its cooldown.
/// </summary>
public class PowerUpFairyBonus : BaseFairyBonus
{
	public EPowerUp m_PowerUpType;
	public float m_Duration = 10f;

	/// <summary>
	/// An ad multiplies the duration: the default 10 s with an m_AdsMultiplier of 2 gives 20 s.
	/// </summary>
	private float GetDuration(bool aIsAds)
	{
		return aIsAds ? m_Duration * m_AdsMultiplier : m_Duration;
	}

	public override void ActivateBonus(bool aIsAds)
	{
		PowerUpsManager.Instance.ActivateFairyPowerUp(m_PowerUpType, GetDuration(aIsAds));
	}

	public override string GetBonusLabel(bool aIsAds)
	{
		// The label rounds the same duration to whole seconds, so it matches what ActivateBonus
		// runs.
		return PowerUpsManager.Instance.GetPowerUpName(m_PowerUpType) + " " + UnityEngine.Mathf.RoundToInt(GetDuration(aIsAds)) + "s";
	}
}

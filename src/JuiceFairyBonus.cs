/// <summary>
/// Gives juice: the reward set by the code that makes the bonus, or else the asset's reward.
/// </summary>
public class JuiceFairyBonus : BaseFairyBonus
{
	public MobUnit m_Reward;

	/// <summary>A reward set by code; it is given as it is, ad or not.</summary>
	public MobUnit m_HardCodedReward;

	private MobUnit GetReward(bool aIsAds)
	{
		// Any positive hard-coded reward wins. Zero or less falls back to m_Reward; for example,
		// m_Reward 100 with m_AdsMultiplier 3 gives 300 with ads.
		if (m_HardCodedReward > (MobUnit)0)
		{
			return m_HardCodedReward;
		}
		return aIsAds ? m_Reward * m_AdsMultiplier : m_Reward;
	}

	public override void ActivateBonus(bool aIsAds)
	{
		CurrencyManager.Instance.AddJuice(GetReward(aIsAds), CurrencyManager.JuiceSource.FAIRY);
	}

	public override string GetBonusLabel(bool aIsAds)
	{
		// The label uses the same GetReward as ActivateBonus, so the shown amount matches the
		// amount given.
		return "+" + GetReward(aIsAds).ToString();
	}
}

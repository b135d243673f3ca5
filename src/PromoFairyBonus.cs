/// <summary>
/// Brings a shop promotion: FairyManager shows the promotion popup instead of a reward.
/// </summary>
public class PromoFairyBonus : BaseFairyBonus
{
	public string m_LabelId = "POPUP_FAIRY_PROMO";

	/// <summary>
	/// Grants nothing here, whether or not the bonus came from an ad.
	/// </summary>
	public override void ActivateBonus(bool aIsAds)
	{
	}

	public override string GetBonusLabel(bool aIsAds)
	{
		return LocManager.Instance.GetString(LocData.SECTION_POPUP, m_LabelId);
	}
}

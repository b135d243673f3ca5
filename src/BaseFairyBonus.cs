using UnityEngine;

/// <summary>
/// A bonus that the fairy may give: FairyManager draws one by its random weight; some are only
/// given after a video ad.
/// </summary>
public abstract class BaseFairyBonus : ScriptableObject
{
	public float m_RandomWeight = 1f;
	public bool m_IsAdsOnly;
	public string m_IconId;
	public string m_ReportingId;

	/// <summary>How much more the bonus gives when it was earned by watching a video ad.</summary>
	public float m_AdsMultiplier = 2f;

	public abstract void ActivateBonus(bool aIsAds);

	public abstract string GetBonusLabel(bool aIsAds);

	public virtual string GetIconId()
	{
		return m_IconId;
	}

	public virtual string GetReportingId()
	{
		// Falls back to the class name, so a bonus without a reporting id still reports under a
		// distinct id.
		return string.IsNullOrEmpty(m_ReportingId) ? GetType().Name : m_ReportingId;
	}

	public virtual bool IsHardCurrency()
	{
		return false;
	}
}

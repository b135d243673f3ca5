/// <summary>
/// Gives hard currency.
/// </summary>
public class HardCurrencyFairyBonus : BaseFairyBonus
{
	public int m_Amount = 1;

	private int GetAmount(bool aIsAds)
	{
		// With ads the amount is scaled and rounded to the nearest integer: m_Amount 3 with a
		// multiplier of 1.4 gives 4.2, which becomes 4.
		return aIsAds ? UnityEngine.Mathf.RoundToInt(m_Amount * m_AdsMultiplier) : m_Amount;
	}

	public override void ActivateBonus(bool aIsAds)
	{
		CurrencyManager.Instance.AddHardCurrency(GetAmount(aIsAds), false);
	}

	public override string GetBonusLabel(bool aIsAds)
	{
		return "+" + GetAmount(aIsAds);
	}

	public override bool IsHardCurrency()
	{
		return true;
	}
}

/// <summary>
/// The currency a wallet shows.
/// </summary>
public enum ECurrencyUI
{
	NONE,
	JUICE,
	HARD_CURRENCY,
	RELIC,
	STAR
}

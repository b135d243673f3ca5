/// <summary>
/// The tags a shop article can show; the promo tags show the percent of a promotion.
/// </summary>
public enum EShopPromoTag
{
	PERCENT_OFF = 0,
	PERCENT_MORE = 1,
	BEST_VALUE = 2,
	POPULAR = 3,
}

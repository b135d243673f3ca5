/// <summary>
/// The icon that a shop article template names by number (articleIcon).
/// </summary>
public enum ServerArticleIcon
{
	CURRENCY_BUNDLE_1,
	CURRENCY_BUNDLE_2,
	CURRENCY_BUNDLE_3,
	CURRENCY_BUNDLE_4,
	CURRENCY_BUNDLE_5
}

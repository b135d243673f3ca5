/// <summary>
/// The game's screens; ScreenEnumMapper gives the asset of each.
/// </summary>
public enum EScreen
{
	/// <summary>
	/// Invalid comes first, so a default EScreen names no screen.
	/// </summary>
	Invalid,
	AdsScreen,
	BubbleKingText,
	BubbleText,
	BubbleTextImage,
	CreditsScreen,
	CurrencyFX,
	FairyHelp,
	FingerScreen,
	FullscreenBlocker,
	GameFeedback,
	GameUI,
	InAppPurchaseFilter,
	InterPlanetTransition,
	Language,
	Leaderboard,
	Loading,
	MainScreen,
	MainSelector,
	NewBuffScreen,
	NewObjectiveScreen,
	NormalTransition,
	Option,
	PiercedBlocker,
	PlanetSelector,
	Upgrade
}

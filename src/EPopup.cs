/// <summary>
/// The game's popups; EPopupEnumMapper gives the asset of each.
/// </summary>
public enum EPopup
{
	ChristmasNewsPopup,
	CloudSave,
	FaceSelector,
	FairyPromo,
	FairyRewardCurrency,
	FairyRewardPowerUp,
	FairyVideoCurrency,
	FairyVideoPowerUp,
	GameInfo,
	GenericTwoChoice,
	IdleJuice,
	NewsGeneric,
	PelrotixMessagePopup,
	PrestigeConfirm,
	PromptToRateChoice,
	PromptToRateComment,
	PromptToRateThanks
}

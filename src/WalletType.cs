/// <summary>
/// Which wallet a WalletUI is: the game's own, or the one of a screen that currency FX fly to
/// instead.
/// </summary>
public enum WalletType
{
	/// <summary>
	/// First member, so a zero-initialized WalletType reads as Default.
	/// </summary>
	Default,
	FaceSelector,
	NewBuffScreenHC
}

using System;
using UnityEngine;

/// <summary>
/// How CurrencyFX shows a currency gain: the wallet the currency flies to (or the sliding
/// wallet), the screen point it starts from instead of the screen's centre, whether it is drawn
/// above everything, and what to call when it arrives.
/// </summary>
public struct CurrencyFxParams
{
	/// <summary>
	/// A default value has no callback, no start override, normal depth and the fixed wallet.
	/// </summary>
	public WalletType MWalletType { get; set; }
	public Action m_Callback;
	public bool m_ForceTopDepth;
	public Vector2? m_OverrideScreenStart;
	public bool m_UseSlidingWallet;
}

using System.Collections.Generic;

/// <summary>
/// One flight of currency icons to a wallet: the icons, the pool they come from, the values the
/// wallet shows as each icon lands, and how the flight was asked.
/// </summary>
public class AnimationValues
{
	public List<UISprite> m_Sprites;
	/// <summary>
	/// Typed as object, so any pool key type fits here.
	/// </summary>
	public object m_aIconPoolId;
	public List<string> m_WalletValues;
	public ECurrencyUI m_CurrencyType;
	public CurrencyFxParams m_CurrencyFxParams;
}

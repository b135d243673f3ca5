using System;
using UnityEngine;

/// <summary>
/// One of the buffs offered on the new buff screen: its button, icon, animation triggers and
/// where the relic animation plays when it is bought.
/// </summary>
[Serializable]
public class BuffButton
{
	/// <summary>
	/// The fields are public so that Unity serializes them inside the owning screen's inspector.
	/// </summary>
	public UIButtonMob m_Button;
	public UISprite m_BuffButtonIcon;
	public NewBuffScreenAnimationTriggers m_Triggers;
	public Transform m_CurrencyAnimationTarget;
}

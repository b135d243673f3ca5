/*
 * Wallet mode that shows the prestige (relic) currency and refreshes the label whenever
 * CurrencyManager reports a prestige change.
 */
using FrimaEngine;
using System;
using UnityEngine;

public class PrestigeWalletMode : CurrencyWalletMode
{
	/// <summary>
	/// Created once and then reused, so Unregister receives the same delegate that Register was
	/// given.
	/// </summary>
	private Action m_Callback;

	public override ECurrencyUI CurrencyType
	{
		get
		{
			return ECurrencyUI.RELIC;
		}
	}

	public override void OnSelectedMode(WalletUI aWalletUi)
	{
		if (m_Callback == null)
		{
			m_Callback = delegate
			{
				RefreshValue(aWalletUi);
			};
		}
		// The bool cast uses Unity's object check, so the call is skipped when no CurrencyManager
		// instance exists.
		if ((bool)MonoSingleton<CurrencyManager>.Instance)
		{
			MonoSingleton<CurrencyManager>.Instance.m_PrestigeCurrencyChanged.Register(m_Callback, aWalletUi);
		}
		RefreshValue(aWalletUi);
	}

	public override void OnUnselectedMode(WalletUI aWalletUi)
	{
		if ((bool)MonoSingleton<CurrencyManager>.Instance)
		{
			MonoSingleton<CurrencyManager>.Instance.m_PrestigeCurrencyChanged.Unregister(m_Callback);
		}
	}

	public void RefreshValue(WalletUI aWalletUi)
	{
		// Pushes an action that sets the relic icon and the current prestige points, tagged with
		// this mode's name.
		aWalletUi.SetChangeAction(delegate(ChangeWalletArgs x)
		{
			x.m_Icon.spriteName = aWalletUi.m_RelicSpriteName;
			x.m_Label.text = MonoSingleton<CurrencyManager>.Instance.PrestigePoint.ToString();
		}, "PrestigeWalletMode");
	}
}

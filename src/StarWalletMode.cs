/*
 * Wallet mode that shows the star count and refreshes the label whenever StarManager reports that
 * the star total changed.
 */
using FrimaEngine;
using System;
using UnityEngine;

public class StarWalletMode : CurrencyWalletMode
{
	/// <summary>
	/// Cached on first selection so the same delegate can be unregistered later.
	/// </summary>
	private Action m_Callback;

	public override ECurrencyUI CurrencyType
	{
		get
		{
			return ECurrencyUI.STAR;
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
		// The bool cast skips registration when the StarManager instance does not exist.
		if ((bool)MonoSingleton<StarManager>.Instance)
		{
			MonoSingleton<StarManager>.Instance.CurrentStarsChanged.Register(m_Callback, aWalletUi);
		}
		RefreshValue(aWalletUi);
	}

	public override void OnUnselectedMode(WalletUI aWalletUi)
	{
		if ((bool)MonoSingleton<StarManager>.Instance)
		{
			MonoSingleton<StarManager>.Instance.CurrentStarsChanged.Unregister(m_Callback);
		}
	}

	public void RefreshValue(WalletUI aWalletUi)
	{
		// Sets the stars icon and the current star total as the wallet's change action.
		aWalletUi.SetChangeAction(delegate(ChangeWalletArgs x)
		{
			x.m_Icon.spriteName = aWalletUi.m_StarsCurrencySpriteName;
			x.m_Label.text = MonoSingleton<StarManager>.Instance.CurrentStars.ToString();
		}, "StarWalletMode");
	}
}

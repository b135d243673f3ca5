/*
 * Base for wallet display modes: subclasses provide the currency type, and the hooks and sequence
 * default to doing nothing and null.
 */
using DG.Tweening;
using UnityEngine;

public abstract class WalletMode
{
	public abstract ECurrencyUI CurrencyType { get; }

	public virtual DG.Tweening.Sequence GetCurrentSequence
	{
		get
		{
			return null;
		}
	}

	public virtual void OnSelectedMode(WalletUI aWalletUi)
	{
	}

	public virtual void OnUnselectedMode(WalletUI aWalletUi)
	{
	}

	public virtual void ShowNextAnimationValue(WalletUI aWalletUi)
	{
	}
}

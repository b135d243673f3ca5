/*
 * Wallet mode that plays back a list of preset values. StartAnimation chooses the icon for the
 * currency and shows the first value. Each ShowNextAnimationValue call shows the following value
 * and then repeats the last one once the list runs out. A null or empty list shows an empty label.
 * IsPlaying only reflects StartAnimation and StopAnimation.
 */
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;

public class WalletAnimationMode : WalletMode
{
	private List<string> m_WalletValues;

	private int m_CurrentValueIndex;

	private ECurrencyUI m_CurrencyType;

	private bool m_IsPlaying;

	private string spriteName;

	public override ECurrencyUI CurrencyType
	{
		get
		{
			return m_CurrencyType;
		}
	}

	public bool IsPlaying
	{
		get
		{
			return m_IsPlaying;
		}
	}

	/// <summary>
	/// Any currency type not listed falls back to the juice sprite.
	/// </summary>
	public void StartAnimation(WalletUI aWalletUi, ECurrencyUI aCurrencyType, List<string> aWalletValues)
	{
		m_IsPlaying = true;
		m_CurrencyType = aCurrencyType;
		switch (aCurrencyType)
		{
		case ECurrencyUI.HARD_CURRENCY:
			spriteName = aWalletUi.m_HardCurrencySpriteName;
			break;
		case ECurrencyUI.JUICE:
			spriteName = aWalletUi.m_JuiceSpriteName;
			break;
		case ECurrencyUI.RELIC:
			spriteName = aWalletUi.m_RelicSpriteName;
			break;
		case ECurrencyUI.STAR:
			spriteName = aWalletUi.m_StarsCurrencySpriteName;
			break;
		default:
			spriteName = aWalletUi.m_JuiceSpriteName;
			break;
		}
		m_WalletValues = aWalletValues;
		m_CurrentValueIndex = 0;
		string value = GetNextWalletValue();
		QueueNextAction(aWalletUi, value);
	}

	public override void ShowNextAnimationValue(WalletUI aWalletUi)
	{
		string value = GetNextWalletValue();
		QueueNextAction(aWalletUi, value);
	}

	private void QueueNextAction(WalletUI aWalletUi, string value)
	{
		aWalletUi.SetChangeAction(delegate(ChangeWalletArgs x)
		{
			x.m_Icon.spriteName = spriteName;
			x.m_Label.text = value;
		}, "WalletAnimationMode");
	}

	/// <summary>
	/// Returns the value at the current index and then advances. For ["10","20"], successive calls
	/// give "10", "20", "20".
	/// </summary>
	private string GetNextWalletValue()
	{
		if (m_WalletValues != null && m_WalletValues.Count > 0)
		{
			string currentWalletValue = GetCurrentWalletValue();
			m_CurrentValueIndex++;
			return currentWalletValue;
		}
		return string.Empty;
	}

	private string GetCurrentWalletValue()
	{
		int num = m_CurrentValueIndex;
		// Clamps the index to the last entry, so calls past the end repeat the final value.
		num = Mathf.Min(m_WalletValues.Count - 1, num);
		string result = m_WalletValues[num];
		return result;
	}

	public void StopAnimation()
	{
		m_IsPlaying = false;
	}
}

/*
 * Shows a yes/no popup built from an eight-element object array: four display strings for title,
 * message, quantity and button texts, then yes and no callbacks and a flag that picks the reward
 * sprite. Both buttons and any other close attempt go through the invoke helpers, which share
 * m_InvokedCallback, so at most one callback fires per showing. While the popup updates, it forces
 * the wallet UI into hard-currency mode, and either button switches it back to JUICE after
 * closing.
 */
using UnityEngine;

using System;

public class NotEnoughHCPopup : MobsPopup
{
	public UILabel m_TitleLabel;
	public UILabel m_MessageLabel;
	public UILabel m_QuantityLabel;
	public UILabel m_YesLabel;
	public UILabel m_NoLabel;
	public UISprite m_RewardSprite;

	private string m_Title;
	private string m_Message;
	private string m_Quantity;
	private string m_YesText;
	private string m_NoText;
	private Action m_CallbackYes;
	private Action m_CallbackNo;
	private bool m_IsHC;

	private bool m_InvokedCallback;

	protected override void OnShowPopup(object a_Infos)
	{
		// The array order is fixed: indices 0 to 4 are cast as strings, 5 and 6 use as so a
		// non-Action entry becomes a null callback, and 7 is unboxed, which throws if it is null
		// or not a bool.
		object[] values = (object[])a_Infos;
		m_Title = (string)values[0];
		m_Message = (string)values[1];
		m_Quantity = (string)values[2];
		m_YesText = (string)values[3];
		m_NoText = (string)values[4];
		m_CallbackYes = values[5] as Action;
		m_CallbackNo = values[6] as Action;
		m_IsHC = (bool)values[7];

		// Fix the sprite
		if(!m_IsHC) {
			m_RewardSprite.spriteName = "ico_currencysoft_UI";
		} else {
			m_RewardSprite.spriteName = "ico_bundle_01_UI";
		}
		m_RewardSprite.SetDirty();
	
		m_YesLabel.text = m_YesText;
		m_NoLabel.text = m_NoText;
		m_TitleLabel.text = m_Title;
		m_MessageLabel.text = m_Message;
		m_QuantityLabel.text = m_Quantity;

		// Clearing the guard lets a reused popup fire a callback again on its next showing.
		m_InvokedCallback = false;
	}

	/// <summary>
	/// Any close that does not come from a button counts as no. If a button already fired a
	/// callback, the guard stops the no callback from firing twice. Returning true lets the close
	/// go ahead.
	/// </summary>
	protected override bool AttemptToClosePopup()
	{
		InvokeNo();
		return true;
	}

	public void OnClickYes()
	{
		// The yes callback runs before the popup closes. The wallet reset is skipped when the game
		// manager or its UI is not there.
		InvokeYes();
		TryClosePopup();
		
		if(!GameManager.IsInstantiated)
			return;
		if(GameManager.Instance.m_GameUI==null)
			return;
		GameManager.Instance.m_GameUI.m_WalletUi.SetCurrencyMode(ECurrencyUI.JUICE);
	}

	private void InvokeYes()
	{
		if (!m_InvokedCallback && m_CallbackYes != null)
		{
			m_CallbackYes.Invoke();
		}

		// The flag is set even when the callback is null, so a null yes still blocks a later no.
		m_InvokedCallback = true;
	}

	public void OnClickNo()
	{
		InvokeNo();
		TryClosePopup();
		
		if(!GameManager.IsInstantiated)
			return;
		if(GameManager.Instance.m_GameUI==null)
			return;
		GameManager.Instance.m_GameUI.m_WalletUi.SetCurrencyMode(ECurrencyUI.JUICE);
	}

	private void InvokeNo()
	{
		if (!m_InvokedCallback && m_CallbackNo != null)
		{
			m_CallbackNo.Invoke();
		}

		m_InvokedCallback = true;
	}
	
	/// <summary>
	/// Runs each frame while enabled and calls SetCurrencyMode only when the mode differs, so the
	/// wallet is not reset every frame.
	/// </summary>
	void Update()
	{
		//Force hard wallet
		if(!GameManager.IsInstantiated)
			return;
		if(GameManager.Instance.m_GameUI==null)
			return;
		if(GameManager.Instance.m_GameUI.m_WalletUi.CurrentWalletMode.CurrencyType != ECurrencyUI.HARD_CURRENCY)
			GameManager.Instance.m_GameUI.m_WalletUi.SetCurrencyMode(ECurrencyUI.HARD_CURRENCY);
	}


}

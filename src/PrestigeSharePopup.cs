/*
 * Shows a share-or-ok popup from a six-element array: title, message, quantity, share and ok
 * callbacks, and a flag that picks the currency icon. A guard flag lets at most one of the two
 * callbacks fire per showing, and any other close counts as ok.
 */
using UnityEngine;

using System;

public class PrestigeSharePopup : MobsPopup
{
	public UILabel m_TitleLabel;
	public UILabel m_MessageLabel;
	public UILabel m_QuantityLabel;
	public UISprite m_RewardSprite;
	
	private string m_Title;
	private string m_Message;
	private string m_Quantity;
	private Action m_CallbackShare;
	private Action m_CallbackOk;
	private bool m_IsHC;
	
	private bool m_InvokedCallback;
	
	protected override void OnShowPopup(object a_Infos)
	{
		// Entries 3 and 4 use as, so a wrong type gives a null callback. Entry 5 must be a boxed
		// bool or the unboxing throws.
		object[] values = (object[])a_Infos;
		m_Title = (string)values[0];
		m_Message = (string)values[1];
		m_Quantity = (string)values[2];
		m_CallbackShare = values[3] as Action;
		m_CallbackOk = values[4] as Action;
		m_IsHC = (bool)values[5];
		
		// Fix the sprite
		if(!m_IsHC) {
			m_RewardSprite.spriteName = "ico_currencysoft_UI";
		} else {
			m_RewardSprite.spriteName = "ico_currencyhard_UI";
		}
		m_RewardSprite.SetDirty();

		m_TitleLabel.text = m_Title;
		m_MessageLabel.text = m_Message;
		m_QuantityLabel.text = m_Quantity;
		
		m_InvokedCallback = false;
	}
	
	/// <summary>
	/// Any close that does not come from a button runs the ok path. If share already fired, the
	/// guard stops ok from firing too.
	/// </summary>
	protected override bool AttemptToClosePopup()
	{
		InvokeOk();
		return true;
	}
	
	public void OnClickShare()
	{
		InvokeShare();
		TryClosePopup();
	}
	
	private void InvokeShare()
	{
		if (!m_InvokedCallback && m_CallbackShare != null)
		{
			m_CallbackShare.Invoke();
		}
		
		// The flag is set even with a null callback, so a null share still blocks ok.
		m_InvokedCallback = true;
	}
	
	public void OnClickOk()
	{
		InvokeOk();
		TryClosePopup();
	}
	
	private void InvokeOk()
	{
		if (!m_InvokedCallback && m_CallbackOk != null)
		{
			m_CallbackOk.Invoke();
		}
		
		m_InvokedCallback = true;
	}
}

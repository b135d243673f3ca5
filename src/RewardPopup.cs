using UnityEngine;
using System;
using FrimaEngine;

public class RewardPopup : MobsPopup
{
	#region Member Variables
		
	/// <summary>
	/// Title
	/// </summary>
	public UILabel m_TitleLabel;

	/// <summary>
	/// Message
	/// </summary>
	public UILabel m_MessageLabel;

	/// <summary>
	/// Quantity
	/// </summary>
	public UILabel m_QuantityLabel;

	/// <summary>
	/// Button
	/// </summary>
	public UILabel m_ButtonLabel;

	/// <summary>
	/// Reward
	/// </summary>
	public UISprite m_RewardSprite;

	private string m_Title;

	private string m_Message;

	private string m_Quantity;

	private string m_ButtonText;

	private Action m_Callback;

	#endregion

	/// <summary>
	/// Called when [show popup].
	/// </summary>
	/// <param name="a_Infos">The a_ infos.</param>
	protected override void OnShowPopup(object a_Infos)
	{
		// The expected layout is title, message, quantity and button text as strings, then an
		// optional Action. A non-string entry throws, while a missing or non-Action callback
		// becomes null.
		object[] infos = (object[])a_Infos;
		m_Title = (string)infos [0];
		m_Message = (string)infos [1];
		m_Quantity = (string)infos [2];
		m_ButtonText = (string)infos [3];
		m_Callback = infos [4] as Action;

		// Update Popup Info
		m_TitleLabel.text = m_Title;
		m_MessageLabel.text = m_Message;
		m_QuantityLabel.text = m_Quantity;
		m_ButtonLabel.text = m_ButtonText;
	}

	/// <summary>
	/// Attempt to close popup
	/// </summary>
	/// <returns>
	/// return TRUE to close popup, FALSE to leave it open
	/// </returns>
	protected override bool AttemptToClosePopup()
	{
		// Runs on every close, not only from the OK button.
		if (m_Callback != null)
		{
			m_Callback();
		}
		
		return (true);
	}

	/// <summary>
	/// Raises the click ok event.
	/// </summary>
	public void OnClickOk()
	{
		TryClosePopup();
	}
}

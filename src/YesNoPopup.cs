using UnityEngine;
using System;
using FrimaEngine;

public class YesNoPopup : MobsPopup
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
	/// Yes
	/// </summary>
	public UILabel m_YesLabel;
	
	/// <summary>
	/// No
	/// </summary>
	public UILabel m_NoLabel;

	protected string m_Title;
	
	protected string m_Message;
	
	protected string m_Quantity;
	
	protected string m_YesText;
	
	protected string m_NoText;
	
	protected Action m_CallbackYes;
	
	protected Action m_CallbackNo;
	
	protected bool m_IsHC;

	protected bool m_InvokedCallback;

	#endregion
	
	/// <summary>
	/// Called when [show popup].
	/// </summary>
	/// <param name="a_Infos">The a_ infos.</param>
	protected override void OnShowPopup(object a_Infos)
	{
		// Eight entries are expected. Index 7 must be a boxed bool, because unboxing a null
		// throws.
		object[] infos = (object[])a_Infos;
		m_Title = (string)infos [0];
		m_Message = (string)infos [1];
		m_Quantity = (string)infos [2];
		m_YesText = (string)infos [3];
		m_NoText = (string)infos [4];
		m_CallbackYes = infos [5] as Action;
		m_CallbackNo = infos [6] as Action;
		m_IsHC = (bool)infos [7];
		
		// Update Popup Info
		m_YesLabel.text = m_YesText;
		m_NoLabel.text = m_NoText;
		m_TitleLabel.text = m_Title;
		m_MessageLabel.text = m_Message;
		// Reset on each showing, so exactly one of Yes or No can run per display.
		m_InvokedCallback = false;
	}
	
	/// <summary>
	/// Attempt to close popup
	/// </summary>
	/// <returns>
	/// return TRUE to close popup, FALSE to leave it open
	/// </returns>
	protected override bool AttemptToClosePopup()
	{
		// Any close counts as No unless Yes already ran.
		InvokeNo();

		return true;
	}
	
	/// <summary>
	/// Raises the click yes event.
	/// </summary>
	public void OnClickYes()
	{
		// Yes runs before the close, so the No inside AttemptToClosePopup is suppressed.
		InvokeYes();

		TryClosePopup();
	}

	private void InvokeYes()
	{
		if(!m_InvokedCallback && m_CallbackYes != null)
		{
			m_CallbackYes();
		}
		// Set even when the callback is null, so a later No is still suppressed.
		m_InvokedCallback = true;
	}
	
	/// <summary>
	/// Raises the click no event.
	/// </summary>
	public void OnClickNo()
	{
		InvokeNo();
		
		TryClosePopup();
	}

	private void InvokeNo()
	{
		if (!m_InvokedCallback && m_CallbackNo != null)
		{
			m_CallbackNo();
		}

		m_InvokedCallback = true;
	}
}

/*
 * Asks the player to confirm a prestige. It reads the prestige text and yes and no callbacks from
 * the info array, fills the labels with localized strings, and takes the planet sprite from GameUI
 * and the planet count from PrestigeManager. The yes and no helpers share one guard flag, so at
 * most one callback fires per showing, and any other close counts as no.
 */
using FrimaEngine;
using UnityEngine;

using System;
using System.Text;

public class PrestigeConfirmPopup : MobsPopup
{
	public UILabel m_TitleLabel;
	public UILabel m_MessageLabel;
	public UILabel m_ProgressionLabel;	
	public UILabel m_PrestigeLabel;	
	public UILabel m_YesLabel;
	public UILabel m_NoLabel;
	public UISprite m_RewardSprite;
	public UISprite m_PlanetSprite;
	
	private string m_Title;
	private string m_Message;
	private string m_Prestige;
	private string m_YesText;
	private string m_NoText;
	private Action m_CallbackYes;
	private Action m_CallbackNo;
	private bool m_IsHC;
	
	private bool m_InvokedCallback;
	
	protected override void OnShowPopup(object a_Infos)
	{
		// The array needs at least four entries. Index 0 is not read, index 1 is the prestige
		// text, and indices 2 and 3 are the callbacks, which become null if they are not Actions.
		object[] values = (object[])a_Infos;
		m_Prestige = (string)values[1];
		m_CallbackYes = values[2] as Action;
		m_CallbackNo = values[3] as Action;
		m_InvokedCallback = false;
		
		// The player name is passed to GetString with the title key.
		m_TitleLabel.text = MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_PRESTIGE_MENU, "PRESTIGE_CHOICE_POPUP_TITLE", MonoSingleton<PlayerProfile>.Instance.PlayerName);
		m_MessageLabel.text = MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_PRESTIGE_MENU, "PRESTIGE_CHOICE_POPUP_DESCRIPTION");
		m_YesLabel.text = MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_PRESTIGE_MENU, "PRESTIGE_BUTTON_TITLE");
		m_NoLabel.text = MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_PRESTIGE_MENU, "PRESTIGE_MENU_NOPE_BUTTON");
		m_PrestigeLabel.text = m_Prestige;
		m_PlanetSprite.spriteName = GameUI.CurrentPlanetSpriteName;
		// The buy-planet count is shown as a plain integer string.
		m_ProgressionLabel.text = PrestigeManager.Instance.GetPossibleBuyPlanetCount ().ToString();
	}
	
	/// <summary>
	/// A close that does not come from a button runs the no path. After a click, the guard keeps it
	/// from firing a second callback.
	/// </summary>
	protected override bool AttemptToClosePopup()
	{
		InvokeNo();
		return true;
	}
	
	public void OnClickYes()
	{
		InvokeYes();
		TryClosePopup();
	}
	
	private void InvokeYes()
	{
		if (!m_InvokedCallback && m_CallbackYes != null)
		{
			m_CallbackYes.Invoke();
		}
		
		// Setting the flag even when m_CallbackYes is null still stops a later no callback.
		m_InvokedCallback = true;
	}
	
	public void OnClickNo()
	{
		InvokeNo();
		TryClosePopup();
	}
	
	private void InvokeNo()
	{
		if (!m_InvokedCallback && m_CallbackNo != null)
		{
			m_CallbackNo.Invoke();
		}
		
		m_InvokedCallback = true;
	}
}

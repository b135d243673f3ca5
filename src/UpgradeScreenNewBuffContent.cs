/*
 * Shows the entry that buys a new buff with prestige points. RefreshDisplay sets the price and
 * button state from BuffManager, and a click opens the new-buff screen rather than buying
 * directly.
 */
using System.Collections.Generic;
using FrimaEngine;
using UnityEngine;

public class UpgradeScreenNewBuffContent : UpgradeScreenUpgradableContent
{
	public UILabel m_Cost;

	public GameObject m_PrestigeCurrencyIcon;

	public UpgradeScreenNewBuffContent()
	{
	}

	public override void RefreshDisplay()
	{
		base.RefreshDisplay();
		BuffManager buffManager = MonoSingleton<BuffManager>.Instance;
		LocManager loc = MonoSingleton<LocManager>.Instance;
		List<BuffConfig> buffsToUnlock = buffManager.GetRandomBuffsToUnlock();
		m_ButtonTitle.text = loc.GetString(LocData.SECTION_ARTEFACT_MENU, "ARTEFACT_MENU_BUY_BUTTON");
		// The random list only serves to test whether any buff is left. When none is, the entry
		// shows the all-bought text and a disabled button.
		if (buffsToUnlock.Count > 0)
		{
			m_Cost.text = buffManager.GetUnlockBuffPrice().ToString();
			m_PrestigeCurrencyIcon.gameObject.SetActive(true);
			m_Button.isEnabled = MonoSingleton<CurrencyManager>.Instance.PrestigePoint >= buffManager.GetUnlockBuffPrice();
		}
		else
		{
			m_Description.text = loc.GetString(LocData.SECTION_ARTEFACT_MENU, "ARTEFACT_MENU_ALL_BOUGHT");
			m_Cost.text = string.Empty;
			m_PrestigeCurrencyIcon.gameObject.SetActive(false);
			m_Button.isEnabled = false;
		}
	}

	protected override void OnButtonClick()
	{
		// Does not call the base click handler. It asks UIButtonMob for a six-frame temporary
		// delay, then switches screens.
		UIButtonMob.AddTemporaryFrameDelay(6);
		MonoSingleton<ScreenManagerMobs>.Instance.ShowScreen(ScreenEnumMapper.GetValue(EScreen.NewBuffScreen));
		AudioController.Play(ESFXs.SFX_GUI_Select_Button_GoArtifactMenu.ToString());
	}
}

/*
 * Shows an upgrade-screen entry that gives a one-time hard-currency bonus when the player follows
 * the social page link. Show wires the button to OnButtonClick and Hide unwires it, both through
 * one cached delegate. RefreshDisplay hides the entry once IAPManager.FacebookUsed is set. A click
 * needs an internet connection; it then sets that flag, credits the bonus, saves the IAPManager
 * data and opens the configured page.
 */
using FrimaEngine;

public class UpgradeScreenFacebookLikeContent : UpgradeScreenBaseContent

{
	public UIButtonMob m_Button;

	private UpgradeScreen.FacebookLikeScrollData m_ScrollData;

	/// <summary>
	/// Cached so that Hide removes the same delegate instance that Show added.
	/// </summary>
	private EventDelegate m_EventDelegate;

	/// <summary>
	/// Amount of hard currency credited by the one-time reward.
	/// </summary>
	private int HC_BONUS = 50;

	public UpgradeScreenFacebookLikeContent()
	{
	}

	public override void RefreshDisplay()
	{
		base.RefreshDisplay();
		if (MonoSingleton<IAPManager>.Instance.FacebookUsed)
		{
			Hide();
		}
	}

	public override void Show(UpgradeScreen.ScrollData aScrollData)
	{
		// The cast throws if the screen passes any other ScrollData type.
		m_ScrollData = (UpgradeScreen.FacebookLikeScrollData)aScrollData;
		if (m_EventDelegate == null)
		{
			m_EventDelegate = new EventDelegate(OnButtonClick);
		}
		m_Button.onClick.Add(m_EventDelegate);
		base.Show(m_ScrollData);
	}

	public override void Hide()
	{
		m_Button.onClick.Remove(m_EventDelegate);
		base.Hide();
	}

	protected override void OnButtonClick()
	{
		if (!MonoSingleton<IAPManager>.Instance.FacebookUsed)
		{
			LocManager loc = MonoSingleton<LocManager>.Instance;
			if (MonoSingleton<ServerManager>.Instance.InternetAvailable)
			{
				// The flag is set before any reward step, so the later clicks skip this whole
				// branch and only reach base.OnButtonClick.
				MonoSingleton<IAPManager>.Instance.FacebookUsed = true;
				MonoSingleton<GameManager>.Instance.m_UpgradeScreen.RefreshPanelOpenState();
				HardCurrencyGain gain = MonoSingleton<CurrencyManager>.Instance.AddHardCurrency(HC_BONUS, false);
				MonoSingleton<GameManager>.Instance.m_UpgradeScreen.SetCurrency(ECurrencyUI.HARD_CURRENCY);
				MonoSingleton<PopupManagerMobs>.Instance.ShowGenericOkPopup(
					loc.GetString(LocData.SECTION_SHOP, "SHOP_FACEBOOK_THANKS"),
					loc.GetString(LocData.SECTION_POPUP, "POPUP_INFORMATION"),
					loc.GetString(LocData.SECTION_POPUP, "POPUP_OK"),
					null, null);
				MonoSingleton<GameFeedbackManager>.Instance.ShowCurrencyFx(gain, (System.Action)null);
				MonoSingleton<SaveManager>.Instance.Save(ApplicationConfig.ManagerId.IAPManager.ToString());
				UnityEngine.Application.OpenURL(MonoSingleton<ServerManager>.Instance.m_ServerConfig.m_FacebookPageAddress);
				m_ScrollData.m_ClickAction();
			}
			else
			{
				MonoSingleton<PopupManagerMobs>.Instance.ShowGenericOkPopup(
					loc.GetString(LocData.SECTION_POPUP, "POPUP_ERROR_TITLE"),
					loc.GetString(LocData.SECTION_POPUP, "POPUP_INTERNET_REQUIREMENT"),
					loc.GetString(LocData.SECTION_POPUP, "POPUP_OK"),
					null, null);
			}
		}
		base.OnButtonClick();
	}
}

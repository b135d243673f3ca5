/*
 * Drives the prestige entry of the upgrade screen. Show sets up the breadcrumb callbacks, enables
 * the button and tints the icon by whether the player can prestige, and installs RefreshDisplay as
 * the upgrade data's refresh callback. RefreshDisplay fills the title, the star requirement and
 * the promo tag, then defers to the base class. While shown, Update rewrites the limited-offer
 * countdown once per second, and an expired countdown triggers a full RefreshDisplay. Clicking
 * opens a confirmation popup whose confirm callback performs the prestige.
 */
using UnityEngine;
using FrimaEngine;

public class UpgradeScreenPrestigeContent : UpgradeScreenUpgradableContent {
	public Breadcrumb m_Breadcrumb;

	public GameObject m_RequirementContainer;
	public UILabel m_RequirementLabel;
	public UILabel m_LimitedOfferLabel;

	public UISprite m_PromoTag;
	public UILabel m_PromoTagLabel;

	/// <summary>
	/// Seconds accumulated since the last countdown tick; m_UpdateTimer is the tick interval of one
	/// second.
	/// </summary>
	private float m_UpdateTime;
	private float m_UpdateTimer = 1;

	public override void RefreshDisplay ()
	{
		m_ButtonTitle.text = MonoSingleton<LocManager>.Instance.GetString (LocData.SECTION_PRESTIGE_MENU, "PRESTIGE_BUTTON_TITLE");
		m_RequirementLabel.text = MonoSingleton<PrestigeManager>.Instance.PrestigeStarRequirement.ToString ();
		// The requirement stays visible only while prestige is not yet possible.
		m_RequirementContainer.SetActive (!MonoSingleton<PrestigeManager>.Instance.CanPrestige ());

		RefreshPromo ();

		base.RefreshDisplay ();
	}

	public override void Show (UpgradeScreen.ScrollData aScrollData)
	{
		// Cleared first because RefreshBreadcrumb ORs with the current state, so a state left on
		// from an earlier Show could never turn off.
		m_Breadcrumb.SetState (false);
		// Owned by this component; OnBreadcrumpWasSeen unregisters itself on its first call.
		m_Breadcrumb.m_Seen.Register (OnBreadcrumpWasSeen, this);

		// The flag's value is ignored; any change simply re-evaluates the breadcrumb.
		MonoSingleton<PrestigeManager>.Instance.m_HasSeenPrestigeReady.m_Event.Register ((bool value) => {
			RefreshBreadcrumb ();
		}, this);

		RefreshBreadcrumb ();
		base.Show (aScrollData);

		if (!MonoSingleton<PrestigeManager>.Instance.CanPrestige ()) {
			m_Button.isEnabled = false;

			SetTints (m_Icon, false);
		} else {
			m_Button.isEnabled = true;

			SetTints (m_Icon, true);
		}

		// The upgrade data's refresh callback now calls this class's RefreshDisplay.
		m_UpgradeData.m_Refresh = RefreshDisplay;
	}

	public override void Hide ()
	{
		base.Hide ();
	}

	private void Update ()
	{
		if (m_Shown) {
			m_UpdateTime += Time.deltaTime;
			if (m_UpdateTime >= m_UpdateTimer) {
				// Subtracting instead of zeroing keeps the overshoot, e.g. 1.02 becomes 0.02, so
				// ticks do not drift later over time.
				m_UpdateTime -= m_UpdateTimer;
				RefreshLimitedOffer ();
			}
		}
	}

	protected override void OnButtonClick ()
	{
		base.OnButtonClick ();

		int curFaceLevel = MonoSingleton<LevelManager>.Instance.FaceLevel;

		int planetNumber = MonoSingleton<LevelManager>.Instance.ToPlanetNumber (curFaceLevel);
		int faceNumber = MonoSingleton<LevelManager>.Instance.ToFaceNumber (curFaceLevel);
		// For example, planet 3 and face 2 give "3-2" for the popup text.
		string worldName = planetNumber.ToString () + "-" + faceNumber.ToString ();

		MonoSingleton<PopupManagerMobs>.Instance.ShowPrestigeConfirmPopup (worldName, MonoSingleton<PrestigeManager>.Instance.CalculatePrestigePointRewardByStar ().ToString (), OnPrestigeConfirm, null);

		m_Breadcrumb.SetState (false);
	}

	private void OnPrestigeConfirm ()
	{
		MonoSingleton<PrestigeManager>.Instance.DoPrestige ();
	}

	private void RefreshBreadcrumb ()
	{
		bool isCanPrestige = MonoSingleton<PrestigeManager>.Instance.WarnCanPrestige ();
		// Sticky: once on, the breadcrumb stays on until Show or a click clears it.
		m_Breadcrumb.SetState (isCanPrestige || m_Breadcrumb.GetState ());
	}

	private void OnBreadcrumpWasSeen ()
	{
		// Unregistering makes MarkPrestigeSeen run once per registration made in Show.
		m_Breadcrumb.m_Seen.Unregister (OnBreadcrumpWasSeen);

		MonoSingleton<PrestigeManager>.Instance.MarkPrestigeSeen ();
	}

	private void RefreshPromo ()
	{
		string promoTemplateId = PrestigeManager.PRESTIGE_SHOP_TEMPLATE_ID;

		Promo promo = MonoSingleton<AvailabilityManager>.Instance.GetActivePromoByTargetTemplateId (promoTemplateId);
		if (promo != null) {
			// The tag uses the PERCENT_MORE style with the promo's new quantity as its text.
			SetPromoTag (m_PromoTag, m_PromoTagLabel, EShopPromoTagEnumMapper.GetValue (EShopPromoTag.PERCENT_MORE), promo.GetNewQty ().ToString ());

			m_LimitedOfferLabel.enabled = true;
		} else {
			m_PromoTag.enabled = false;
			m_PromoTagLabel.enabled = false;
			m_LimitedOfferLabel.enabled = false;
		}

		// Fills the countdown at once instead of waiting for the next one-second tick.
		RefreshLimitedOffer ();
	}

	private void RefreshLimitedOffer ()
	{
		string promoTemplateId = PrestigeManager.PRESTIGE_SHOP_TEMPLATE_ID;

		Promo promo = MonoSingleton<AvailabilityManager>.Instance.GetActivePromoByTargetTemplateId (promoTemplateId);
		if (promo != null) {
			// Remaining time is the promo's change time minus the current UTC time.
			System.TimeSpan timeLeft = MonoSingleton<ShopManager>.Instance.TimeToChange (promo) - System.DateTime.UtcNow;
			if (timeLeft.TotalMilliseconds <= 0) {
				// An expired offer rebuilds the whole display, which queries the promo again.
				RefreshDisplay ();
			} else {
				string output = MonoSingleton<LocManager>.Instance.FormatTimeSpan (timeLeft, 0);
				m_LimitedOfferLabel.text = MonoSingleton<LocManager>.Instance.GetString (LocData.SECTION_SHOP, "SHOP_LIMITED_OFFER", output);
			}
		} else {
			m_LimitedOfferLabel.enabled = false;
		}
	}
}

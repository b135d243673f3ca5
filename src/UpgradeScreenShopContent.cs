/*
 * Renders one shop article in the upgrade screen and starts its purchase. RefreshDisplay asks
 * ShopManager for the article's active promo, then either rewrites the localized description to
 * insert the promoted quantity after the normal one and frames the original with a stroke sprite,
 * or shows plain text. Both paths then set the promo tag, name, icon and price. Update rewrites
 * the limited-offer countdown once per second and refreshes fully when it runs out. Clicking
 * records the expected hard-currency reward and hands the article and promo to IAPManager; an
 * owned unique purchase switches to a purchased view.
 */
using UnityEngine;
using FrimaEngine;
using com.garrarel.mobs.module.shop.template;

public class UpgradeScreenShopContent : UpgradeScreenBaseContent {
	/// <summary>
	/// Set on click for unique purchases and consumed in SwitchToPurchased, so the currency effect
	/// plays once after a click.
	/// </summary>
	private bool m_FlagTriedToBuyOneTimePurchase;

	private UpgradeScreen.ShopScrollData m_Data;

	public UILabel m_Description;
	public UISprite m_Icon;
	public UIButtonMob m_Button;
	public UISprite m_PromoStroke;
	public UILabel m_CurrencyLabel;

	public UILabel m_LimitedOfferLabel;
	public UISprite m_PromoTag;
	public UILabel m_PromoTagLabel;
	public UILabel m_ButtonLabel;
	public Animator m_PurchasedButton;
	
	private float m_UpdateTime;
	private float m_UpdateTimer = 1f;

	public Breadcrumb m_Breadcrumb;

	/// <summary>
	/// Cached by RefreshDisplay; reused by the tag, the countdown, the breadcrumb and the purchase
	/// call.
	/// </summary>
	private Promo m_ActivePromo;
	private bool m_PromoIsActive;

	/// <summary>
	/// Captured only on the promo path; OnButtonClick falls back to the article quantity when it is
	/// below 10.
	/// </summary>
	private int m_BaseHC;

	private EventDelegate m_EventDelegate = null;

	/// <summary>
	/// Pixel offsets applied to the measured bounds of the normal quantity when anchoring the
	/// stroke sprite.
	/// </summary>
	private int STROKE_LEFT_OFFSET = 11;
	private int STROKE_RIGHT_OFFSET = -9;
	private int STROKE_TOP_OFFSET = 15;
	private int STROKE_BOTTOM_OFFSET = 17;

	/// <summary>
	/// NGUI colour codes: regular text, promoted quantity, and "[-]", which returns to the previous
	/// colour.
	/// </summary>
	private string REGULAR_COLOR_CODE = "[A4EECD]";
	private string PROMO_COLOR_CODE = "[FFEA0D]";
	private string REVERT_COLOR_CODE = "[-]";

	public override void Show (UpgradeScreen.ScrollData aScrollData)
	{
		m_Breadcrumb.m_Seen.Register (Seen, this);
		m_Shown = true;

		m_Data = (UpgradeScreen.ShopScrollData)aScrollData;
		// Show overwrites these icon ids on every display.
		m_Data.m_NormalIconId = string.Empty;
		m_Data.m_PromoIconId = "ico_promo_03_UI";
		
		if (m_EventDelegate == null) {
			m_EventDelegate = new EventDelegate (OnButtonClick);
		}
		m_Button.onClick.Add (m_EventDelegate);

		base.Show (aScrollData);
	}

	public override void Hide ()
	{
		m_Shown = false;
		HideBreadcrumbs ();

		m_Button.onClick.Remove (m_EventDelegate);
		
		base.Hide ();
	}

	/// <summary>
	/// Refreshes only when the returned promo targets this row's article.
	/// </summary>
	public void AvailabilityManager_OnAvailabilityChanged ()
	{
		UpdatePromo (MonoSingleton<ShopManager>.Instance.GetActivePromo (m_Data.m_ShopArticle));
	}

	public void UpdatePromo (Promo aPromo)
	{
		if (aPromo != null && m_Data != null && m_Data.m_ShopArticle != null) {
			QuantityPromotionTemplate qpt = aPromo.GetTemplate<QuantityPromotionTemplate>();
			// A promo for another article leaves this row as it is.
			if (qpt.shopArticleTemplateId == m_Data.m_ShopArticle.Id) {
				RefreshDisplay();
			}
		}
	}

	private void SwitchToPurchased ()
	{
		m_Button.gameObject.SetActive (false);
		m_ButtonLabel.gameObject.SetActive (false);
		m_PurchasedButton.gameObject.SetActive (true);
		if (m_FlagTriedToBuyOneTimePurchase) {
			m_FlagTriedToBuyOneTimePurchase = false;
			JuiceGain jg = new JuiceGain ();
			jg.m_AmountAfter = MonoSingleton<CurrencyManager>.Instance.JuiceQuantity;
			// Before and after are both set to the current quantity.
			jg.m_AmountBefore = MonoSingleton<CurrencyManager>.Instance.JuiceQuantity;
			jg.m_Source = CurrencyManager.JuiceSource.QUEST;
			MonoSingleton<GameFeedbackManager>.Instance.ShowCurrencyFx (jg, () => {
				// Runs after the currency effect finishes.
				MonoSingleton<GameManager>.Instance.m_GameUI.Activate2xIapFlag ();
			}, true);
		}
	}

	/// <summary>
	/// Cuts a formatted number after its integer digits and group separators. Example: 12500 gives
	/// magnitude 4 and one separator, so "12.500,0" is cut to six characters, "12.500"; 500 gives
	/// "500".
	/// </summary>
	private string TrimDecimals (string aStr, int aQty, bool aSpace)
	{
		int magnitude = (int)Mathf.Floor (Mathf.Log10 (aQty));
		int spaces = aSpace ? (magnitude / 3) : 0;
		spaces = spaces < 0 ? 0 : spaces;
		return aStr.Substring(0, magnitude + spaces + 1);
	}

	private void RefreshDisplayHC ()
	{
		// Becomes 1 for quantities of 1000 or more, widening the stroke by 23 pixels.
		int hcExtraLenght = 0;
		string localizedText = MonoSingleton<LocManager>.Instance.GetString (m_Data.m_ShopArticle.descLocId.sectionName, m_Data.m_ShopArticle.descLocId.stringGuid);
		int promoQuantity = m_ActivePromo.GetNewQty ();
		// This format gives plain digits with no grouping; leading spaces are trimmed.
		string promoString = promoQuantity.ToString ("#################0").TrimStart (new char [] { ' ' });
		string normalString = m_Data.m_ShopArticle.reward.quantity.ToString ("#################0").TrimStart (new char [] { ' ' });
		m_BaseHC = m_Data.m_ShopArticle.reward.quantity;
		// The description must contain the normal quantity; later blocks try other number forms
		// until one is found.
		int index = localizedText.IndexOf (normalString);

		if (m_Data.m_ShopArticle.reward.quantity >= 1000)
			hcExtraLenght = 1;

		if (index == -1) {
			// In this format the spaces are literal, so small numbers keep leading spaces, which
			// TrimStart removes.
			promoString = promoQuantity.ToString ("### ### ### ### ### ##0").TrimStart (new char [] { ' ' });
			normalString = m_Data.m_ShopArticle.reward.quantity.ToString ("### ### ### ### ### ##0").TrimStart (new char [] { ' ' });
			index = localizedText.IndexOf (normalString);
		}
		if (index == -1) {
			promoString = promoQuantity.ToString ("###,###,###,###,###,##0").TrimStart (new char [] { ' ' });
			normalString = m_Data.m_ShopArticle.reward.quantity.ToString ("###,###,###,###,###,##0").TrimStart (new char [] { ' ' });
			index = localizedText.IndexOf (normalString);
		}

		if (index == -1) {
            // Last fallback: Danish culture groups with dots, e.g. 12500 becomes "12.500" after
            // TrimDecimals removes the decimal part.
            System.Globalization.CultureInfo ci = System.Globalization.CultureInfo.CreateSpecificCulture("da-DK");
            ci.NumberFormat.NumberDecimalDigits = 0;
			promoString = promoQuantity.ToString ("N1", ci);
			promoString = TrimDecimals(promoString, promoQuantity, true);
			normalString = m_Data.m_ShopArticle.reward.quantity.ToString ("N1", ci);
			normalString = TrimDecimals(normalString, m_Data.m_ShopArticle.reward.quantity, true);
			index = localizedText.IndexOf (normalString);
		}

		// Promoted quantity in the promo colour and bold, then the regular colour is reopened for
		// the rest of the text.
		string injectString = PROMO_COLOR_CODE + "[b]" + promoString + "[/b]" + REVERT_COLOR_CODE + REGULAR_COLOR_CODE;
		injectString = " " + injectString.Trim (' ') + " ";
		// The promoted quantity is inserted right after the normal one, padded by single spaces.
		localizedText = localizedText.Insert (index + normalString.Length, injectString);

		m_Description.supportEncoding = true;
		// Text is assigned before measuring so the label lays out the glyphs it reports bounds
		// for.
		m_Description.text = localizedText;
		int indexStart = localizedText.IndexOf (normalString);
		Vector2 lowerLeftCorner, upperRightCorner, lowerRightCorner, junk;
		m_Description.GetCharLocalBoundsAtIndex (indexStart, out lowerLeftCorner, out junk);
		// Bounds of the first character of the normal quantity and of the character just after it
		// define the stroke's span.
		m_Description.GetCharLocalBoundsAtIndex (indexStart + normalString.Length, out lowerRightCorner, out upperRightCorner);

		upperRightCorner.x += hcExtraLenght * 23;

		m_PromoStroke.enabled = true;
		m_PromoStroke.leftAnchor.absolute = (int)lowerLeftCorner.x - STROKE_LEFT_OFFSET;
		m_PromoStroke.rightAnchor.absolute = (int)upperRightCorner.x + STROKE_RIGHT_OFFSET;

		int topAnchor = (int)lowerLeftCorner.y - STROKE_TOP_OFFSET;
		int botAnchor = (int)upperRightCorner.y + STROKE_BOTTOM_OFFSET;
		
		int minRectHeight = 18;
		// Keeps the stroke at least 18 pixels tall: if top and bottom are 10 apart, compensation
		// is (18-10)/2 = 4, applied to both edges.
		int compensation = Mathf.Abs(Mathf.Max(0, minRectHeight - Mathf.Abs(topAnchor - botAnchor)) / 2);
		m_PromoStroke.topAnchor.absolute = topAnchor + compensation;
		m_PromoStroke.bottomAnchor.absolute = botAnchor - compensation;

		// The new absolute offsets take effect only once the anchors are reset and updated.
		m_PromoStroke.ResetAnchors();
		m_PromoStroke.UpdateAnchors ();

		// Colour codes are added after measuring; the prefix goes in last so index still points
		// just after the normal quantity.
		localizedText = localizedText.Insert (index + normalString.Length, REVERT_COLOR_CODE);
		localizedText = localizedText.Insert (0, REGULAR_COLOR_CODE);
		m_Description.text = localizedText;

		m_LimitedOfferLabel.enabled = true; 

		SetPromoTag (m_ActivePromo);
	}

	private void RefreshDisplayNoPromo ()
	{
		// Without an article nothing is drawn.
		if (m_Data == null || m_Data.m_ShopArticle == null) {
			return;
		}

		string localizedText = MonoSingleton<LocManager>.Instance.GetString (m_Data.m_ShopArticle.descLocId.sectionName, m_Data.m_ShopArticle.descLocId.stringGuid);
		localizedText = localizedText.Insert (0, REGULAR_COLOR_CODE);
		m_Description.supportEncoding = true;
		m_Description.text = localizedText;
		
		m_PromoStroke.enabled = false;
		m_LimitedOfferLabel.enabled = false;
		
		SetPromoTag (m_ActivePromo);
	}

	private void RefreshDisplayAfterBasics ()
	{
		m_CurrencyLabel.text = MonoSingleton<LocManager>.Instance.GetString (m_Data.m_ShopArticle.nameLocId.sectionName, m_Data.m_ShopArticle.nameLocId.stringGuid);
		
		//Hc Icon
		if (m_Data.IsUniquePurchase ()) {
			m_Icon.spriteName = "ico_singlepurchase_01_UI";
			// An owned one-time purchase swaps the buy button for the purchased view.
			if (MonoSingleton<ShopManager>.Instance.BoughtOneTimePurchase (m_Data.m_ShopArticle.externalProductId)) {
				SwitchToPurchased ();
			}
		} else {
			m_Icon.spriteName = BackendValueMappings.GetHCIcon ((ServerArticleIcon)m_Data.m_ShopArticle.articleIcon);
		}
		
		m_Icon.SetDirty ();
		
		m_ButtonLabel.text = MonoSingleton<IAPManager>.Instance.GetLocalizedPriceString(m_Data.m_ShopArticle.externalProductId);
	}

	public override void RefreshDisplay ()
	{
		// The base refresh runs even when there is no article to draw.
		base.RefreshDisplay ();

		if (m_Data == null || m_Data.m_ShopArticle == null) {
			return;
		}

		m_ActivePromo = MonoSingleton<ShopManager>.Instance.GetActivePromo (m_Data.m_ShopArticle);
		// Read later by RefreshLimitedOffer and by the click and breadcrumb code.
		m_PromoIsActive = m_ActivePromo != null;

		if (m_PromoIsActive) {
			RefreshDisplayHC ();
		} else {
			RefreshDisplayNoPromo ();
		}

		RefreshDisplayAfterBasics ();

		// Runs after the promo was cached above, since the countdown reads it.
		RefreshLimitedOffer ();
		RefreshBreadcrumbs ();
	}

	/// <summary>
	/// With no tag id, the tag is hidden. A tag id other than PERCENT_OFF is matched among the
	/// first four tag values, excluding PERCENT_OFF and PERCENT_MORE. A PERCENT_OFF id shows the
	/// promo's percentage change: quantity 100 raised to 150 gives (150-100)/100*100 = "50".
	/// </summary>
	private void SetPromoTag (Promo a_Promo)
	{
		if (string.IsNullOrEmpty (m_Data.m_ShopArticle.tagTemplateId)) {
			m_PromoTag.enabled = false;
			m_PromoTagLabel.enabled = false;
			return;
		}
		if (m_Data.m_ShopArticle.tagTemplateId != EShopPromoTagEnumMapper.GetValue (EShopPromoTag.PERCENT_OFF).m_TemplateId) {
			bool success = false;
			// Only enum values 0 to 3 are searched; a tag with no match is hidden.
			for (int i = 0; i < 4; i++) {
				ShopPromoTagData curTag = EShopPromoTagEnumMapper.GetValue ((EShopPromoTag)i);
				if (string.Compare (curTag.m_TemplateId, m_Data.m_ShopArticle.tagTemplateId) == 0 && 
				    curTag != EShopPromoTagEnumMapper.GetValue (EShopPromoTag.PERCENT_OFF) && curTag != EShopPromoTagEnumMapper.GetValue (EShopPromoTag.PERCENT_MORE)) {
					success = true;
					SetPromoTag (m_PromoTag, m_PromoTagLabel, curTag, null);
					break;
				}
			}
			if (!success) {
				m_PromoTag.enabled = false;
				m_PromoTagLabel.enabled = false;
			}
		} else if (a_Promo != null) {
			// Quantity promos are labelled PERCENT_MORE, others PERCENT_OFF; both use the same
			// formula.
			if (a_Promo.GetTemplateType () == typeof(QuantityPromotionTemplate)) {
				float percent = (((float)a_Promo.GetNewQty () - (float)m_Data.m_ShopArticle.reward.quantity) / (float)m_Data.m_ShopArticle.reward.quantity) * 100f;
				SetPromoTag (m_PromoTag, m_PromoTagLabel, EShopPromoTagEnumMapper.GetValue (EShopPromoTag.PERCENT_MORE), percent.ToString ("#0"));
			} else {
				float percentOff = (((float)a_Promo.GetNewQty () - (float)m_Data.m_ShopArticle.reward.quantity) / (float)m_Data.m_ShopArticle.reward.quantity) * 100f;
				SetPromoTag (m_PromoTag, m_PromoTagLabel, EShopPromoTagEnumMapper.GetValue (EShopPromoTag.PERCENT_OFF), percentOff.ToString ("#0"));
			}
		} else {
			m_PromoTag.enabled = false;
			m_PromoTagLabel.enabled = false;
		}
	}
	
	private void Update ()
	{
		if (m_Shown) {
			m_UpdateTime += Time.deltaTime;
			if (m_UpdateTime >= m_UpdateTimer) {
				// Subtracting keeps the overshoot so ticks stay one second apart.
				m_UpdateTime -= m_UpdateTimer;
				RefreshLimitedOffer ();
			}
		}
	}

	private void RefreshLimitedOffer ()
	{
		if (m_PromoIsActive) {
			System.TimeSpan timeLeft = MonoSingleton<ShopManager>.Instance.TimeToChange (m_ActivePromo) - System.DateTime.UtcNow;
			// An expired promo triggers a full refresh, which asks for the active promo again.
			if (timeLeft.TotalMilliseconds <= 0) {
				RefreshDisplay ();
			} else {
				string output = MonoSingleton<LocManager>.Instance.FormatTimeSpan (timeLeft, 0);
				m_LimitedOfferLabel.text = MonoSingleton<LocManager>.Instance.GetString (LocData.SECTION_SHOP, "SHOP_LIMITED_OFFER", output);
			}
		} else {
			// The text is cleared only while the label is active and enabled.
			if (m_LimitedOfferLabel.isActiveAndEnabled) {
				m_LimitedOfferLabel.text = string.Empty;
			}
		}
	}

	protected override void OnButtonClick ()
	{
		base.OnButtonClick ();

		if (m_Data.IsUniquePurchase ()) {
			//flag to change the one time purchase.
			m_FlagTriedToBuyOneTimePurchase = true;
		}

		m_Button.SetState (UIButtonColor.State.Pressed, true);

		// Example: with no promo m_BaseHC is 0, so an article worth 500 sets m_NextHCReward to
		// 500; a quantity of exactly 10 is not recorded.
		int hcQuantity = m_BaseHC;
		if (hcQuantity < 10 && m_Data != null && m_Data.m_ShopArticle != null)
			hcQuantity = m_Data.m_ShopArticle.reward.quantity;
		if (hcQuantity > 10)
			MonoSingleton<IAPManager>.Instance.m_NextHCReward = hcQuantity;

		// The cached promo, possibly null, goes with the article to the purchase.
		MonoSingleton<IAPManager>.Instance.ValidateAndBuy (m_Data.m_ShopArticle, m_ActivePromo, null);
	}

	private void HideBreadcrumbs ()
	{
		m_Breadcrumb.SetState (false);
		
		if (m_ActivePromo != null) {
			// Hiding the row counts as having seen the promo.
			m_ActivePromo.Seen = true;
		}
	}

	private void RefreshBreadcrumbs ()
	{
		// On only when a promo exists and is either unseen or the breadcrumb is already on, which
		// keeps it on once shown.
		bool seen = m_ActivePromo != null && (!m_ActivePromo.Seen || m_Breadcrumb.GetState ());
		m_Breadcrumb.SetState (seen);
	}

	private void Seen ()
	{
		// Breadcrumb callback registered in Show; it marks only the current promo.
		if (m_ActivePromo != null) {
			m_ActivePromo.Seen = true;
		}
	}
}

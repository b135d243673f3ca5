/*
 * Extends the juice entry for monsters: it shows current power and the gain per upgrade, and lets
 * a locked monster be unlocked early with hard currency. RefreshDisplay reads the curve's values
 * from FormulaManager and UpgradeManager and switches the labels and button between level-up and
 * unlock modes. A click upgrades an unlocked monster, spends hard currency to unlock a locked one,
 * or offers the cheapest bundle that covers the shortfall. Buying that bundle routes the result to
 * OnPurchaseEvent, which credits the quantity and runs the click logic again.
 */
using System.Collections.Generic;
using com.garrarel.mobs.module.shop.template;
using FrimaEngine;
using UnityEngine;

public class UpgradeScreenMonsterContent : UpgradeScreenJuiceContent
{
	public UILabel m_PowerLabel;

	public UILabel m_CurrentPower;

	public UILabel m_ButtonTitleUnlock;

	public UILabel m_PowerAddedUnlock;

	public UILabel m_PowerAddedUpgrade;

	public UIButtonMob m_UnlockButton;

	public GameObject m_UpgradeGameObject;

	public GameObject m_UnlockGameObject;

	public GameObject m_CostContainer;

	/// <summary>
	/// Bundle picked at the last shortfall, kept so the purchase callbacks know which product and
	/// quantity to use. Both parts start as null.
	/// </summary>
	private KeyValuePair<ShopArticleTemplate, QuantityPromotionTemplate> m_cheapestHCBundle = new KeyValuePair<ShopArticleTemplate, QuantityPromotionTemplate>(null, null);

	public UpgradeScreenMonsterContent()
	{
	}

	protected void Awake()
	{
		base.Awake();
	}

	public override void Show(UpgradeScreen.ScrollData aScrollData)
	{
		base.Show(aScrollData);
		// The listener is added only when the list is empty, so repeated Show calls do not stack
		// handlers.
		if (m_UnlockButton.onClick.Count == 0)
		{
			m_UnlockButton.onClick.Add(new EventDelegate(OnButtonClick));
		}
	}

	public override void RefreshDisplay()
	{
		// Does nothing unless the entry is shown and active, before any label is touched.
		if (!m_Shown || gameObject == null || !gameObject.activeSelf)
		{
			return;
		}

		base.RefreshDisplay();
		// The labels are cleared first, so a curve with none of the three properties shows blank
		// power text.
		m_PowerLabel.text = string.Empty;
		m_CurrentPower.text = string.Empty;
		m_PowerAddedUpgrade.text = string.Empty;
		m_PowerAddedUnlock.text = string.Empty;

		LocManager loc = MonoSingleton<LocManager>.Instance;
		FormulaManager formulaManager = MonoSingleton<FormulaManager>.Instance;
		UpgradeManager upgradeManager = MonoSingleton<UpgradeManager>.Instance;

		ECurveId curveId = m_UpgradeData.m_UpgradableConfig.m_CurveId;
		int level = upgradeManager.GetObjectLevel(curveId);

		// The three property blocks overwrite the same labels. When a curve has several
		// properties, the last one found is shown (FORCE over DAMAGE over DPS).
		if (formulaManager.HasProperty(curveId, ECurveProperty.DPS))
		{
			MobUnit currentValue = formulaManager.GetMobUnitValue(curveId, ECurveProperty.DPS, level);
			MobUnit increase = upgradeManager.GetObjectIncreaseOnUpgradeMobUnit(curveId, ECurveProperty.DPS);
			m_PowerLabel.text = loc.GetString(LocData.SECTION_MONSTERS_MENU, "MONSTERS_MENU_DPS_ONLY");
			m_CurrentPower.text = currentValue.ToString();
			m_PowerAddedUpgrade.text = loc.GetString(LocData.SECTION_MONSTERS_MENU, "MONSTERS_MENU_DPS_BUTTON", increase.ToString());
			m_PowerAddedUnlock.text = m_PowerAddedUpgrade.text;
		}
		if (formulaManager.HasProperty(curveId, ECurveProperty.DAMAGE))
		{
			MobUnit currentValue = formulaManager.GetMobUnitValue(curveId, ECurveProperty.DAMAGE, level);
			MobUnit increase = upgradeManager.GetObjectIncreaseOnUpgradeMobUnit(curveId, ECurveProperty.DAMAGE);
			m_PowerLabel.text = loc.GetString(LocData.SECTION_MONSTERS_MENU, "MONSTERS_MENU_DMG_ONLY");
			m_CurrentPower.text = currentValue.ToString();
			m_PowerAddedUpgrade.text = loc.GetString(LocData.SECTION_MONSTERS_MENU, "MONSTERS_MENU_DMG_BUTTON", increase.ToString());
			m_PowerAddedUnlock.text = m_PowerAddedUpgrade.text;
		}
		if (formulaManager.HasProperty(curveId, ECurveProperty.FORCE))
		{
			MobUnit currentValue = formulaManager.GetMobUnitValue(curveId, ECurveProperty.FORCE, level);
			MobUnit increase = upgradeManager.GetObjectIncreaseOnUpgradeMobUnit(curveId, ECurveProperty.FORCE);
			m_PowerLabel.text = loc.GetString(LocData.SECTION_MONSTERS_MENU, "MONSTERS_MENU_FORCE");
			m_CurrentPower.text = currentValue.ToString();
			m_PowerAddedUpgrade.text = loc.GetString(LocData.SECTION_MONSTERS_MENU, "MONSTER_MENU_FORCE_BUTTON", increase.ToString());
			m_PowerAddedUnlock.text = m_PowerAddedUpgrade.text;
		}

		bool unlocked = upgradeManager.UpgradeIsUnlocked(curveId);
		SetTints(m_Icon, unlocked);
		// The cost is hidden while the monster is locked; the unlock is paid through
		// m_UnlockButton instead.
		m_CostContainer.gameObject.SetActive(unlocked);
		if (unlocked)
		{
			m_Button.isEnabled = upgradeManager.CanUpgradeObject(m_UpgradeData.m_UpgradableConfig.m_CurveId);
			m_ButtonTitle.text = loc.GetString(LocData.SECTION_MONSTERS_MENU, "MONSTERS_MENU_LEVELUP_BUTTON");
		}
		else
		{
			m_Button.isEnabled = false;
			m_ButtonTitle.text = loc.GetString(LocData.SECTION_MONSTERS_MENU, "MONSTERS_MENU_UNLOCK_BUTTON");
			UpgradableConfig config = upgradeManager.GetUpgradeConfig(curveId);
			string stage = GameUI.StageToString(config.UnlockLevel);
			// Replaces the upgrade gain text with the stage needed to unlock, while
			// m_PowerAddedUnlock keeps the gain.
			m_PowerAddedUpgrade.text = loc.GetString(LocData.SECTION_MONSTERS_MENU, "MONSTERS_MENU_UNLOCK_BUTTON_LEVEL", stage);
		}
	}

	protected override void OnButtonClick()
	{
		OnButtonClick(true);
		// Evaluated after the click has run, so it reflects any unlock made by that click.
		if (MonoSingleton<UpgradeManager>.Instance.UpgradeIsUnlocked(m_UpgradeData.m_UpgradableConfig.m_CurveId) && m_UpgradeData.m_OnUpgrade != null)
		{
			m_UpgradeData.m_OnUpgrade();
		}
	}

	protected void OnButtonClick(bool aFromEvent)
	{
		UpgradeManager upgradeManager = MonoSingleton<UpgradeManager>.Instance;
		CurrencyManager currencyManager = MonoSingleton<CurrencyManager>.Instance;
		ECurveId curveId = m_UpgradeData.m_UpgradableConfig.m_CurveId;

		// Three cases. An unlocked monster is upgraded. A locked one is unlocked if the held hard
		// currency covers HCCost(). Otherwise a bundle popup is offered.
		if (upgradeManager.UpgradeIsUnlocked(curveId))
		{
			upgradeManager.UpgradeObject(curveId, false);
			MonoSingleton<FXManager>.Instance.PlayAtComponent(EFX.CURRENCY_JUICE, m_Icon, PlayerProfile.MobQuality.LOW, false);
		}
		else if (currencyManager.HardCurrency >= HCCost())
		{
			currencyManager.RemoveHardCurrency(HCCost());
			upgradeManager.UnlockUpgrade(curveId, true, true);
			MonoSingleton<FXManager>.Instance.PlayAtComponent(EFX.CURRENCY_HARD_CURRENCY, m_Icon, PlayerProfile.MobQuality.LOW, false);
			AudioController.Play(ESFXs.SFX_GUI_Select_BuyWithGems.ToString());
			m_CostSprite.spriteName = "ico_currencysoft_UI";
			m_CostSprite.MarkAsChanged();
		}
		else
		{
			// Asks only for the missing amount; for example, a cost of 60 with 45 held asks for a
			// bundle of at least 15.
			m_cheapestHCBundle = MonoSingleton<ShopManager>.Instance.GetCheapestHCBundle(HCCost() - currencyManager.HardCurrency);
			if (m_cheapestHCBundle.Key != null)
			{
				int quantity = m_cheapestHCBundle.Key.reward.quantity;
				// A promotion replaces the base reward only when it grants more.
				if (m_cheapestHCBundle.Value != null && m_cheapestHCBundle.Value.newQuantity > quantity)
				{
					quantity = m_cheapestHCBundle.Value.newQuantity;
				}
				LocManager loc = MonoSingleton<LocManager>.Instance;
				// The price is divided by 100 for display, so 499 shows as 4.99. If no bundle was
				// found, no popup appears.
				MonoSingleton<PopupManagerMobs>.Instance.ShowNotEnoughHCPopup(
					loc.GetString(LocData.SECTION_SHOP, "SHOP_CANT_PURCHASE_TITLE"),
					loc.GetString(LocData.SECTION_SHOP, "SHOP_NEED_MORE_CRYSTALS"),
					loc.GetString(LocData.SECTION_SHOP, "SHOP_CURRENCY_TO_CRYSTALS", quantity.ToString()),
					loc.GetString(LocData.SECTION_SHOP, "SHOP_CANT_PURCHASE_PRICE_BUTTON", (m_cheapestHCBundle.Key.price / 100f).ToString()),
					loc.GetString(LocData.SECTION_POPUP, "POPUP_NO"),
					OnYesBuyMore,
					OnNo,
					null);
			}
		}
		// Runs in all three cases, including the retry made from OnPurchaseEvent.
		base.OnButtonClick();
	}

	private void OnYesBuyMore()
	{
		// Registered before buying so that the BuyItem result reaches OnPurchaseEvent. With no
		// stored bundle, the failure path runs directly.
		MonoSingleton<IAPManager>.Instance.OnPurchaseEvent.Register(new System.Action<bool, string>(OnPurchaseEvent), this);
		if (m_cheapestHCBundle.Key != null)
		{
			MonoSingleton<IAPManager>.Instance.BuyItem(m_cheapestHCBundle.Key.externalProductId);
		}
		else
		{
			OnPurchaseEvent(false, string.Empty);
		}
	}

	private void OnNo()
	{
	}

	private void OnPurchaseEvent(bool aSuccess, string aProductId)
	{
		// Unregisters on the first result, so each OnYesBuyMore handles a single purchase.
		MonoSingleton<IAPManager>.Instance.OnPurchaseEvent.Unregister(new System.Action<bool, string>(OnPurchaseEvent));
		if (aSuccess)
		{
			int quantity = m_cheapestHCBundle.Key.reward.quantity;
			if (m_cheapestHCBundle.Value != null && m_cheapestHCBundle.Value.newQuantity > quantity)
			{
				quantity = m_cheapestHCBundle.Value.newQuantity;
			}
			MonoSingleton<CurrencyManager>.Instance.AddHardCurrency(quantity, true);
			// Reruns the click logic with the credited currency, which can now reach the unlock
			// branch. m_OnUpgrade is not invoked on this path.
			OnButtonClick(false);
		}
		else
		{
			LocManager loc = MonoSingleton<LocManager>.Instance;
			MonoSingleton<PopupManagerMobs>.Instance.ShowGenericOkPopup(
				loc.GetString(LocData.SECTION_SHOP, "SHOP_IAP_POPUP_TITLE"),
				loc.GetString(LocData.SECTION_SHOP, "SHOP_IAP_POPUP_TRANSACTION_FAILED"),
				loc.GetString(LocData.SECTION_POPUP, "POPUP_OK"),
				null, null);
		}
	}

	private int HCCost()
	{
		// The unlock price scales with the gap between the unlock level and FaceLevel. For
		// example, unlock 10, face 7 and 20 per face give 3 × 20 = 60. At or past the unlock level
		// the price is 0.
		int missingFaces = m_UpgradeData.m_UpgradableConfig.UnlockLevel - MonoSingleton<LevelManager>.Instance.FaceLevel;
		if (missingFaces < 0)
		{
			return 0;
		}
		return m_UpgradeData.m_UpgradableConfig.m_MonsterUnlockHCPerFaceMissing * missingFaces;
	}
}

/*
 * Displays one perk that can be bought with hard currency as a row of the upgrade screen, and runs
 * its purchase. Show binds the scroll data, looks up the perk from the article's reward template
 * id and hooks the buy button; Hide unhooks the button and puts the null perk back. RefreshDisplay
 * recomputes promo state, prices, tag, texts and button state, then refreshes the countdown and
 * the breadcrumb. Update reruns the countdown about once a second. When the player lacks crystals,
 * the click offers the cheapest bundle, and the purchase callback retries the click with the popup
 * disabled.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using FrimaEngine;
using com.garrarel.mobs.module.shop.template;
using com.garrarel.snowstorm.template;
using frima.common.patterns;

public class UpgradeScreenPerkContent : UpgradeScreenBaseContent
{
    public UILabel m_Title;
    public UILabel m_Description;
    public UISprite m_Icon;
    public UIButtonMob m_Button;
    public UILabel m_ButtonTitle;
    public UISprite m_PromoStroke;
    public UILabel m_CurrencyLabel;
    public UILabel m_CurrencyPromoLabel;
    public UILabel m_CurrencyNameLabel;
    public UILabel m_LimitedOfferLabel;
    public UISprite m_PromoTag;
    public UILabel m_PromoTagLabel;

    /// <summary>
    /// Set only in Show; RefreshDisplay and the purchase methods dereference it, so they expect
    /// Show to have run first.
    /// </summary>
    private UpgradeScreen.PerkScrollData m_Data;
    private float m_UpdateTime;
    /// <summary>
    /// Cached by RefreshDisplay together with m_ActivePromo; the click, IAP callback and analytics
    /// price from this cache, so they reflect the last refresh.
    /// </summary>
    private bool m_PromoIsActive;
    private Promo m_ActivePromo;
    public Breadcrumb m_Breadcrumb;
    /// <summary>
    /// Kept non-null by swapping in the manager's null perk whenever no article is bound, so
    /// CanActivate and the id checks have something to call.
    /// </summary>
    private BasePerk m_Perk;

    /// <summary>
    /// Created once and reused so the exact instance added in Show is the one Hide removes.
    /// </summary>
    private EventDelegate m_EventDelegate;
    /// <summary>
    /// Countdown refresh period in seconds, compared against m_UpdateTime in Update.
    /// </summary>
    private float m_UpdateTimer = 1f;

    /// <summary>
    /// Filled when the player is short on crystals and read later by OnYesBuyMore; the default
    /// value has a null Key, meaning no bundle.
    /// </summary>
    private KeyValuePair<ShopArticleTemplate, QuantityPromotionTemplate> m_cheapestHCBundle = default(KeyValuePair<ShopArticleTemplate, QuantityPromotionTemplate>);

    protected void Awake()
    {
        base.Awake();
        m_Perk = MonoSingleton<PerkManager>.Instance.m_NullPerk;
    }

    public override void OnUnPool(object aDataModel)
    {
        // Pooled rows are reused, so the previous perk is cleared before the base class handles
        // the new data model.
        m_Perk = MonoSingleton<PerkManager>.Instance.m_NullPerk;
        base.OnUnPool(aDataModel);
    }

    public override void Show(UpgradeScreen.ScrollData aScrollData)
    {
        HideBreadcrumbs();

        // Seen is registered as the breadcrumb's seen callback so the active promo can be flagged
        // as seen.
        m_Breadcrumb.m_Seen.Register(Seen, this);

        m_Shown = true;
        m_Data = (UpgradeScreen.PerkScrollData)aScrollData;
        // The perk comes from the article's reward template id, not from the scroll data itself.
        m_Perk = MonoSingleton<PerkManager>.Instance.GetPerk(m_Data.m_ShopArticle.reward.rewardTemplateId);
        m_Data.m_NormalIconId = string.Empty;
        m_Data.m_PromoIconId = "ico_promo_03_UI";

        if (m_EventDelegate == null)
        {
            m_EventDelegate = new EventDelegate(OnButtonClick);
        }

        // Paired with the Remove in Hide.
        m_Button.onClick.Add(m_EventDelegate);

        base.Show(aScrollData);
    }

    public override void Hide()
    {
        m_Shown = false;
        m_Perk = MonoSingleton<PerkManager>.Instance.m_NullPerk;
        m_Button.onClick.Remove(m_EventDelegate);
        base.Hide();
    }

    private void AvailabilityManager_OnAvailabilityChanged()
    {
        // Re-queries the promo for this article and lets UpdatePromo decide whether a redraw is
        // needed.
        UpdatePromo(MonoSingleton<ShopManager>.Instance.GetActivePromo(m_Data.m_ShopArticle));
    }

    public void UpdatePromo(Promo aPromo)
    {
        // Redraws only for a price promotion that targets this row's article; a null promo,
        // missing data or another article's promo is ignored.
        if (aPromo != null && m_Data != null && m_Data.m_ShopArticle != null && aPromo.GetTemplate<PricePromotionTemplate>().shopArticleTemplateId == m_Data.m_ShopArticle.Id)
        {
            RefreshDisplay();
        }
    }

    public override void RefreshDisplay()
    {
        base.RefreshDisplay();

        // With the panel closed the base refresh still runs, but every label below keeps its
        // previous value.
        if (!MonoSingleton<GameManager>.Instance.m_UpgradeScreen.IsPanelOpen)
        {
            return;
        }

        m_ButtonTitle.text = MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_SHOP, "SHOP_BUY_BUTTON");

        // The promo is fetched again on each refresh, so an expired one drops out here.
        m_ActivePromo = MonoSingleton<ShopManager>.Instance.GetActivePromo(m_Data.m_ShopArticle);
        m_PromoIsActive = m_ActivePromo != null;

        m_PromoStroke.enabled = m_PromoIsActive;
        m_LimitedOfferLabel.enabled = m_PromoIsActive;

        // Prices above 1 use the plural currency name; 1 and 0 both use the singular.
        if (m_Data.m_ShopArticle.price > 1)
        {
            m_CurrencyNameLabel.text = MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_SHOP, "SHOP_CRYSTALS_TITLE");
        }
        else
        {
            m_CurrencyNameLabel.text = MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_SHOP, "SHOP_CRYSTAL_TITLE");
        }

        // The base price is always shown; the discounted price goes into a separate label that is
        // empty when there is no promo.
        m_CurrencyLabel.text = m_Data.m_ShopArticle.price.ToString();

        if (m_PromoIsActive)
        {
            m_CurrencyPromoLabel.text = m_ActivePromo.GetNewPrice().ToString();
            m_PromoTagLabel.text = string.Empty;
            // Linear search for the tag template matching the article's tag id; if none matches,
            // the tag label stays empty.
            List<TagTemplate> tagTemplates = Singleton<TemplateManager>.Instance.TemplateCache.GetByType<TagTemplate>();
            for (int i = 0; i < tagTemplates.Count; i++)
            {
                if (tagTemplates[i].Id == m_Data.m_ShopArticle.tagTemplateId)
                {
                    TagTemplate tagTemplate = tagTemplates[i];
                    m_PromoTagLabel.text = MonoSingleton<LocManager>.Instance.GetString(tagTemplate.textLocId.sectionName, tagTemplate.textLocId.stringGuid);
                    break;
                }
            }
            // SetPromoTag may overwrite the tag label text set just above.
            SetPromoTag(m_ActivePromo);
        }
        else
        {
            m_CurrencyPromoLabel.text = string.Empty;
            m_PromoTagLabel.text = string.Empty;
            SetPromoTag(null);
        }

        // Enablement follows only CanActivate; affordability is checked at click time so a short
        // player still reaches the buy-more popup.
        m_Button.isEnabled = m_Perk.CanActivate();

        // For this template id the description is built with the juice amount the perk gives now;
        // the cast expects that perk to be a MakeItJuicePerk.
        if (m_Perk.m_PerkTemplateId == "55b25d1d00c1b19d0000000e")
        {
            string makeItJuiceAmount = (m_Perk as MakeItJuicePerk).JuiceGivenNow().ToString();
            m_Description.text = MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_SHOP, "SHOP_MAKE_IT_JUICE_DESCRIPTION", makeItJuiceAmount);
        }
        else
        {
            m_Description.text = MonoSingleton<LocManager>.Instance.GetString(m_Perk.m_LocSection.ToString(), m_Perk.m_DescriptionId);
        }


        m_Title.text = MonoSingleton<LocManager>.Instance.GetString(m_Perk.m_LocSection.ToString(), m_Perk.m_NameId);

        m_Icon.spriteName = m_Perk.m_UIIconName;
        m_Icon.SetDirty();

        // Run last because both depend on m_ActivePromo, which was just updated.
        RefreshLimitedOffer();
        RefreshBreadcrumbs();
    }

    private void SetPromoTag(Promo a_Promo)
    {

        // No tag id on the article hides both tag widgets, whether or not a promo is active.
        if (string.IsNullOrEmpty(m_Data.m_ShopArticle.tagTemplateId))
        {
            m_PromoTag.enabled = false;
            m_PromoTagLabel.enabled = false;
            return;
        }

        // Any tag other than PERCENT_OFF is a fixed tag: the first four enum values are scanned
        // for one whose template id matches, skipping the two percentage tags, and it is shown
        // with no value text.
        if (m_Data.m_ShopArticle.tagTemplateId != EShopPromoTagEnumMapper.GetValue(EShopPromoTag.PERCENT_OFF).m_TemplateId)
        {
            bool found = false;
            for (int i = 0; i < 4; i++)
            {
                ShopPromoTagData promoTagData = EShopPromoTagEnumMapper.GetValue((EShopPromoTag)i);
                if (string.Compare(promoTagData.m_TemplateId, m_Data.m_ShopArticle.tagTemplateId) == 0 && promoTagData != EShopPromoTagEnumMapper.GetValue(EShopPromoTag.PERCENT_OFF) && promoTagData != EShopPromoTagEnumMapper.GetValue(EShopPromoTag.PERCENT_MORE))
                {
                    found = true;
                    SetPromoTag(m_PromoTag, m_PromoTagLabel, promoTagData, null);
                    break;
                }
            }

            if (!found)
            {
                m_PromoTag.enabled = false;
                m_PromoTagLabel.enabled = false;
            }
        }
        else if (a_Promo != null)
        {
            if (a_Promo.GetTemplateType() == typeof(QuantityPromotionTemplate))
            {
                // Bonus percentage for quantity promos, e.g. reward 100 and new quantity 150 give
                // (150-100)/100*100 = 50, shown as "50".
                float percent = (a_Promo.GetNewQty() - m_Data.m_ShopArticle.reward.quantity) / (float)m_Data.m_ShopArticle.reward.quantity * 100f;
                SetPromoTag(m_PromoTag, m_PromoTagLabel, EShopPromoTagEnumMapper.GetValue(EShopPromoTag.PERCENT_MORE), percent.ToString("#0"));
            }
            else
            {
                // Same gain formula, shown with the PERCENT_OFF tag for promos that are not
                // quantity promotions.
                float percent = (a_Promo.GetNewQty() - m_Data.m_ShopArticle.reward.quantity) / m_Data.m_ShopArticle.reward.quantity * 100f;
                SetPromoTag(m_PromoTag, m_PromoTagLabel, EShopPromoTagEnumMapper.GetValue(EShopPromoTag.PERCENT_OFF), percent.ToString("#0"));
            }
        }
        else
        {
            m_PromoTag.enabled = false;
            m_PromoTagLabel.enabled = false;
        }
    }

    private void Update()
    {
        if (m_Shown)
        {
            // Runs only while the row is shown.
            m_UpdateTime += Time.deltaTime;
            if (m_UpdateTime >= m_UpdateTimer)
            {
                // Subtracting instead of resetting keeps the overshoot; e.g. with a 1 second
                // period, 1.03 seconds leaves 0.03 toward the next tick.
                m_UpdateTime -= m_UpdateTimer;
                RefreshLimitedOffer();
            }
        }
    }

    private void RefreshLimitedOffer()
    {
        if (m_PromoIsActive)
        {
            // Remaining time is the promo's change time minus the current UTC time.
            TimeSpan remainingTime = MonoSingleton<ShopManager>.Instance.TimeToChange(m_ActivePromo) - DateTime.UtcNow;
            if (remainingTime.TotalMilliseconds <= 0)
            {
                // Once the time has run out, a full refresh re-queries the promo so the expired
                // discount and stroke are removed.
                RefreshDisplay();
            }
            else
            {
                string str = MonoSingleton<LocManager>.Instance.FormatTimeSpan(remainingTime);
                m_LimitedOfferLabel.text = MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_SHOP, "SHOP_LIMITED_OFFER", str);
            }
        }
        else if (m_LimitedOfferLabel.isActiveAndEnabled)
        {
            m_LimitedOfferLabel.text = string.Empty;
        }
    }

    protected override void OnButtonClick()
    {
        // The event path passes true so a shortfall can open the buy-more popup.
        OnButtonClick(true);
    }

    protected void OnButtonClick(bool aFromEvent)
    {
       // Price is the promo price when a promo was active at the last refresh, otherwise the
       // article price.
       int newPrice =  m_PromoIsActive ? m_ActivePromo.GetNewPrice() : m_Data.m_ShopArticle.price;
       
        // If the perk cannot be activated, nothing is charged, but the base click and breadcrumb
        // hiding still run.
        if (m_Perk.CanActivate())
        {
            if (MonoSingleton<CurrencyManager>.Instance.HardCurrency >= (newPrice))
            {
                // Analytics are sent first, then the perk is activated, then the price is
                // deducted.
                SendAnalyticOnPurchase();
                // Activate Perk
                m_Perk.Activate();
                MonoSingleton<CurrencyManager>.Instance.RemoveHardCurrency(newPrice);

                MonoSingleton<GameManager>.Instance.m_UpgradeScreen.SetCurrency(ECurrencyUI.HARD_CURRENCY);
                MonoSingleton<FXManager>.Instance.PlayAtComponent(EFX.CURRENCY_HARD_CURRENCY, m_Icon, PlayerProfile.MobQuality.LOW, false);
                AudioController.Play(ESFXs.SFX_GUI_Select_BuyWithGems.ToString());


            }
            else if(aFromEvent)
            {
                // Asks for the cheapest bundle covering only the shortfall, e.g. price 50 with 20
                // crystals asks for 30.
                m_cheapestHCBundle = MonoSingleton<ShopManager>.Instance.GetCheapestHCBundle(newPrice - MonoSingleton<CurrencyManager>.Instance.HardCurrency);

                if (m_cheapestHCBundle.Key != null)
                {
                    int rewardCrystals = m_cheapestHCBundle.Key.reward.quantity;
                    // The popup shows the bundle's promo quantity when that is larger than its
                    // base reward.
                    if (m_cheapestHCBundle.Value != null && m_cheapestHCBundle.Value.newQuantity > rewardCrystals)
                        rewardCrystals = m_cheapestHCBundle.Value.newQuantity;
                    
                    MonoSingleton<PopupManagerMobs>.Instance.ShowNotEnoughHCPopup(MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_SHOP, "SHOP_CANT_PURCHASE_TITLE"),
                        MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_SHOP, "SHOP_NEED_MORE_CRYSTALS"),
                        MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_SHOP, "SHOP_CURRENCY_TO_CRYSTALS", rewardCrystals.ToString()),
                        MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_SHOP, "SHOP_CANT_PURCHASE_PRICE_BUTTON", (m_cheapestHCBundle.Key.price / 100f).ToString()),
                        MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_POPUP, "POPUP_NO"),
                        OnYesBuyMore,
                        OnNo);
                }
            }
        }

        base.OnButtonClick();
        HideBreadcrumbs();
    }

    private void OnYesBuyMore()
    {
        if (m_cheapestHCBundle.Key != null)
        {
            // The bundle's promotion (which may be null) is wrapped in a Promo, and the purchase
            // reports back to OnIAPDone.
            MonoSingleton<IAPManager>.Instance.ValidateAndBuy(m_cheapestHCBundle.Key, new Promo(m_cheapestHCBundle.Value), OnIAPDone);
        }
        else
        {
            OnIAPDone();
        }
    }

    private void OnIAPDone()
    {
        int newPrice = m_PromoIsActive ? m_ActivePromo.GetNewPrice() : m_Data.m_ShopArticle.price;

        // Retries only if the balance now covers the price; passing false keeps the popup from
        // opening a second time.
        if (MonoSingleton<CurrencyManager>.Instance.HardCurrency >= (newPrice))
        {
            OnButtonClick(false);
        }
    }

    private void OnNo()
    {
    }

    private void SendAnalyticOnPurchase()
    {
        // Priced the same way as the click, so the reported amount matches what is deducted.
        int newPrice = m_PromoIsActive ? m_ActivePromo.GetNewPrice() : m_Data.m_ShopArticle.price;

        string itemPurchased = string.Empty;

        Dictionary<string, object> parameter = new Dictionary<string, object>();

        parameter.Add(MonoSingleton<AnalyticsManager>.Instance.PlayerPersonaID, MonoSingleton<AnalyticsManager>.Instance.PlayerPersona);
        parameter.Add(MonoSingleton<AnalyticsManager>.Instance.SpenderPersonaID, MonoSingleton<AnalyticsManager>.Instance.SpenderPersona);
        parameter.Add(MonoSingleton<AnalyticsManager>.Instance.GameAgeID, MonoSingleton<AnalyticsManager>.Instance.GameAge);
        parameter.Add(MonoSingleton<AnalyticsManager>.Instance.SessionPlayedID, MonoSingleton<AnalyticsManager>.Instance.SessionPlayed);

        parameter.Add("Currency_Amount", newPrice);
        parameter.Add("Paid_Currency_Amount", MonoSingleton<CurrencyManager>.Instance.HardCurrencyBought);
        parameter.Add("Promotion", m_PromoIsActive);


        parameter.Add(MonoSingleton<AnalyticsManager>.Instance.NumberOfPrestigeID, MonoSingleton<AnalyticsManager>.Instance.NumberOfPrestige);
        parameter.Add(MonoSingleton<AnalyticsManager>.Instance.CurrentLevelID, MonoSingleton<AnalyticsManager>.Instance.CurrentLevel);
        parameter.Add(MonoSingleton<AnalyticsManager>.Instance.PerfectWaveRatioID, MonoSingleton<AnalyticsManager>.Instance.GetPerfectWaveRatio());

        // Only three perk template ids have a per-item event; any other perk sends none here and
        // reports an empty Item_Purchased below.
        if (m_Perk.m_PerkTemplateId == "55b25d0e00c1b19d0000000d")
        {
            ReportingUtil.SendEvent("HC_Purchase_Consumable_Cooldown", parameter, true);
            itemPurchased = "Cooldown";
        }
        else if (m_Perk.m_PerkTemplateId == "55b25d1d00c1b19d0000000e")
        {
            ReportingUtil.SendEvent("HC_Purchase_Consumable_Juice", parameter, true);
            itemPurchased = "MakeItJuice";
        }
        else if (m_Perk.m_PerkTemplateId == "55b25d2d00c1b19d0000000f")
        {
            ReportingUtil.SendEvent("HC_Purchase_Consumable_OneShot", parameter, true);
            itemPurchased = "OneShot";
        }

        // A fresh dictionary is used for the second event, whose name is built from the spender
        // persona, player persona and "_HC_Purchase".
        parameter = new Dictionary<string, object>();
        parameter.Add("Item_Purchased", itemPurchased);
        parameter.Add("Currency_Amount", newPrice);
        parameter.Add("Paid_Currency_Amount", MonoSingleton<CurrencyManager>.Instance.HardCurrencyBought);
        parameter.Add("Promotion", m_PromoIsActive);
        parameter.Add(MonoSingleton<AnalyticsManager>.Instance.PerfectWaveRatioID, MonoSingleton<AnalyticsManager>.Instance.GetPerfectWaveRatio());
        ReportingUtil.SendEvent(MonoSingleton<AnalyticsManager>.Instance.SpenderPersona + "_" + MonoSingleton<AnalyticsManager>.Instance.PlayerPersona + "_HC_Purchase", parameter, true);
    }

    private void HideBreadcrumbs()
    {
        m_Breadcrumb.SetState(false);
    }

    private void RefreshBreadcrumbs()
    {
        // Lit only while a promo is active and either not yet seen or already lit, so once lit it
        // stays on until HideBreadcrumbs clears it.
        m_Breadcrumb.SetState(m_ActivePromo != null && (!m_ActivePromo.Seen || m_Breadcrumb.GetState()));
    }

    private void Seen()
    {
        // Marks the promo seen, so later refreshes no longer light the breadcrumb unless it is
        // still on.
        if (m_ActivePromo != null)
        {
            m_ActivePromo.Seen = true;
        }
    }
}

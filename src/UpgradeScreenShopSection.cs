/*
 * Builds the shop section of the upgrade screen as an ordered list of scroll entries, each pairing
 * a prefab reference from UpgradeScreen with its data model, and shows that list when the shop
 * section is selected. The list is rebuilt from scratch on start, on each switch to the shop
 * section, after a change to the amount spent and after the Facebook-like entry is clicked. Order
 * is: optional Facebook block, one-time purchases, perks, then a fixed title, an optional
 * remove-interstitials entry and the packs from GetPromoAndArticles.
 */
using frima.localization.driver.messaging;
using FrimaEngine;
using System;
using System.Collections.Generic;
using UnityEngine;
using com.garrarel.mobs.module.shop.template;

public class UpgradeScreenShopSection : UpgradeScreenSection
{
    /// <summary>
    /// Set only when the remove-interstitials entry is added, so OnPurchase can remove that exact
    /// object from the displayed list; OnPurchase clears it.
    /// </summary>
    private System.Object m_RemoveInterstitialsModel = null;

    /// <summary>
    /// Rebuilt in place by RefreshShopList; this same list object is passed to ShowScrollList.
    /// </summary>
    private List<DataModelScroll> m_ShopInfoList = new List<DataModelScroll>();

    public UpgradeScreenShopSection()
    {
    }

    private void Start()
    {
        RefreshShopList();
        // With this as owner, each change to the amount spent calls OnPurchase and rebuilds the
        // list.
        MonoSingleton<AnalyticsManager>.Instance.m_AmountSpentChanged.Register(OnPurchase, this);
    }

    protected void OnDestroy()
    {
        base.OnDestroy();
    }

    public bool ShowSectionBreadcrumb
    {
        get
        {
            // True while the shop manager reports some item not yet seen.
            return !MonoSingleton<ShopManager>.Instance.AllSeen();

        }
    }

    public void RefreshShopList()
    {
        UpgradeScreen.PerkScrollData perkData;
        UpgradeScreen.ShopScrollData data;

        // Cleared first so repeated refreshes do not duplicate entries.
        m_ShopInfoList.Clear();

        // The Facebook title and like entry are added only while IAPManager reports FacebookUsed
        // as false.
        if (!MonoSingleton<IAPManager>.Instance.FacebookUsed)
        {
            UpgradeScreen.TitleScrollData titleData = new UpgradeScreen.TitleScrollData();
            titleData.m_Title = MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_SHOP, "SHOP_FACEBOOK_CATEGORY");
            titleData.m_isSpecial = false;
            m_ShopInfoList.Add(new DataModelScroll(this.UpgradeScreen.m_TitleScrollContentRData, titleData));

            UpgradeScreen.FacebookLikeScrollData facebookLikeData = new UpgradeScreen.FacebookLikeScrollData();
            // Clicking the like entry rebuilds the list, so this block is checked again.
            facebookLikeData.m_ClickAction = RefreshShopList;

            m_ShopInfoList.Add(new DataModelScroll(this.UpgradeScreen.m_FacebokLikeRData, facebookLikeData));
        }

        // Unique items
        UpgradeScreen.ShopScrollData uniqueData;
        Dictionary<String, OneTimePurchase> otps = MonoSingleton<ShopManager>.Instance.GetOneTimePurchasesShop_ProductID();
        // The heading is added only when the dictionary is non-empty, so with no one-time
        // purchases there is no heading.
        if (MonoSingleton<ShopManager>.Instance.GetOneTimePurchasesShop_ProductID().Count > 0)
        {
            UpgradeScreen.TitleScrollData titleData = new UpgradeScreen.TitleScrollData();
            titleData.m_Title = MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_SHOP, "SHOP_UNIQUE_TITLE");
            titleData.m_isSpecial = false;
            m_ShopInfoList.Add(new DataModelScroll(this.UpgradeScreen.m_TitleScrollContentRData, titleData));
        }

        foreach (KeyValuePair<string, OneTimePurchase> otp in otps)
        {
            uniqueData = new UpgradeScreen.ShopScrollData();
            uniqueData.m_ShopArticle = otp.Value.mTemplate;
            uniqueData.m_NormalIconId = "ico_consummable_02_UI";
            uniqueData.m_PromoIconId = "ico_achievement_03_UI";

            // Skips purchases whose template is null; the heading above stays even if every
            // purchase is skipped.
            if (uniqueData != null && uniqueData.m_ShopArticle != null)
            {
                m_ShopInfoList.Add(new DataModelScroll(this.UpgradeScreen.m_HCScrollContentRData, uniqueData));
            }
        }

        // Perks
        List<KeyValuePair<ShopArticleTemplate, PricePromotionTemplate>> perkList = MonoSingleton<ShopManager>.Instance.GetPromoAndHCPerk();
        // As with one-time purchases, the perk heading appears only when the list is non-empty.
        if (perkList.Count > 0)
        {
            UpgradeScreen.TitleScrollData titleData = new UpgradeScreen.TitleScrollData();
            titleData.m_Title = MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_SHOP, "SHOP_PERK_TITLE");
            titleData.m_isSpecial = false;
            m_ShopInfoList.Add(new DataModelScroll(this.UpgradeScreen.m_TitleScrollContentRData, titleData));
        }
        perkList.ForEach(delegate(KeyValuePair<ShopArticleTemplate, PricePromotionTemplate> shopArt)
        {
            perkData = new UpgradeScreen.PerkScrollData();
            perkData.m_ShopArticle = shopArt.Key;
            perkData.m_NormalIconId = "ico_promo_02_UI";
            perkData.m_PromoIconId = "ico_promo_03_UI";
            m_ShopInfoList.Add(new DataModelScroll(this.UpgradeScreen.m_PerkScrollContentRData, perkData));
            return;
        });


        // HC packs
        UpgradeScreen.TitleScrollData title = new UpgradeScreen.TitleScrollData();
        // This title is added on every rebuild, even when no packs follow.
        title.m_Title = MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_SHOP, "SHOP_HARD_CURRENCY_TITLE");
        title.m_isSpecial = false;
        m_ShopInfoList.Add(new DataModelScroll(this.UpgradeScreen.m_TitleScrollContentRData, title));

        // The entry is shown only while the amount spent is below MinAmountForNoInterstitial and
        // the IAP_DOUBLE_JUICE buff is not unlocked; once either fails, the next rebuild omits it.
        if (MonoSingleton<AnalyticsManager>.Instance.AmountSpent < FyberManager.MinAmountForNoInterstitial && !MonoSingleton<BuffManager>.Instance.IsBuffUnlocked(MonoSingleton<BuffManager>.Instance.GetBuff(ECurveId.IAP_DOUBLE_JUICE)))
        {
            m_RemoveInterstitialsModel = new UpgradeScreen.ScrollData();
            m_ShopInfoList.Add(new DataModelScroll(this.UpgradeScreen.m_RemoveInterstitalRData, m_RemoveInterstitialsModel));
        }

        List<KeyValuePair<ShopArticleTemplate, QuantityPromotionTemplate>> hcPackList = MonoSingleton<ShopManager>.Instance.GetPromoAndArticles();
        hcPackList.ForEach(delegate(KeyValuePair<ShopArticleTemplate, QuantityPromotionTemplate> shopArt)
        {
            data = new UpgradeScreen.ShopScrollData();
            data.m_ShopArticle = shopArt.Key;
            m_ShopInfoList.Add(new DataModelScroll(this.UpgradeScreen.m_HCScrollContentRData, data));
            return;
        });

    }

    private void OnPurchase()
    {
        // Removes the entry from the currently displayed list before the data list is rebuilt.
        if (m_RemoveInterstitialsModel != null && this.UpgradeScreen.CurrentScrollList != null)
        {
            this.UpgradeScreen.CurrentScrollList.RemoveEntry(m_RemoveInterstitialsModel);
            m_RemoveInterstitialsModel = null;
        }

        RefreshShopList();

    }

    private void AvailabilityManager_OnAvailabilityChanged()
    {
        this.UpgradeScreen.RefreshSectionBreadcrumbs();
    }

    public override void SectionChanged(UpgradeScreen.UpgradeSection aUpgradeSection, int aEnumTarget, bool aShowFinger)
    {
        // Refreshes before showing so the list reflects current flags and purchases; any other
        // section hides this list.
        if (aUpgradeSection == UpgradeScreen.UpgradeSection.Shop)
        {
            RefreshShopList();
            ShowScrollList(m_ShopInfoList, aUpgradeSection, aEnumTarget, aShowFinger);
        }
        else
        {
            HideScrollList();
        }
    }
}

/*
 * Builds and shows the artefact tab of the upgrade screen: a prestige entry, an entry for the next
 * artefact, then one entry per unlocked buff that BuffManager reports as an artefact. The list is
 * rebuilt in Start and again each time SectionChanged selects the Buff section, while newly
 * unlocked buffs are appended live through the BuffManager event. Every artefact entry shares
 * OnArtefactUpgrade, so buying one redraws the entries and switches the currency display to
 * relics. Prestige readiness drives this tab's breadcrumb.
 */
using UnityEngine;
using FrimaEngine;
using System.Collections.Generic;
using System.Linq;

public class UpgradeScreenArtifactSection : UpgradeScreenSection
{
    /// <summary>
    /// Entries in display order; the two fixed entries come first, so artefacts start at index 2
    /// after each rebuild.
    /// </summary>
    List<DataModelScroll> m_BuffUpgradeInfoList = new List<DataModelScroll>();

    private void Start()
    {
        BuffManager.Instance.OnBuffUnlocked += BuffManager_OnBuffUnlocked;
        // A change of the prestige-seen flag only redraws breadcrumbs, which read
        // ShowSectionBreadcrumb below; the value passed in is ignored.
        PrestigeManager.Instance.m_HasSeenPrestigeReady.m_Event.Register(delegate(bool x) 
        {
            UpgradeScreen.RefreshSectionBreadcrumbs();
        }, this);
        RefreshBuffList();
    }

    protected void OnDestroy()
    {
        base.OnDestroy();

        // Skips unsubscribing when the manager is no longer instantiated, for example when it was
        // destroyed before this section.
        if (BuffManager.IsInstantiated)
        {
            BuffManager.Instance.OnBuffUnlocked -= BuffManager_OnBuffUnlocked;
        }
    }

    void BuffManager_OnBuffUnlocked(BuffConfig aBuff)
    {
        UpgradeScreen.UpgradableScrollData lModel = new UpgradeScreen.UpgradableScrollData();
        lModel.m_UpgradableConfig = aBuff;

        DataModelScroll lDataModel = new DataModelScroll(UpgradeScreen.m_BuffScrollContentRData, lModel);
        m_BuffUpgradeInfoList.Add(lDataModel);
        // The entry stays in the list even when another section is showing; it just isn't pushed
        // into the live scroll.
        if (UpgradeScreen.CurrentUpgradeSectionEnum != UpgradeScreen.UpgradeSection.Buff) return;

        m_Scroll.AddEntry(lDataModel);
        // The upgrade callback is attached only on this path, but opening the Buff section calls
        // RefreshBuffList, which rebuilds every artefact entry with the callback set.
        lModel.m_OnUpgrade = OnArtefactUpgrade;
    }

    public bool ShowSectionBreadcrumb
    {
        get
        {
            return PrestigeManager.Instance.WarnCanPrestige();
        }
    }

    public void RefreshBuffList()
    {
        m_BuffUpgradeInfoList.Clear();

        UpgradeScreen.UpgradableScrollData lInfoPS = new UpgradeScreen.UpgradableScrollData();
        // Runtime-made configs describe the two fixed entries; their curve id INVALID_ALL is what
        // GetIndInScrollList compares with the target, so the finger lands on them only if the
        // target equals that value.
        lInfoPS.m_UpgradableConfig = ScriptableObject.CreateInstance<UpgradableConfig>();
        lInfoPS.m_UpgradableConfig.m_CurveId = ECurveId.INVALID_ALL;
        lInfoPS.m_UpgradableConfig.m_UIIconName = "ico_reliccurrency_UI";
        lInfoPS.m_UpgradableConfig.m_LocSection = LocSection.PRESTIGE_MENU;
        lInfoPS.m_UpgradableConfig.m_NameId = "PRESTIGE_MENU_SHOP_ITEM_TITLE";
        lInfoPS.m_UpgradableConfig.m_DescriptionId = "PRESTIGE_MENU_SHOP_ITEM_DESCRIPTION";
        m_BuffUpgradeInfoList.Add(new DataModelScroll(UpgradeScreen.m_PrestigeScrollContentRData, lInfoPS));

        UpgradeScreen.UpgradableScrollData lInfoNew = new UpgradeScreen.UpgradableScrollData();
        lInfoNew.m_UpgradableConfig = ScriptableObject.CreateInstance<UpgradableConfig>();
        lInfoNew.m_UpgradableConfig.m_CurveId = ECurveId.INVALID_ALL;
        lInfoNew.m_UpgradableConfig.m_UIIconName = "ico_relic_UI";
        lInfoNew.m_UpgradableConfig.m_LocSection = LocSection.ARTEFACT_MENU;
        lInfoNew.m_UpgradableConfig.m_NameId = "ARTEFACT_MENU_TITLE";
        lInfoNew.m_UpgradableConfig.m_DescriptionId = "ARTEFACT_MENU_NEXT_PRICE";
        m_BuffUpgradeInfoList.Add(new DataModelScroll(UpgradeScreen.m_NewBuffScrollContentRData, lInfoNew));

        // Only keys that IsArtefact accepts become entries; other unlocked buffs are left out of
        // this tab.
        var lKVPs = BuffManager.Instance.GetUnlockedBuff().ToList();
        foreach (var lKVP in lKVPs)
        {
            if (BuffManager.Instance.IsArtefact(lKVP.Key))
            {
                UpgradeScreen.UpgradableScrollData lModel = new UpgradeScreen.UpgradableScrollData();
                lModel.m_UpgradableConfig = BuffManager.Instance.GetBuff(lKVP.Key);
                lModel.m_OnUpgrade = OnArtefactUpgrade;
                m_BuffUpgradeInfoList.Add(new DataModelScroll(UpgradeScreen.m_BuffScrollContentRData, lModel));
            }
        }
    }


    /// <summary>
    /// Asks every entry that has a refresh hook, fixed entries included, to redraw, then switches
    /// the currency display to relics.
    /// </summary>
    public void OnArtefactUpgrade()
    {
        m_BuffUpgradeInfoList.ForEach(upgradeItem =>
                                      {
                                          if (upgradeItem != null)
                                          {
                                              UpgradeScreen.UpgradableScrollData lInfoModel = upgradeItem.m_InfoModel as UpgradeScreen.UpgradableScrollData;
                                              if (upgradeItem.m_InfoModel is UpgradeScreen.UpgradableScrollData && lInfoModel != null &&
                                                  lInfoModel.m_Refresh != null)
                                              {
                                                  lInfoModel.m_Refresh();
                                              }
                                          }
                                      }
        );

        UpgradeScreen.SetCurrency(ECurrencyUI.RELIC);
    }
    public override void SectionChanged(UpgradeScreen.UpgradeSection aUpgradeSection, int aEnumTarget, bool aShowFinger)
    {
        if (aUpgradeSection == UpgradeScreen.UpgradeSection.Buff)
        {
            RefreshBuffList();
            ShowScrollList(m_BuffUpgradeInfoList, aUpgradeSection, aEnumTarget, aShowFinger);
        }
        else
        {
            HideScrollList();
        }
    }
}

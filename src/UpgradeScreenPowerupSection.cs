/*
 * Lists the upgradable configs in the PowerUps section, ordered by curve id, and shows them when
 * that section is selected; each entry's upgrade callback redraws every entry through its refresh
 * hook. The list is built in Start and rebuilt on each SectionChanged to PowerUps.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using FrimaEngine;

public class UpgradeScreenPowerupSection : UpgradeScreenSection
{
    List<DataModelScroll> m_PowerupUpgradeInfoList = new List<DataModelScroll>();


    private void Start()
    {
        RefreshUpgradableList();
    }

    protected void OnDestroy()
    {
        base.OnDestroy();
    }

    void RefreshUpgradableList()
    {
        m_PowerupUpgradeInfoList.Clear();
        List<UpgradableConfig> lUpgradableUS = UpgradeManager.Instance.GetUpgradableConfigs();
        // Sorting before the section filter keeps power-ups in ascending curve id order, e.g. ids
        // 7, 2, 4 give 2, 4, 7; OrderBy is stable, so equal ids keep the manager's order.
        lUpgradableUS = lUpgradableUS.OrderBy(x => (int)x.m_CurveId).ToList();
        for (int i = 0; i < lUpgradableUS.Count; i++)
        {
            UpgradableConfig lUpgradable = lUpgradableUS[i];
            if (lUpgradable.m_UpgradeSection == UpgradeScreen.UpgradeSection.PowerUps)
            {
                UpgradeScreen.UpgradableScrollData lInfoModel = new UpgradeScreen.UpgradableScrollData();
                lInfoModel.m_UpgradableConfig = lUpgradable;
                lInfoModel.m_OnUpgrade = OnPowerupUpgrade;
                m_PowerupUpgradeInfoList.Add(new DataModelScroll(UpgradeScreen.m_PowerupScrollContentRData, lInfoModel));
            }
        }
    }

    public void OnPowerupUpgrade()
    {
        for (int i = 0; i < m_PowerupUpgradeInfoList.Count; i++)
        {
            var lInfoModel = m_PowerupUpgradeInfoList[i];
            UpgradeScreen.UpgradableScrollData lInfoScroll = lInfoModel.m_InfoModel as UpgradeScreen.UpgradableScrollData;
            // All entries come from RefreshUpgradableList as UpgradableScrollData; entries without
            // a refresh hook are skipped.
            if (lInfoScroll.m_Refresh != null)
            {
                lInfoScroll.m_Refresh();
            }
        }
    }

    public override void SectionChanged(UpgradeScreen.UpgradeSection aUpgradeSection, int aEnumTarget, bool aShowFinger)
    {
        if (aUpgradeSection == UpgradeScreen.UpgradeSection.PowerUps)
        {
            RefreshUpgradableList();
            ShowScrollList(m_PowerupUpgradeInfoList, aUpgradeSection, aEnumTarget, aShowFinger);
        }
        else
        {
            HideScrollList();
        }
    }
}

/*
 * Lists every upgradable config whose section is Monster, sorted by unlock level, and shows them
 * when the Monster section is selected. The list is built in Start and rebuilt on every
 * SectionChanged to Monster; each entry calls OnMonsterUpgrade after an upgrade, which redraws all
 * entries through their refresh hooks.
 */
using UnityEngine;
using System.Collections.Generic;
using FrimaEngine;

public class UpgradeScreenMonsterSection : UpgradeScreenSection
{
    List<DataModelScroll> m_MonsterUpgradeInfoList = new List<DataModelScroll>();
    
    
    private void Start()
    {
        RefreshUpgradableList();
    }
    
    public void OnMonsterUpgrade()
    {
        for (int i = 0; i < m_MonsterUpgradeInfoList.Count; i++)
        {
            var lInfoModel = m_MonsterUpgradeInfoList[i];
            UpgradeScreen.UpgradableScrollData lInfoScroll = lInfoModel.m_InfoModel as UpgradeScreen.UpgradableScrollData;
            // Every entry here is an UpgradableScrollData built by RefreshUpgradableList, so the
            // cast result is not null-checked.
            if (lInfoScroll.m_Refresh != null)
            {
                lInfoScroll.m_Refresh();
            }
        }
    }

    void RefreshUpgradableList()
    {
        m_MonsterUpgradeInfoList.Clear();

        List<UpgradableConfig> lUpgradableUS = UpgradeManager.Instance.GetUpgradableConfigs();
        for (int i = 0; i < lUpgradableUS.Count; i++)
        {
            UpgradableConfig lUpgradable = lUpgradableUS[i];
            if (lUpgradable.m_UpgradeSection == UpgradeScreen.UpgradeSection.Monster)
            {
                UpgradeScreen.UpgradableScrollData lInfoModel = new UpgradeScreen.UpgradableScrollData();
                lInfoModel.m_UpgradableConfig = lUpgradable;
                lInfoModel.m_OnUpgrade = OnMonsterUpgrade;
                m_MonsterUpgradeInfoList.Add(new DataModelScroll(UpgradeScreen.m_MonsterScrollContentRData, lInfoModel));
            }
        }

        // Ascending by UnlockLevel, e.g. levels 5, 1, 3 become 1, 3, 5; List.Sort is unstable, so
        // configs with equal levels may swap order between rebuilds.
        m_MonsterUpgradeInfoList.Sort(delegate(DataModelScroll aModelA, DataModelScroll aModelB)
        {
            // Requires every Monster-section config to be a MonsterConfig; otherwise the cast
            // yields null and reading UnlockLevel throws.
            MonsterConfig lMonsterConfigA = (aModelA.m_InfoModel as UpgradeScreen.UpgradableScrollData).m_UpgradableConfig as MonsterConfig;
            MonsterConfig lMonsterConfigB = (aModelB.m_InfoModel as UpgradeScreen.UpgradableScrollData).m_UpgradableConfig as MonsterConfig;
            if (lMonsterConfigA.UnlockLevel < lMonsterConfigB.UnlockLevel)
                return -1;
            else if (lMonsterConfigB.UnlockLevel < lMonsterConfigA.UnlockLevel)
                return 1;
            else
                return 0;
        });
    }

    public override void SectionChanged(UpgradeScreen.UpgradeSection aUpgradeSection, int aEnumTarget, bool aShowFinger)
    {
        if (aUpgradeSection == UpgradeScreen.UpgradeSection.Monster)
        {
            RefreshUpgradableList();
            ShowScrollList(m_MonsterUpgradeInfoList, aUpgradeSection, aEnumTarget, aShowFinger);
        }
        else
        {
            HideScrollList();
        }
    }
}

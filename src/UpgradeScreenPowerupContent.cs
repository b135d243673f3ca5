/*
 * Shows an upgradable power-up as a row that can be unlocked or levelled up, built on the juice
 * content row. Show points the upgrade data's refresh callback at RefreshDisplay. RefreshDisplay
 * fills the power texts and button state and subscribes to upgrade events; Hide unsubscribes. A
 * click unlocks or upgrades the item, then invokes the data's upgrade callback.
 */
using UnityEngine;
using FrimaEngine;

public class UpgradeScreenPowerupContent : UpgradeScreenJuiceContent
{
    public UILabel m_PowerAdded;
    public UILabel m_CurrentPower;
    public UILabel m_UnlockLabel;

    public override void Show(UpgradeScreen.ScrollData aScrollData)
    {
        base.Show(aScrollData);
        // Lets whoever holds the upgrade data redraw this row by calling its refresh callback.
        m_UpgradeData.m_Refresh = RefreshDisplay;
    }

    public override void RefreshDisplay()
    {
        base.RefreshDisplay();
        RefreshPowerAdded();
        RefreshButton();
        // Removing before adding keeps one subscription however many times the row refreshes.
        MonoSingleton<UpgradeManager>.Instance.OnObjectUpgraded -= OnUpgrade;
        MonoSingleton<UpgradeManager>.Instance.OnObjectUpgraded += OnUpgrade;
    }


    /// <summary>
    /// Picks the first matching property in the order damage, multiplier, cooldown, then the finger
    /// curve, and appends duration; if none match, the current-power label keeps its old text.
    /// </summary>
    private void RefreshPowerAdded()
    {
        m_PowerAdded.text = string.Empty;
        // Reactivated on each refresh because RefreshButton can hide it.
        m_PowerAdded.gameObject.SetActive(true);

        ECurveId curveId = m_UpgradeData.m_UpgradableConfig.m_CurveId;
        int curLevel = MonoSingleton<UpgradeManager>.Instance.GetObjectLevel(curveId);

        if (MonoSingleton<FormulaManager>.Instance.HasProperty(curveId, ECurveProperty.DAMAGE)
            || MonoSingleton<FormulaManager>.Instance.HasProperty(curveId, ECurveProperty.DPS_AND_DAMAGE))
        {
            //damages
            MobUnit dmgUpgrade = MonoSingleton<UpgradeManager>.Instance.GetObjectIncreaseOnUpgradeMobUnit(curveId, ECurveProperty.DAMAGE);
            m_PowerAdded.text = MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_POWER_UPS_MENU, "POWER_UPS_MENU_INCREASED_DMG", dmgUpgrade.ToString());

            MobUnit dmgCurrent = MonoSingleton<FormulaManager>.Instance.GetMobUnitValue(curveId, ECurveProperty.DAMAGE, curLevel);
            m_CurrentPower.text = MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_POWER_UPS_MENU, "POWER_UPS_MENU_DMG", dmgCurrent.ToString());
        }
        else if (MonoSingleton<FormulaManager>.Instance.HasProperty(curveId, ECurveProperty.MULTIPLIER))
        {
            //multipliers
            float multiUpgrade = MonoSingleton<UpgradeManager>.Instance.GetObjectIncreaseOnUpgradeFloat(curveId, ECurveProperty.MULTIPLIER) * 100;
            m_PowerAdded.text = MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_POWER_UPS_MENU, "POWER_UPS_MENU_INCREASED_MULTIPLIER", multiUpgrade.ToString("#"));

            // The multiplier is stored as a factor, so 1.25 displays as a 25 percent bonus.
            float multiCurrent = (MonoSingleton<FormulaManager>.Instance.GetFloatValue(curveId, ECurveProperty.MULTIPLIER, curLevel) - 1) * 100;
            m_CurrentPower.text = MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_POWER_UPS_MENU, "POWER_UPS_MENU_MULTIPLIER", multiCurrent.ToString("#"));
        }
        else if (MonoSingleton<FormulaManager>.Instance.HasProperty(curveId, ECurveProperty.COOLDOWN))
        {
            //cooldown
            float cooldownUpgrade = MonoSingleton<UpgradeManager>.Instance.GetObjectIncreaseOnUpgradeFloat(curveId, ECurveProperty.COOLDOWN);
            // The "####.###" format drops a leading zero, so 0.5 shows as ".5".
            m_PowerAdded.text = MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_POWER_UPS_MENU, "POWER_UPS_MENU_INCREASED_COOLDOWN", cooldownUpgrade.ToString("####.###"));

            float cooldownCurrent = MonoSingleton<FormulaManager>.Instance.GetFloatValue(curveId, ECurveProperty.COOLDOWN, curLevel);
            m_CurrentPower.text = MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_POWER_UPS_MENU, "POWER_UPS_MENU_CURRENT_COOLDOWN", cooldownCurrent.ToString());
        }
        else if (curveId == ECurveId.FINGER)
        {
            //damages
            MobUnit dmgUpgrade = MonoSingleton<UpgradeManager>.Instance.GetObjectIncreaseOnUpgradeMobUnit(curveId, ECurveProperty.DAMAGE);
            m_PowerAdded.text = MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_POWER_UPS_MENU, "POWER_UPS_MENU_INCREASED_DMG", dmgUpgrade.ToString());

            MobUnit dmgCurrent = MonoSingleton<FormulaManager>.Instance.GetMobUnitValue(curveId, ECurveProperty.DAMAGE, curLevel);
            m_CurrentPower.text = MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_POWER_UPS_MENU, "POWER_UPS_MENU_DMG", dmgCurrent.ToString());
        }

        //check for duration as second property
        if (MonoSingleton<FormulaManager>.Instance.HasProperty(curveId, ECurveProperty.DURATION))
        {
            float durationUpgrade = MonoSingleton<UpgradeManager>.Instance.GetObjectIncreaseOnUpgradeFloat(curveId, ECurveProperty.DURATION);
            // The duration gain is appended only when positive, while the current duration is
            // always appended, e.g. "..., 12.5 sec".
            if (durationUpgrade > 0)
            {
                m_PowerAdded.text = m_PowerAdded.text + ", +" + durationUpgrade.ToString("0.#") + " sec";
            }

            float durationCurrent = MonoSingleton<FormulaManager>.Instance.GetFloatValue(curveId, ECurveProperty.DURATION, curLevel);
            m_CurrentPower.text = m_CurrentPower.text + ", " + durationCurrent.ToString("0.#") + " sec";
        }
    }

    /// <summary>
    /// Handles three states: locked with the requirement met shows the unlock label, locked without
    /// it shows the requirement text, and unlocked shows level up or max level.
    /// </summary>
    private void RefreshButton()
    {
        bool isUnlocked = MonoSingleton<UpgradeManager>.Instance.UpgradeIsUnlocked(m_UpgradeData.m_UpgradableConfig.m_CurveId);
        SetTints(m_Icon, isUnlocked);

        if (!isUnlocked)
        {
            if (MonoSingleton<UpgradeManager>.Instance.UpgradeUnlockRequirementFulfilled(m_UpgradeData.m_UpgradableConfig.m_CurveId))
            {
                m_UnlockLabel.text = MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_POWER_UPS_MENU, "POWER_UPS_MENU_UNLOCK_BUTTON");
                m_UnlockLabel.gameObject.SetActive(true);
                m_ButtonTitle.gameObject.SetActive(false);
                // Hides the power text written by RefreshPowerAdded, since the unlock label takes
                // its place.
                m_PowerAdded.gameObject.SetActive(false);
            }
            else
            {
                m_ButtonTitle.text = MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_POWER_UPS_MENU, "POWER_UPS_MENU_LOCKED_BUTTON");
                m_UnlockLabel.gameObject.SetActive(false);
                m_ButtonTitle.gameObject.SetActive(true);
                if (m_UpgradeData.m_UpgradableConfig.m_RequirementType == UnlockRequirementType.FINGER)
                {
                    m_PowerAdded.text = MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_POWER_UPS_MENU, "POWER_UPS_MENU_NEEDS_FINGER_LEVEL", m_UpgradeData.m_UpgradableConfig.UnlockLevel.ToString());
                }
                else if (m_UpgradeData.m_UpgradableConfig.m_RequirementType == UnlockRequirementType.FACE_LEVEL)
                {
                    // Face-level requirements replace the locked title with the monsters menu
                    // unlock text and show the unlock stage under it.
                    m_ButtonTitle.text = MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_MONSTERS_MENU, "MONSTERS_MENU_UNLOCK_BUTTON");

                    UpgradableConfig aObject = MonoSingleton<UpgradeManager>.Instance.GetUpgradeConfig(m_UpgradeData.m_UpgradableConfig.m_CurveId);
                    int unlockLevel = aObject.UnlockLevel;
                    string stage = GameUI.StageToString(unlockLevel);
                    string levelString = MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_MONSTERS_MENU, "MONSTERS_MENU_UNLOCK_BUTTON_LEVEL", stage);
                    m_PowerAdded.text = levelString;
                }
            }
            // Locked rows show the unlock price and enable the button through CanUnlockUpgrade
            // instead of the upgrade check.
            m_CostLabel.text = MonoSingleton<UpgradeManager>.Instance.GetUnlockUpgradePrice(m_UpgradeData.m_UpgradableConfig.m_CurveId).ToString();
            m_Button.isEnabled = MonoSingleton<UpgradeManager>.Instance.CanUnlockUpgrade(m_UpgradeData.m_UpgradableConfig.m_CurveId);
        }
        else
        {
            if (MonoSingleton<UpgradeManager>.Instance.IsMaxLevel(m_UpgradeData.m_UpgradableConfig.m_CurveId))
            {
                m_ButtonTitle.text = MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_POWER_UPS_MENU, "POWER_UPS_MENU_MAX_LEVEL_BUTTON");
            }
            else
            {
                m_ButtonTitle.text = MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_POWER_UPS_MENU, "POWER_UPS_MENU_LEVEL_UP_BUTTON");
            }
            m_UnlockLabel.gameObject.SetActive(false);
            m_ButtonTitle.gameObject.SetActive(true);
            m_Button.isEnabled = MonoSingleton<UpgradeManager>.Instance.CanUpgradeObject(m_UpgradeData.m_UpgradableConfig.m_CurveId);
        }
    }


    public override void Hide()
    {
        base.Hide();
        // Unsubscribes only when the manager instance exists.
        if (MonoSingleton<UpgradeManager>.IsInstantiated)
        {
            MonoSingleton<UpgradeManager>.Instance.OnObjectUpgraded -= OnUpgrade;
        }
    }

    private void OnUpgrade(ECurveId aCurveId, int aLevel, bool aFromPrestige)
    {
        // Only finger upgrades trigger a redraw, which can change the finger-level requirement and
        // unlock state shown by RefreshButton.
        if (aCurveId == ECurveId.FINGER)
        {
            RefreshDisplay();
        }
    }

    protected override void OnButtonClick()
    {
        // The effect plays on every click, before the unlock or upgrade is attempted.
        MonoSingleton<FXManager>.Instance.PlayAtComponent(EFX.CURRENCY_JUICE, m_Icon, PlayerProfile.MobQuality.LOW, false);
        // Locked items are unlocked; unlocked items gain one upgrade level.
        if (!MonoSingleton<UpgradeManager>.Instance.UpgradeIsUnlocked(m_UpgradeData.m_UpgradableConfig.m_CurveId))
        {
            MonoSingleton<UpgradeManager>.Instance.UnlockUpgrade(m_UpgradeData.m_UpgradableConfig.m_CurveId, false, true);
        }
        else
        {
            MonoSingleton<UpgradeManager>.Instance.UpgradeObject(m_UpgradeData.m_UpgradableConfig.m_CurveId);
        }
        base.OnButtonClick();
        // Invoked after the base click so listeners see the finished unlock or upgrade.
        m_UpgradeData.m_OnUpgrade.SafeInvoke();
    }
}

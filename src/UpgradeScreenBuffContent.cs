/*
 * Upgrade-screen row for a buff. After the base Show, it points the upgrade data's m_Refresh at
 * RefreshDisplay, so invoking m_Refresh redraws this row. RefreshDisplay does nothing until the
 * row is shown. It reads the buff config from m_UpgradeData and fills the level, price, button
 * state and texts from BuffManager and the buff's localized strings. A click buys the upgrade when
 * prestige points cover the price, then calls the upgrade data's m_OnUpgrade callback.
 */
using FrimaEngine;
using UnityEngine;

#region > Upgrade Screen Buff Content

public class UpgradeScreenBuffContent : UpgradeScreenUpgradableContent
{
    #region Members

    #region Serialized

    public UILabel m_Cost;
    public UILabel m_Level;
    public UILabel m_PowerAdded;

    #endregion

    #region Privates

    BuffConfig m_Buff;

    System.Action m_OnUpgrade = null;

    #endregion

    #endregion

    #region Methods

    public override void Show(UpgradeScreen.ScrollData aScrollData)
    {
        base.Show(aScrollData);
        m_UpgradeData.m_Refresh = RefreshDisplay;
    }

    public override void RefreshDisplay()
    {
        if (m_Shown)
        {
            base.RefreshDisplay();

            // m_Buff is assigned only here, and OnButtonClick reads it. The config must be a
            // BuffConfig or the cast throws.
            m_Buff = (BuffConfig)m_UpgradeData.m_UpgradableConfig;
            var localizedString = m_Buff.GetLocalizedString(EBuffStringType.UPGRADE_MENU);

            m_Button.isEnabled = MonoSingleton<BuffManager>.Instance.CanUpgradeBuff(m_Buff);
            m_Level.text = MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_MONSTERS_MENU, "MONSTERS_MENU_LVL", MonoSingleton<BuffManager>.Instance.GetBuffLevel(m_Buff).ToString());
            m_Cost.text = MonoSingleton<BuffManager>.Instance.GetUpgradeBuffPrice(m_Buff).ToString();

            var isMaxLevel = MonoSingleton<UpgradeManager>.Instance.IsMaxLevel(m_Buff.m_CurveId);

            // At max level, the button shows the max-level text and the added-power line is blank.
            if (isMaxLevel)
            {
                m_ButtonTitle.text = MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_POWER_UPS_MENU, "POWER_UPS_MENU_MAX_LEVEL_BUTTON");
            }
            else
            {
                m_ButtonTitle.text = MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_BUFF_MENU, "BUFF_MENU_LEVELUP_BUTTON");
            }

            if (isMaxLevel)
            {
                m_PowerAdded.text = string.Empty;
            }
            else
            {
                m_PowerAdded.text = localizedString.m_BuffPowerAdded;
            }

            m_Description.text = localizedString.m_BuffDescription;
            m_Title.text = localizedString.m_BuffTitle;
        }
    }

    protected override void OnButtonClick()
    {
        // The price is checked before UpgradeBuff, and the effect and sound play only when
        // UpgradeBuff reports success. m_OnUpgrade runs after every click, whether or not anything
        // was bought.
        if (MonoSingleton<BuffManager>.InstanceOrCreate.GetUpgradeBuffPrice(m_Buff) <= MonoSingleton<CurrencyManager>.Instance.PrestigePoint)
        {
            if (MonoSingleton<BuffManager>.InstanceOrCreate.UpgradeBuff(m_Buff))
            {
                MonoSingleton<FXManager>.Instance.PlayAtComponent(EFX.CURRENCY_RELIC, m_Icon);
                AudioController.Play(ESFXs.SFX_GUI_Select_BuyWithPrestige.ToString());
            }
        }

        if (m_UpgradeData.m_OnUpgrade != null)
        {
            m_UpgradeData.m_OnUpgrade();
        }
    }

    #endregion
}

#endregion

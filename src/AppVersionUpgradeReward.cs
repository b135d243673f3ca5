/*
 * Describes one version-upgrade reward as a currency type, a quantity and a consumed flag; the
 * parameterless constructor yields an INVALID type with quantity -1.
 */
using UnityEngine;

public enum AppVersionUpgradeRewardType
{
    INVALID,
    SOFT_CURRENCY,
    HARD_CURRENCY,
    PRESTIGE_CURRENCY,
    STAR_CURRENCY
}

public class AppVersionUpgradeReward
{
    /// <summary>
    /// Marks a quantity that was never set.
    /// </summary>
    public const int INVALID_QTE = -1;

    public AppVersionUpgradeRewardType m_Type;
    public int m_Quantity;
    public bool m_Consummed;

    public AppVersionUpgradeReward()
    {
        m_Type = AppVersionUpgradeRewardType.INVALID;
        m_Quantity = INVALID_QTE;
        m_Consummed = false;
    }

    public AppVersionUpgradeReward(AppVersionUpgradeRewardType a_Type, int a_Qte, bool a_Consummed = false)
    {
        m_Type = a_Type;
        m_Quantity = a_Qte;
        m_Consummed = a_Consummed;
    }
}

/*
 * Gives a fixed currency reward for moving between two configured versions. DoAppVersionUpgrade
 * builds a new unconsumed reward from the stored type and quantity, GetUpgradeReward returns it,
 * and Reset clears it back to null. No save data is changed.
 */
using UnityEngine;

public class CurrencyGiftAppVersionUpgrader : IAppVersionUpgrader
{
    private AppVersionUpgradeReward m_UpgradeReward;

    private ApplicationVersion m_StartingVersion = new ApplicationVersion(ApplicationVersionUpgradeManager.INVALID_APP_VERSION);

    public ApplicationVersion GetStartingVersion() { return m_StartingVersion; }

    private ApplicationVersion m_TargetVersion = new ApplicationVersion(ApplicationVersionUpgradeManager.INVALID_APP_VERSION);

    public ApplicationVersion GetTargetVersion() { return m_TargetVersion; }

    private AppVersionUpgradeRewardType m_RewardType = AppVersionUpgradeRewardType.INVALID;
    private int m_RewardQte;

    public CurrencyGiftAppVersionUpgrader(ApplicationVersion a_StartingVersion, ApplicationVersion a_TargetVersion, AppVersionUpgradeRewardType a_RewardType, int a_Qte)
    {
        m_StartingVersion = a_StartingVersion;
        m_TargetVersion = a_TargetVersion;

        m_RewardType = a_RewardType;
        m_RewardQte = a_Qte;
    }

    public AppVersionUpgradeReward GetUpgradeReward() { return m_UpgradeReward; }

    public void Reset()
    {
        m_UpgradeReward = null;
    }

    /// <summary>
    /// A new object is created on each call, so rewards already handed out are not changed by a
    /// later call or by Reset.
    /// </summary>
    public void DoAppVersionUpgrade()
    {
        m_UpgradeReward = new AppVersionUpgradeReward(m_RewardType, m_RewardQte);
    }
}

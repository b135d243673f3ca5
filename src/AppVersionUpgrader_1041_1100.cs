/*
 * Computes a star reward from legacy progress and tells many managers to clean their saved data
 * between its starting and target versions. DoAppVersionUpgrade resolves the reward first, so
 * prestige count and legacy face level are read before any cleanup call runs. GetUpgradeReward
 * returns null until DoAppVersionUpgrade runs and again after Reset.
 */
using FrimaEngine;
using UnityEngine;

public class AppVersionUpgrader_1041_1100 : IAppVersionUpgrader
{
    private const int STARS_PER_PRESTIGE_REWARD = 100;
    private const int STARS_PER_PLANET_REWARD = 20;
    private const int STARS_PER_FACE_REWARD = 3;

    private AppVersionUpgradeReward m_UpgradeReward;

    /// <summary>
    /// Parsed from the invalid-version string, so all four parts are -1.
    /// </summary>
    private ApplicationVersion m_StartingVersion = new ApplicationVersion(ApplicationVersionUpgradeManager.INVALID_APP_VERSION);

    public ApplicationVersion GetStartingVersion() { return m_StartingVersion; }

    private ApplicationVersion m_TargetVersion = new ApplicationVersion(1, 1, 0, 0);

    public ApplicationVersion GetTargetVersion() { return m_TargetVersion; }

    public AppVersionUpgradeReward GetUpgradeReward() { return m_UpgradeReward; }

    public void Reset()
    {
        m_UpgradeReward = null;
    }

    public void DoAppVersionUpgrade()
    {
        ResolveRewardFromCurrentData();
        CleanSaveData();
    }

    /// <summary>
    /// The result is always STAR_CURRENCY; the quantity comes from prestiges plus planet and face
    /// progress.
    /// </summary>
    private void ResolveRewardFromCurrentData()
    {
        int prestigeCount = MonoSingleton<AnalyticsManager>.Instance.NumberOfPrestige;
        PlayerProgression progression = new PlayerProgression(MonoSingleton<EndlessDataCenter>.Instance.LegacyFaceLevel, false);

        m_UpgradeReward = new AppVersionUpgradeReward();

        m_UpgradeReward.m_Type = AppVersionUpgradeRewardType.STAR_CURRENCY;
        // Planet and face numbers start at 1, so the first ones give nothing; for example 2
        // prestiges, planet 3 and face 5 give 200 + 40 + 12 = 252 stars.
        m_UpgradeReward.m_Quantity = prestigeCount * STARS_PER_PRESTIGE_REWARD +
                                     (progression.m_PlanetNumber - 1) * STARS_PER_PLANET_REWARD +
                                     (progression.m_FaceNumber - 1) * STARS_PER_FACE_REWARD;
    }

    /// <summary>
    /// Every listed manager gets both versions, except PlayerProfile, whose name is reset instead.
    /// </summary>
    private void CleanSaveData()
    {
        MonoSingleton<QuestManager>.Instance.CleanDataForAppVersionUpgrade(m_StartingVersion, m_TargetVersion);
        MonoSingleton<UpgradeManager>.Instance.CleanDataForAppVersionUpgrade(m_StartingVersion, m_TargetVersion);
        MonoSingleton<EndlessDataCenter>.Instance.CleanDataForAppVersionUpgrade(m_StartingVersion, m_TargetVersion);
        MonoSingleton<CurrencyManager>.Instance.CleanDataForAppVersionUpgrade(m_StartingVersion, m_TargetVersion);
        MonoSingleton<BuffManager>.Instance.CleanDataForAppVersionUpgrade(m_StartingVersion, m_TargetVersion);
        MonoSingleton<IdleGameManager>.Instance.CleanDataForAppVersionUpgrade(m_StartingVersion, m_TargetVersion);
        MonoSingleton<PowerUpsManager>.Instance.CleanDataForAppVersionUpgrade(m_StartingVersion, m_TargetVersion);
        MonoSingleton<PerkManager>.Instance.CleanDataForAppVersionUpgrade(m_StartingVersion, m_TargetVersion);
        MonoSingleton<FrenzyManager>.Instance.CleanDataForAppVersionUpgrade(m_StartingVersion, m_TargetVersion);
        MonoSingleton<FTUEManager>.Instance.CleanDataForAppVersionUpgrade(m_StartingVersion, m_TargetVersion);
        MonoSingleton<PlayerProfile>.Instance.ResetName();
        MonoSingleton<ObjectiveManager>.Instance.CleanDataForAppVersionUpgrade(m_StartingVersion, m_TargetVersion);
        MonoSingleton<PrestigeManager>.Instance.CleanDataForAppVersionUpgrade(m_StartingVersion, m_TargetVersion);
        MonoSingleton<ShopManager>.Instance.CleanDataForAppVersionUpgrade(m_StartingVersion, m_TargetVersion);
        MonoSingleton<StillframeManager>.Instance.CleanDataForAppVersionUpgrade(m_StartingVersion, m_TargetVersion);
        MonoSingleton<AnalyticsManager>.Instance.CleanDataForAppVersionUpgrade(m_StartingVersion, m_TargetVersion);
    }
}

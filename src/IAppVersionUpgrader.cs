/// <summary>
/// Upgrades a save made by one version of the application for another, giving a reward.
/// </summary>
public interface IAppVersionUpgrader
{
	/// <summary>
	/// The versions this upgrader goes from and to.
	/// </summary>
	ApplicationVersion GetStartingVersion();

	ApplicationVersion GetTargetVersion();

	AppVersionUpgradeReward GetUpgradeReward();

	void DoAppVersionUpgrade();

	void Reset();
}

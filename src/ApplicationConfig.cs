/// <summary>
/// The application's fixed identifiers: the save id of each manager and the log keys.
/// </summary>
public static class ApplicationConfig
{
	/// <summary>
	/// Names become save keys through ToString, so renaming a member makes its saved data
	/// unreachable.
	/// </summary>
	public enum ManagerId
	{
		AchievementManager,
		AnalyticsManager,
		AppVersionUpgradeManager,
		BuffManager,
		CurrencyManager,
		CurrencyRateManager,
		EndlessDataManager,
		FTUEManager,
		FrenzyManager,
		IAPManager,
		IdleGameManager,
		LevelManager,
		NewsManager,
		ObjectiveManager,
		PerkManager,
		PlayerProfile,
		PowerupsManager,
		QuestManager,
		ShopManager,
		StarManager,
		StillframeManager,
		UpgradeManager,
		VersioningManager,
		WaveSelectionManager
	}

	public enum AppLogKey
	{
		QuestManager_LogKey
	}
}

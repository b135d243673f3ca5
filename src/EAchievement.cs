/// <summary>
/// The game's achievements; each achievement config of Resources/Configs/Achievements names one.
/// </summary>
public enum EAchievement
{
	MOBS_KILLED,
	WAVES_COMPLETED,
	PLANETS_REACHED,
	UPGRADE_FINGER,
	UPGRADE_MONSTERS,
	POWERUP_USES,
	PRESTIGE_COUNT,
	BOSSES_KILLED,
	LIFETIME_JUICE,
	DAILY_QUESTS
}

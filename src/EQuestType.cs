/// <summary>
/// What a quest counts: perks activated, bosses beaten, waves ended with a share of the mobs
/// killed, mobs killed, upgrades, prestiges, or other quests completed. A quest template's type
/// is the number of one of these values.
/// </summary>
public enum EQuestType
{
	/// <summary>
	/// The numbers are explicit because quest templates store them. Changing one changes what
	/// stored types mean.
	/// </summary>
	ACTIVATE = 0,
	BEAT_BOSS = 1,
	KILL_MOBS_PCT = 2,
	KILL_MOB_NB = 3,
	LEVEL_UP = 4,
	PRESTIGE = 5,
	COMPLETE_QUESTS = 6
}

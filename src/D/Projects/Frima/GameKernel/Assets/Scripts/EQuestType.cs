/// <summary>
/// What a quest counts: mobs killed, waves ended with a share of the mobs killed, bosses beaten,
/// upgrades, prestiges, perks activated, or other quests completed. A quest template's type is
/// one of these values.
/// </summary>
public enum EQuestType
{
	KILL_MOB_NB,
	KILL_MOBS_PCT,
	BEAT_BOSS,
	LEVEL_UP,
	PRESTIGE,
	ACTIVATE,
	COMPLETE_QUESTS
}

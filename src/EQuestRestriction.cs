/// <summary>
/// What killed a mob or must kill it for a quest: the finger, the monsters, a power-up, or anything.
/// </summary>
public enum EQuestRestriction
{
	/// <summary>
	/// NONE is 0, so a default restriction is NONE.
	/// </summary>
	NONE = 0,
	ALL,
	FINGER_ONLY,
	MONSTERS_ONLY,
	ARMAGEDDON,
	FINGER_POWER_ACTIVE,
	MONSTER_POWER_ACTIVE,
}

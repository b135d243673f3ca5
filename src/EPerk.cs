/// <summary>
/// The kind of a perk config; NULL is the perk shown when no other perk is offered.
/// </summary>
public enum EPerk
{
	/// <summary>
	/// NULL is 0, so a default EPerk is NULL.
	/// </summary>
	NULL = 0,
	BUFF,
	DOOM,
	MAKE_IT_JUICE,
	POWER_UP_CD_RESET,
	RESET_COOLDOWN,
	TIMED_DURATION,
}

/// <summary>
/// How strongly a status effect claims the mob's movement: the mob's AI gives the control to the
/// effect of highest priority that asks for it. NO_CONTROL effects never take it.
/// </summary>
public enum StatusEffectControlPriority
{
	NO_CONTROL = -1,
	/// <summary>
	/// Values count up from 0, so HIT has the highest priority.
	/// </summary>
	NORMAL,
	SEEK_GOAL,
	POISONED,
	CHARMED,
	FEAR,
	BURNING,
	HIT
}

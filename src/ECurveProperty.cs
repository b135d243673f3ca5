/// <summary>
/// A property that a curve gives for each level.
/// </summary>
public enum ECurveProperty
{
	/// <summary>
	/// INVALID is -1, so the real properties count from 0.
	/// </summary>
	INVALID = -1,
	JUICE = 0,
	HP,
	DAMAGE,
	DPS,
	DPS_AND_DAMAGE,
	FORCE,
	DURATION,
	COOLDOWN,
	MULTIPLIER,
	QUANTITY,
	ACTION_PER_SECOND,
	PRICE_JUICE,
	PRICE_HARD_CURRENCY,
	PRICE_PRESTIGE,
	PRICE_STAR,
}

/// <summary>
/// The faces a mob's texture shows; each one is a column of its race's texture atlas.
/// </summary>
public enum EMobEmotion
{
	NORMAL = 0,
	BLINK,
	LOW_HEALTH,
	HIT,
	FEAR,
	FIRE,
	ICE,
	POISON,
}

/// <summary>
/// The colour variants of the mobs (their splats are pink or green).
/// </summary>
public enum EMobVariant
{
	PINK,
	GREEN
}

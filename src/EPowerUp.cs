/// <summary>
/// The power-ups that the player activates from the HUD; each power-up config names one.
/// </summary>
public enum EPowerUp
{
	/// <summary>
	/// INVALID is -1, outside the real power-ups, which start at 0.
	/// </summary>
	INVALID = -1,
	ARMAGEDDON = 0,
	FINGER = 1,
	MONSTER = 2,
	JUICY = 3,
	FLY = 4,
	FRENZY = 5,
}

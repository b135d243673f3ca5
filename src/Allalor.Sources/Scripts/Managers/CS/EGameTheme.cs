/// <summary>
/// The seasonal themes of the game.
/// </summary>
public enum EGameTheme
{
	DEFAULT,
	CHRISTMAS,
	VALENTIN,
	SUMMER,
	AUTUMN
}

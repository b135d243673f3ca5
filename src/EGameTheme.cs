/// <summary>
/// The seasonal theme of the game's screens, set by marketing events.
/// </summary>
public enum EGameTheme
{
	DEFAULT,
	VALENTIN,
	SUMMER,
	AUTUMN,
	CHRISTMAS,
}

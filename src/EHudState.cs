/// <summary>
/// How the game HUD shows.
/// </summary>
public enum EHudState
{
	Normal,
	Boss,
	Grinding,
	Hidden
}

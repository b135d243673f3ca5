/// <summary>
/// Which music the music manager plays: none, the main menu's, or the game's tracks.
/// </summary>
public enum MusicMode
{
	None,
	MainMenu,
	Game
}

/// <summary>
/// How the player closed the face selector: back to the game, or playing the chosen face.
/// </summary>
public enum FaceSelectorAction
{
	/// <summary>
	/// Cancel closes without starting anything. Play starts the chosen progression.
	/// </summary>
	Cancel,
	Play,
}

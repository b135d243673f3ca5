/// <summary>
/// The kinds of feedback that the game feedback screen shows.
/// </summary>
public enum EGameFeedback
{
	GENERIC_MISSION_COMPLETE
}

/// <summary>
/// The states of the prestige choice screen.
/// </summary>
public enum PrestigeChoiceState
{
	/// <summary>
	/// Declaration order sets the values 0 to 5, so reordering changes them.
	/// </summary>
	INIT,
	FTUE,
	USER_CHOICE,
	REMOVE_STERS,
	FINISH,
	QUIT,
}

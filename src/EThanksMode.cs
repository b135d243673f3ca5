/// <summary>
/// What the player did that the thanks popup thanks for.
/// </summary>
public enum EThanksMode
{
	RATE,
	COMMENT
}

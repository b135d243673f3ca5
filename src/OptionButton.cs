/// <summary>
/// The buttons of the option screen that open or close another screen.
/// </summary>
public enum OptionButton
{
	/// <summary>
	/// Values take ints from zero in declaration order, so HOME is 0.
	/// </summary>
	HOME,
	QUIT,
	CLOUD,
	CREDITS,
	INFO
}

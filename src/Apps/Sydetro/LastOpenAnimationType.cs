/// <summary>
/// The last animation the upgrade screen started: opening or closing.
/// </summary>
public enum LastOpenAnimationType
{
	Open,
	Close
}

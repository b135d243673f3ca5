/// <summary>
/// The last open or close animation that the upgrade screen started.
/// </summary>
public enum LastOpenAnimationType
{
	Open,
	Close,
}

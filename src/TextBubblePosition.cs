/// <summary>
/// Where a text bubble shows on the screen.
/// </summary>
public enum TextBubblePosition
{
	/// <summary>
	/// Only Top and Bottom exist; any new placement needs handling wherever the enum is read.
	/// </summary>
	Top,
	Bottom
}

/// <summary>
/// The categories of the sound banks, whose volumes the player profile sets.
/// </summary>
public enum SoundCategory
{
	/// <summary>
	/// Implicit values 0, 1, 2 follow declaration order; reordering changes them.
	/// </summary>
	Music,
	SFX,
	SFX_GUI
}

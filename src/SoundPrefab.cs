/// <summary>
/// The sound bank prefabs (Resources/SoundPrefab/&lt;name&gt;).
/// </summary>
public enum SoundPrefab
{
	/// <summary>
	/// Implicit values 0, 1, 2 follow declaration order; reordering changes them.
	/// </summary>
	MainMusic,
	SFX,
	SFX_GUI
}

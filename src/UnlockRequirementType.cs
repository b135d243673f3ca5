/// <summary>
/// What unlocks an upgrade: nothing (unlocked from the start), a face level reached, or the finger's level.
/// </summary>
public enum UnlockRequirementType
{
	UNLOCKED,
	FACE_LEVEL,
	/// <summary>
	/// Unlocks once the FINGER upgrade's level reaches the config's unlock level.
	/// </summary>
	FINGER,
}

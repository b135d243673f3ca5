/// <summary>
/// What unlocks an upgrade: nothing (unlocked from the start), the face level reached, or the finger's level.
/// </summary>
public enum UnlockRequirementType
{
	UNLOCKED,
	FACE_LEVEL,
	FINGER,
}

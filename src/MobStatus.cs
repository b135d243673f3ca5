using System;

/// <summary>
/// The status effects a mob can have at once, as flags (EMobStatus reads and sets them).
/// </summary>
[Flags]
public enum MobStatus
{
	/// <summary>
	/// Normal has a bit of its own, so a value of zero means no flag is set at all.
	/// </summary>
	Normal = 1 << 0,
	Hit = 1 << 1,
	Fear = 1 << 2,
	Burning = 1 << 3,
	Dead = 1 << 4,
	SeekGoal = 1 << 5,
	Electric = 1 << 6,
	Freeze = 1 << 7,
	Charmed = 1 << 8,
	Poisoned = 1 << 9,
	SpeedUp = 1 << 10,
	ALL = ~0,
}

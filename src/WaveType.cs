/// <summary>
/// The kind of waves a face plays: mobs, the planet's boss, or a mega boss.
/// </summary>
public enum WaveType
{
	/// <summary>
	/// First member, so a default-initialized WaveType reads as Invalid.
	/// </summary>
	Invalid,
	MobWave,
	BossWave,
	MegaBossWave,
}

/// <summary>
/// The races of mobs; each one indexes its definition in MobConfig.m_Mobs.
/// </summary>
public enum MobRace
{
	/// <summary>
	/// The integer value of each race is its index into MobConfig.m_Mobs, so reordering shifts the
	/// definitions.
	/// </summary>
	STANDARD,
}

/// <summary>
/// Holds three progressions, wave-outcome flags, a count of stars gained on a face and a wave type,
/// with no behavior.
/// </summary>
public class FaceSelectorInfos
{
	public PlayerProgression m_LastProgression;

	public PlayerProgression m_CurrentProgression;

	public PlayerProgression m_RetryProgression;

	public bool m_BeatMobWaveFirstTime;

	public bool m_FailedMobWave;

	public bool m_FailedBoss;

	public bool m_AllowBacking;

	public int m_StarsGainedFace;

	public WaveType m_WaveType;
}

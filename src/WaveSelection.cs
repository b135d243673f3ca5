/// <summary>
/// The wave that SpawnManager asks WaveSelectionManager for: the face being played, the wave's index
/// on it, and the config last picked.
/// </summary>
public class WaveSelection
{
	public FaceStart m_FaceStart;
	public int m_CurrentWaveIndex;
	/// <summary>
	/// PickNewWave overwrites this field and also reads it to avoid picking the previous wave
	/// again.
	/// </summary>
	public WaveConfig m_CurrentWaveConfig;
}

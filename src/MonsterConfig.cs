using System.Collections.Generic;

/// <summary>
/// A monster (tower) upgrade: the interactive object it places, its mass, its stillframe and the waves
/// that teach it.
/// </summary>
public class MonsterConfig : UpgradableConfig
{
	public EInterractiveObject m_InterractiveObject;
	public float m_Mass = 1.0f;
	public EStillframe m_StillframeId;

	public List<WaveConfig> m_TutorialWaveList = new List<WaveConfig>();
	public int m_TutorialIndex;
	public bool m_IsTutorialComplete;

	/// <summary>Goes back to the configured unlock level.</summary>
	public void SetDefaultUnlockLevel()
	{
		// Copies the configured m_UnlockLevel back into UnlockLevel, discarding whatever value
		// UnlockLevel was given since.
		UnlockLevel = m_UnlockLevel;
	}
}

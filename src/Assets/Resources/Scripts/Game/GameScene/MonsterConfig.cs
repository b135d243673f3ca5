using System.Collections.Generic;

/// <summary>
/// The upgrade config of a monster: the interactive object it places, its stillframe, the waves that
/// teach it, and its saved state (unlock level, mass, tutorial progress).
/// </summary>
public class MonsterConfig : UpgradableConfig
{
	public EInterractiveObject m_InterractiveObject;
	public EStillframe m_StillframeId;
	public List<WaveConfig> m_TutorialWaveList = new List<WaveConfig>();
	public int m_DefaultUnlockLevel;
	public float m_Mass;
	public int m_TutorialIndex;
	public bool m_IsTutorialComplete;

	public void SetDefaultUnlockLevel()
	{
		UnlockLevel = m_DefaultUnlockLevel;
	}
}

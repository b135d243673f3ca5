/*
 * Holds counters for one wave and the share of its mobs that were killed or that fled. Each ratio
 * returns 0 when the total is zero or negative; for example, 3 killed out of 12 gives 0.25.
 */
using UnityEngine;

using FrimaEngine;


using com.garrarel.snowstorm.template;
using com.garrarel.mobs.module.quest.template;


public class WaveInfos
{
	public PlayerProgression m_Face;
	public int m_WaveNo;
	public int m_TotalMobs;
	public int m_KilledMobs;
	public int m_FledMobs;
    public int m_OnBoardMobs;
    
	public WaveInfos()
	{
		m_Face = new PlayerProgression(0, false);
		m_WaveNo = 0;
		m_TotalMobs = 0;
		m_KilledMobs = 0;
		m_FledMobs = 0;
        m_OnBoardMobs = 0;
	}

	public float RatioKilled {
		get
		{
			if (m_TotalMobs <= 0)
				return 0f;
			else
				return (float)m_KilledMobs / m_TotalMobs;
		}
	}

	public float RatioEscaped {
		get
		{
			if (m_TotalMobs <= 0)
				return 0f;
			else
				return (float)m_FledMobs / m_TotalMobs;
		}
	}
}

/*
 * Plain data holders recording a face's progression and star completion when it starts and when it
 * ends.
 */
using UnityEngine;

using FrimaEngine;

public class FaceStart
{
    public PlayerProgression m_PlayerProgression;
    public int m_FaceCompletionAtStart;
}

public class FaceEnd
{
    public WaveType m_WaveType;
    public bool m_BossWasKilled;
    public int m_PotentialStars;

    public int m_FaceCompletionAtStart;
    public int m_FaceCompletionAtEnd;

    public PlayerProgression m_PlayerProgression;

	public int NewStarsEarned
	{
		get
		{
			// Difference of completion counts: 4 at start and 7 at end gives 3.
			return  m_FaceCompletionAtEnd - m_FaceCompletionAtStart;
		}
	}
}

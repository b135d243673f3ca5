/// <summary>
/// Holds the end-of-face summary passed to analytics: face progression, stars, waves done versus
/// total, and a failed-wave name that the constructor sets to empty.
/// </summary>
public class FaceEndObjective
{
    public PlayerProgression m_Face;
    public int m_Stars;
    public int m_WavesDone;
    public int m_TotalWaves;
    public string m_FailedWaveName;

    public FaceEndObjective()
    {
        m_Face = new PlayerProgression(0, false);
        m_Stars = 0;
        m_WavesDone = 0;
        m_TotalWaves = 0;
        m_FailedWaveName = string.Empty;
    }
}

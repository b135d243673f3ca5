/// <summary>
/// A message that a LegacyAnimation sends to its object when the playing animation reaches a
/// normalized time (0 to 1).
/// </summary>
public class LegacyAnimEvent
{
	public float m_NormalizedTime;
	public string m_Message;

	public LegacyAnimEvent(float aNormalizedTime, string aMessage)
	{
		m_NormalizedTime = aNormalizedTime;
		m_Message = aMessage;
	}
}

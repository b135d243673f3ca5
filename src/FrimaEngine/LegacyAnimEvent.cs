namespace FrimaEngine
{
	/// <summary>
	/// A message a LegacyAnimation sends to its object when the clip it plays reaches a
	/// normalized time.
	/// </summary>
	public class LegacyAnimEvent
	{
		public float m_NormalizedTime;
		public string m_FunctionName;

		public LegacyAnimEvent(float aNormalizedTime, string aFunctionName)
		{
			m_NormalizedTime = aNormalizedTime;
			m_FunctionName = aFunctionName;
		}
	}
}

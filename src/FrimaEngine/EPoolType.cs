namespace FrimaEngine
{
	/// <summary>
	/// A named kind of pool and the option its pools are made with.
	/// </summary>
	public class EPoolType
	{
		public readonly string m_Name;

		public EPoolType(string aName, BasicPoolOption aOption)
		{
			m_Name = aName;
		}

		public override string ToString()
		{
			return m_Name;
		}
	}
}

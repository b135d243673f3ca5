namespace FrimaEngine
{
	/// <summary>
	/// A named kind of pool and the option its pools are made with.
	/// </summary>
	public class EPoolType
	{
		public readonly string m_Name;
		public readonly BasicPoolOption m_Option;

		public EPoolType(string aName, BasicPoolOption aOption)
		{
			m_Name = aName;
			m_Option = aOption;
		}

		public override string ToString()
		{
			return m_Name;
		}
	}
}

/// <summary>
/// The localized texts of a buff: its title, its description and the power its next level adds.
/// </summary>
public class BuffLocalization
{
	/// <summary>
	/// Plain data holder. No localization lookup happens in this class.
	/// </summary>
	public string m_BuffTitle;
	public string m_BuffDescription;
	public string m_BuffPowerAdded;
}

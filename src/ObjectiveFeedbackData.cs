/// <summary>
/// The texts of a completed mission feedback: its title, the "you get" line and the reward.
/// </summary>
public class ObjectiveFeedbackData
{
	/// <summary>
	/// The fields are public and start as null.
	/// </summary>
	public string m_Title;
	public string m_YouGet;
	public string m_RewardLabel;
}

namespace Pelrotix.ABTest
{
	/// <summary>
	/// The insights platform that puts a user in one variation of an A/B test, holds the variation's
	/// variables (null for a variable it lacks) and records the test's events.
	/// </summary>
	public interface IInsightsBoundary
	{
		Promise<string> FetchVariation(string a_Url, string a_PublicKey, string a_UserId, string a_TestName);
		string GetVariable(string a_VariationId, string a_VariableName);
		void RecordEvent(string a_Url, string a_PublicKey, string a_UserId, string a_EventName);
	}
}

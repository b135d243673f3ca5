namespace Pelrotix.ABTest
{
	/// <summary>
	/// Gives the variation of an A/B test that the player is in, and records the tests' view and
	/// conversion events.
	/// </summary>
	public interface IABTestService
	{
		Promise<PelrotixTestVariation> GetTestVariation(string a_TestName);
		void RecordEvent(string a_EventName);
	}
}

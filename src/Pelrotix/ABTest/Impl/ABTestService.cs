/*
 * Asks the insights boundary for the player's variation of a test. It wraps the returned variation
 * id and the boundary into a PelrotixTestVariation whose variables are read through that boundary.
 */
using Pelrotix.Impl.Cache;

namespace Pelrotix.ABTest.Impl
{
	/// <summary>
	/// A/B tests through the insights platform, at the address, with the key and for the user that
	/// the cache holds.
	/// </summary>
	public class ABTestService : IABTestService
	{
		private readonly ICacheBoundary m_Cache;
		private readonly IInsightsBoundary m_Insights;

		public ABTestService(ICacheBoundary a_Cache, IInsightsBoundary a_Insights)
		{
			m_Cache = a_Cache;
			m_Insights = a_Insights;
		}

		public Promise<PelrotixTestVariation> GetTestVariation(string a_TestName)
		{
			return new Promise<PelrotixTestVariation>(resolver =>
			{
				m_Insights.FetchVariation(Url, PublicKey, UserId, a_TestName)
					.Then(variationId => resolver.Fulfill(new PelrotixTestVariation(new InsightsVariableSet(m_Insights, variationId))))
					.Catch(resolver.Reject);
			});
		}

		public void RecordEvent(string a_EventName)
		{
			m_Insights.RecordEvent(Url, PublicKey, UserId, a_EventName);
		}

		private string Url
		{
			get { return m_Cache.GetOrCrash<string>(CacheKey.ABTEST_URL); }
		}

		private string PublicKey
		{
			get { return m_Cache.GetOrCrash<string>(CacheKey.ABTEST_PUBLIC_KEY); }
		}

		private string UserId
		{
			// Unlike the address and key, the user id may be absent; the empty string then makes
			// the Android boundary use the device id.
			get { return m_Cache.GetOrDefault(CacheKey.ABTEST_USER_ID, string.Empty); }
		}
	}
}

// Stand-in for the Facebook app events tracker: the events reported are kept in memory, in order.
using System.Collections.Generic;

public class FacebookEventTracker
{
	private static FacebookEventTracker s_Instance;

	public readonly List<string> ReportedEvents = new List<string>();

	public static FacebookEventTracker Instance()
	{
		return s_Instance ?? (s_Instance = new FacebookEventTracker());
	}

	public void ReportAddedToCart(string aProductId, string aCurrency, float aPrice)
	{
		ReportedEvents.Add("AddedToCart " + aProductId + " " + aPrice + " " + aCurrency);
	}
}

// Stand-in for the Facebook app events tracker: the events reported go nowhere.

public class FacebookEventTracker
{
	private static FacebookEventTracker s_Instance;

	public static FacebookEventTracker Instance()
	{
		return s_Instance ?? (s_Instance = new FacebookEventTracker());
	}

	public void ReportAddedToCart(string aProductId, string aCurrency, float aPrice)
	{
	}
}

// Stand-in for the Fyber ads SDK (FyberPlugin): ad requests, ads, their results, and the user
// data given to the SDK (not kept).
namespace FyberPlugin
{
	public enum AdFormat
	{
		REWARDED_VIDEO,
		INTERSTITIAL,
	}

	public enum AdStatus
	{
		OK,
	}

	public class RequestError
	{
		internal RequestError(string aDescription)
		{
		}
	}

	public class AdResult
	{
		public AdStatus Status { get; private set; }
		public string Message { get; private set; }
		public AdFormat AdFormat { get; private set; }

		internal AdResult(AdStatus aStatus, string aMessage, AdFormat aFormat)
		{
			Status = aStatus;
			Message = aMessage;
			AdFormat = aFormat;
		}
	}

	public class Ad
	{
		public AdFormat AdFormat { get; private set; }

		internal Ad(AdFormat aFormat)
		{
			AdFormat = aFormat;
		}

		// Shows the ad, which is watched to the end and closed.
		public void Start()
		{
			FyberLogger.Log("showing " + AdFormat);
			FyberCallback.RaiseAdFinished(new AdResult(AdStatus.OK, "CLOSE_FINISHED", AdFormat));
		}
	}

	public abstract class Requester
	{
		private readonly AdFormat m_Format;

		protected Requester(AdFormat aFormat)
		{
			m_Format = aFormat;
		}

		// Asks for an ad: one is always available once the SDK is started.
		public void Request()
		{
			if (!Fyber.Started)
			{
				FyberCallback.RaiseRequestFail(new RequestError("The SDK was not started"));
				return;
			}
			FyberLogger.Log("requesting " + m_Format);
			FyberCallback.RaiseAdAvailable(new Ad(m_Format));
		}
	}

	public class RewardedVideoRequester : Requester
	{
		private RewardedVideoRequester() : base(AdFormat.REWARDED_VIDEO)
		{
		}

		public static RewardedVideoRequester Create()
		{
			return new RewardedVideoRequester();
		}

		public RewardedVideoRequester NotifyUserOnCompletion(bool aNotify)
		{
			return this;
		}
	}

	public class InterstitialRequester : Requester
	{
		private InterstitialRequester() : base(AdFormat.INTERSTITIAL)
		{
		}

		public static InterstitialRequester Create()
		{
			return new InterstitialRequester();
		}
	}

	public class Location
	{
		public double Lat;
		public double Long;
	}

	public static class User
	{
		public static void SetIap(bool aIap)
		{
		}

		public static void SetIapAmount(float aAmount)
		{
		}

		public static void SetNumberOfSessions(int aSessions)
		{
		}

		public static void SetLocation(Location aLocation)
		{
		}
	}
}

// Stand-in for Unity's UnityEngine.Social: a local player who is signed in; reported achievement
// progress and scores are kept in memory, and the achievements window only counts as shown.
using System;
using System.Collections.Generic;

namespace UnityEngine.SocialPlatforms
{
	public interface ILocalUser
	{
		bool authenticated { get; }
		void Authenticate(Action<bool> aCallback);
	}

	public interface ISocialPlatform
	{
		ILocalUser localUser { get; }
	}
}

namespace UnityEngine
{
	using UnityEngine.SocialPlatforms;

	public static class Social
	{
		private class LocalUser : ILocalUser
		{
			public bool authenticated { get { return true; } }

			public void Authenticate(Action<bool> aCallback)
			{
				aCallback?.Invoke(true);
			}
		}

		private static readonly ILocalUser s_LocalUser = new LocalUser();

		public static readonly Dictionary<string, double> AchievementProgress = new Dictionary<string, double>();
		public static readonly Dictionary<string, long> Scores = new Dictionary<string, long>();

		public static int AchievementsUIShown { get; private set; }

		public static ISocialPlatform Active { get; set; }

		public static ILocalUser localUser
		{
			get { return Active != null ? Active.localUser : s_LocalUser; }
		}

		public static void ReportProgress(string aAchievementId, double aProgress, Action<bool> aCallback)
		{
			AchievementProgress[aAchievementId] = aProgress;
			aCallback?.Invoke(true);
		}

		public static void ReportScore(long aScore, string aBoardId, Action<bool> aCallback)
		{
			Scores[aBoardId] = aScore;
			aCallback?.Invoke(true);
		}

		public static void ShowAchievementsUI()
		{
			++AchievementsUIShown;
		}

		/// <summary>
		/// Does nothing here, where Unity shows the platform's leaderboards.
		/// </summary>
		public static void ShowLeaderboardUI()
		{
		}
	}
}

// Stand-in for Google Play Games' PlayGamesPlatform: showing a leaderboard only counts as shown
// (through UnityEngine.Social) and remembers which board was asked for.
using UnityEngine;

namespace GooglePlayGames
{
	public class PlayGamesPlatform
	{
		private static readonly PlayGamesPlatform s_Instance = new PlayGamesPlatform();

		public static PlayGamesPlatform Instance
		{
			get { return s_Instance; }
		}

		// The id of the leaderboard shown last, or null.
		public string ShownLeaderboardId { get; private set; }

		public void ShowLeaderboardUI(string aLeaderboardId)
		{
			ShownLeaderboardId = aLeaderboardId;
			Social.ShowLeaderboardUI();
		}
	}
}

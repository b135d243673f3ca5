// Stand-in for Google Play Games' PlayGamesPlatform: showing a leaderboard remembers which board
// was asked for; the saved games are files of the run (GooglePlayGames.BasicApi.SavedGame).
using GooglePlayGames.BasicApi.SavedGame;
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

		private readonly ISavedGameClient m_SavedGame = new SavedGameClient();

		public ISavedGameClient SavedGame
		{
			get { return m_SavedGame; }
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

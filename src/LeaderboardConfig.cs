using UnityEngine;

/// <summary>
/// The ids of the game's leaderboards on the play services.
/// </summary>
public class LeaderboardConfig : ScriptableObject
{
	/// <summary>
	/// The leaderboard id for the total number of planets, on Android.
	/// </summary>
	public string m_TotalPlanetsAndroid;
}

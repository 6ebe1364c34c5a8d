// Stand-in for the OpenFeint Android game network: the user is never logged in; each call prints a line and does nothing.
using UnityEngine;

/// <summary>
/// Init's keys and SubmitHighScore's score go unused, so, unlike the real plugin, no session starts
/// and no score is posted.
/// </summary>
public static class OpenFeintAndroid
{
	public static void Init(string appName, string productKey, string productSecret, string appId, int orientation)
	{
		Debug.Log("OpenFeintAndroid.Init");
	}

	public static bool isUserLoggedIn()
	{
		return false;
	}

	public static void UnlockAchievement(int achievementId)
	{
		Debug.Log("OpenFeintAndroid.UnlockAchievement " + achievementId);
	}

	public static void SubmitHighScore(long score, string displayText, string leaderboardId, bool silently)
	{
		Debug.Log("OpenFeintAndroid.SubmitHighScore " + displayText + " to " + leaderboardId);
	}

	public static void OpenDashboard()
	{
		Debug.Log("OpenFeintAndroid.OpenDashboard");
	}

	public static void LaunchLeaderboards()
	{
		Debug.Log("OpenFeintAndroid.LaunchLeaderboards");
	}

	public static void LaunchDashboardWithLeaderboardID(string leaderboardId)
	{
		Debug.Log("OpenFeintAndroid.LaunchDashboardWithLeaderboardID " + leaderboardId);
	}

	public static void LaunchAchievements()
	{
		Debug.Log("OpenFeintAndroid.LaunchAchievements");
	}
}

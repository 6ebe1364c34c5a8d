/*
 * Singleton MonoBehaviour that routes achievements, leaderboard scores and dashboard requests to
 * the OpenFeintAndroid plugin. Awake keeps the first instance alive across scene loads and
 * destroys the GameObject of any later one. Init does nothing until UseOpenFeint first sets
 * allowOpenFeintInitialize, so each public call tries Init and quietly returns while the plugin is
 * still uninitialized. Earned achievements are re-sent once through FBAchievement.Inst, tracked by
 * reunlocked, when the dashboard is opened through UseOpenFeint or UseGameCenter.
 */
using UnityEngine;

public class OpenFeint : MonoBehaviour 
{
	public bool showDebugTestButtons;
	public class UseGameCenterOutput
	{
		public bool valid = false;
		public bool result = false;
	}
	
	public static OpenFeint Inst;
	bool initialized = false;
	bool reunlocked = false;
	bool allowOpenFeintInitialize = false;
	
	void Awake()
	{
		if (Inst == null)
		{
			Inst = this;
			DontDestroyOnLoad(this);
			Init();
		}
		else
		{
			Destroy(this.gameObject);
		}
	}

	public void Init()
	{
		if (!allowOpenFeintInitialize)
			return;
		OpenFeintAndroid.Init(OpenFeintAndroidDefines.appName, OpenFeintAndroidDefines.key, OpenFeintAndroidDefines.secret, OpenFeintAndroidDefines.id, OpenFeintAndroidDefines.orientation);
		initialized = true;
	}

	public void UnlockAchievement(int achievementId)
	{
		// An id of zero is ignored without attempting initialization.
		if (achievementId == 0)
			return;
		// Init may return early, so initialization is checked again before calling the plugin.
		if (!initialized)
			Init();
		if (!initialized)
			return;
		OpenFeintAndroid.UnlockAchievement(achievementId);
	}

	public void SubmitScore( int leaderboardId, long score ) 
	{
		if (leaderboardId == 0)
			return;
		
		if (!initialized)
			Init();
		if (!initialized)
			return;
		
		// The raw score doubles as its display text; the leaderboard id is sent as a decimal
		// string.
		OpenFeintAndroid.SubmitHighScore(score, score.ToString(), leaderboardId.ToString(), false);
	}
	
	public void SubmitTime( int leaderboardId, float seconds) 
	{
		if (leaderboardId == 0)
			return;
		if (!initialized)
			Init();
		if (!initialized)
			return;
		
		int minutes = 0;
		int intSeconds = (int)seconds;
		// Splits whole seconds into minutes, e.g. 125.5 seconds gives minutes 2, intSeconds 5,
		// hundredths 50, text "2:05.50"; minutes stop at 59.
		while (intSeconds >= 60 && minutes < 59)
		{
			minutes ++;
			intSeconds -= 60;
		}
		int hundredths = (int)((seconds - (int)seconds) * 100);
		// Past 59 minutes, e.g. 4000 seconds leaves intSeconds 460, so the time is clamped to
		// 59:59.99.
		if (intSeconds > 59)
		{
			intSeconds = 59;
			hundredths = 99;
		}
		string scoreString = string.Format("{0}:{1:00}.{2:00}", minutes, intSeconds, hundredths);
		// Score is the time in hundredths of a second, so 2:05.50 becomes 12550.
		long score = hundredths + 100 * (intSeconds + 60 * minutes);
		
		OpenFeintAndroid.SubmitHighScore(score, scoreString, leaderboardId.ToString(), false);
	}

	public void OpenMainDashboard()
	{
		if (!initialized)
			Init();
		if (!initialized)
			return;
		OpenFeintAndroid.OpenDashboard();
	}

	public CoroutineHandle UseGameCenter(UseGameCenterOutput output = null)
	{
		if (!initialized)
			Init();
		if (!initialized)
			return null;
		
		UseOpenFeint();
		
		if (!reunlocked)
		{
			FBAchievement.Inst.ReUnlockAchieved();
			reunlocked = true;
		}
		return null;
	}
	/// <summary>
	/// The first call only enables and runs Init without opening the dashboard; later calls open
	/// it.
	/// </summary>
	public void UseOpenFeint()
	{
		if (!allowOpenFeintInitialize)
		{
			allowOpenFeintInitialize = true;
			Init();
			return;
		}
		if (!initialized)
			Init();
		if (!initialized)
		{
			return;
		}
		
		OpenFeintAndroid.OpenDashboard();
		if (!reunlocked)
		{
			FBAchievement.Inst.ReUnlockAchieved();
			reunlocked = true;
		}
	}
	

	public void OpenLeaderboards()
	{
		if (!initialized)
			Init();
		if (!initialized)
			return;
		OpenFeintAndroid.LaunchLeaderboards();
	}

	public void OpenLeaderboard( int leaderboardId)
	{
		if (!initialized)
			Init();
		if (!initialized)
			return;

		OpenFeintAndroid.LaunchDashboardWithLeaderboardID(leaderboardId.ToString());
	}

	public void OpenAchievements()
	{
		if (!initialized)
			Init();
		if (!initialized)
			return;
		OpenFeintAndroid.LaunchAchievements();
	}
	
	public bool IsLoggedInToGameCenter()
	{
		if (!initialized)
			return false;
		
		return false;
	}
	public bool IsLoggedInToOpenFeint()
	{
		if (!initialized)
			return false;
		
		return OpenFeintAndroid.isUserLoggedIn();
	}
}
public class OpenFeintAndroidDefines
{
	public const string appName = "Sleepy Jack";
	public const string key = "YOUR_OPENFEINT_PRODUCT_KEY";
	public const string secret = "YOUR_OPENFEINT_PRODUCT_SECRET";
	public const string id = "YOUR_OPENFEINT_APP_ID";
	public const int orientation = 4;
}

using UnityEngine;

public class Link
{
	public static void GoToGames()
	{
		Application.OpenURL("http://games.example/games/");
	}

	public static void GoToFAQ()
	{
		Application.OpenURL(
#if UNITY_ANDROID
			"http://games.example/sleepy-jack-faq-android"
#elif UNITY_IPHONE
			"http://games.example/sleepy-jack-faq"
#else
			"http://games.example/sleepy-jack-faq" // Not used but avoid compile error
#endif
		);
	}
	
	public static void GoToMarket()
	{
		if (Application.isEditor)
		{
			Application.OpenURL(
#if UNITY_ANDROID
					"http://market.android.com/details?id=com.example.sleepyjack"
#elif UNITY_IPHONE
					"https://itunes.apple.com/us/app/id000000000"
#else
					"https://itunes.apple.com/us/app/id000000000"
#endif					
			);
		}
		else
		{
			Application.OpenURL(
#if UNITY_ANDROID
					"market://details?id=com.example.sleepyjack"
#elif UNITY_IPHONE
					"https://itunes.apple.com/us/app/id000000000"
#else
					"https://itunes.apple.com/us/app/id000000000"
#endif
			);
		}
	}
}

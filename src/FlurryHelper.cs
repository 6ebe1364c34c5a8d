using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The game's own analytics helpers on top of Flurry: parameter keys and shared event shapes.
/// </summary>
public class FlurryHelper : MonoBehaviour
{
	public static class keys
	{
		public const string keyFirstPlay = "FirstPlay";
		public const string keyPaid = "Paid";
		public const string keyDaysSince1stPlay = "DaysSince1stPlay";
		public const string keyDaysSinceLastPlay = "DaysSinceLastPlay";
		public const string keyDifficulty = "Difficulty";
		public const string keyControlSelected = "ControlSelected";
		public const string keyBoxViewed = "BoxViewed";
		public const string keyBoxSelected = "BoxSelected";
		public const string keyLevelSelected = "LevelSelected";
	}

	public static FlurryHelper Inst;

	public bool firstPlay;

	private const string kFirstPlayedDate = "FirstPlayedDate";
	private const string kLastPlayedDate = "LastPlayedDate";

	void Awake()
	{
		Inst = this;
	}

	/// <summary>
	/// Dates are OLE Automation day numbers. A save without a first played date makes this run the
	/// first play, and both dates become today.
	/// </summary>
	IEnumerator Start()
	{
		while (!GamePrefs.sIsLoaded)
		{
			yield return null;
		}
		firstPlay = GamePrefs.Get<int>(kFirstPlayedDate, 0) == 0;
		if (firstPlay)
		{
			GamePrefs.Set<int>(kFirstPlayedDate, Today());
			GamePrefs.Set<int>(kLastPlayedDate, Today());
			GamePrefs.Save();
		}
	}

	// The last played date stays the previous run's while this run reports it, and becomes today
	// when the helper goes at the end of the run.
	void OnDestroy()
	{
		if (Inst == this)
		{
			Inst = null;
			if (GamePrefs.sIsLoaded)
			{
				GamePrefs.Set<int>(kLastPlayedDate, Today());
				GamePrefs.Save();
			}
		}
	}

	private static int Today()
	{
		return (int)DateTime.Today.ToOADate();
	}

	public void FlurryLogFacebookShareEvent(string eventName, string achievementName, bool timed, int response)
	{
		if (Flurry.Inst == null)
		{
			return;
		}
		Dictionary<string, string> parameters = new Dictionary<string, string>();
		parameters.Add(keys.keyFirstPlay, firstPlay.ToString());
		parameters.Add("Achievement", achievementName);
		// A negative response means no dialog answer goes with the event.
		if (response >= 0)
		{
			parameters.Add("Response", response.ToString());
		}
		Flurry.Inst.logEvent(eventName, parameters, timed);
	}
}

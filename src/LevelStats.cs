using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The player's saved progress: stats for every level and world box, and the mech unlock.
/// </summary>
public class LevelStats : MonoBehaviour
{
	public static LevelStats Inst;

	public bool mechUnlocked;

	private const string KEY = "LevelStats";

	private List<SingleLevelStats> mLevels = new List<SingleLevelStats>();
	private List<WorldStats> mBoxes = new List<WorldStats>();

	void Awake()
	{
		Inst = this;
	}

	void OnDestroy()
	{
		if (Inst == this)
		{
			Inst = null;
		}
	}

	/// <summary>
	/// Waits for the preferences, then adds stats for the levels and boxes the save lacks: the
	/// first level is reached and its box unlocked from the start.
	/// </summary>
	IEnumerator Start()
	{
		while (!GamePrefs.sIsLoaded)
		{
			yield return null;
		}
		mLevels = new List<SingleLevelStats>(GamePrefs.Get<SingleLevelStats[]>(KEY + "_levels", new SingleLevelStats[0]));
		mBoxes = new List<WorldStats>(GamePrefs.Get<WorldStats[]>(KEY + "_boxes", new WorldStats[0]));
		mechUnlocked = GamePrefs.Get<bool>(KEY + "_mechUnlocked", mechUnlocked);
		LevelData[] data = LevelDatabase.Inst.data;
		foreach (LevelData level in data)
		{
			if (FindStatsForLevel(level.levelName) == null)
			{
				SingleLevelStats stats = new SingleLevelStats();
				stats.levelName = level.levelName;
				stats.reached = level == data[0];
				mLevels.Add(stats);
			}
			if (FindStatsForBox(level.box) == null)
			{
				WorldStats box = new WorldStats();
				box.boxNum = level.box;
				box.unlockAnimationShown = level.box == data[0].box;
				mBoxes.Add(box);
			}
		}
		UpdateReached();
	}

	public SingleLevelStats FindStatsForLevel(string levelName)
	{
		return mLevels.Find(stats => stats.levelName == levelName);
	}

	public WorldStats FindStatsForBox(int boxNum)
	{
		return mBoxes.Find(stats => stats.boxNum == boxNum);
	}

	public int GetCurrentTotalStars()
	{
		int earned = 0;
		int possible = 0;
		foreach (LevelData level in LevelDatabase.Inst.data)
		{
			SingleLevelStats stats = FindStatsForLevel(level.levelName);
			if (stats != null)
			{
				stats.CountStars(ref earned, ref possible, level);
			}
		}
		return earned;
	}

	/// <summary>
	/// Records a run of a level at the difficulty it was played on, then saves; levels without
	/// stats (the title) record nothing.
	/// </summary>
	public void RecordLevelEnd(string levelName, Difficulty difficulty, bool completed, int zCount, float gameTime, int score)
	{
		SingleLevelStats stats = FindStatsForLevel(levelName);
		if (stats == null)
		{
			return;
		}
		stats.reached = true;
		stats.difficulties[(int)difficulty].Record(completed, zCount, gameTime, score);
		UpdateReached();
		Save();
	}

	public void Save()
	{
		GamePrefs.Set<SingleLevelStats[]>(KEY + "_levels", mLevels.ToArray());
		GamePrefs.Set<WorldStats[]>(KEY + "_boxes", mBoxes.ToArray());
		GamePrefs.Set<bool>(KEY + "_mechUnlocked", mechUnlocked);
		GamePrefs.Save();
	}

	// A level is reached once the level before it is completed, but the first level of a box that
	// needs stars (starsRequired >= 0) once the total stars reach that number.
	private void UpdateReached()
	{
		LevelData[] data = LevelDatabase.Inst.data;
		int totalStars = GetCurrentTotalStars();
		for (int i = 1; i < data.Length; i++)
		{
			int starsRequired = -1;
			if (data[i].box != data[i - 1].box)
			{
				foreach (BoxData box in LevelDatabase.Inst.boxData)
				{
					if (box.number == data[i].box)
					{
						starsRequired = box.starsRequired;
					}
				}
			}
			SingleLevelStats stats = FindStatsForLevel(data[i].levelName);
			if (starsRequired >= 0 ? starsRequired <= totalStars : FindStatsForLevel(data[i - 1].levelName).GetBestStats().completed)
			{
				stats.reached = true;
			}
		}
	}
}

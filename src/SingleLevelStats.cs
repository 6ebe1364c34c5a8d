using System;

/// <summary>
/// Saved progress on one level: whether it has been reached and its stats per difficulty.
/// </summary>
[Serializable]
public class SingleLevelStats
{
	public string levelName;
	public bool reached;
	// One entry per Difficulty, indexed by its value.
	public LevelDifficultyStats[] difficulties = { new LevelDifficultyStats(), new LevelDifficultyStats(), new LevelDifficultyStats() };

	/// <summary>
	/// The best of every difficulty: a star earned at any difficulty counts.
	/// </summary>
	public LevelDifficultyStats GetBestStats()
	{
		LevelDifficultyStats best = new LevelDifficultyStats();
		foreach (LevelDifficultyStats stats in difficulties)
		{
			best.Record(stats.completed, stats.mostZ, stats.bestTime, stats.highestScore);
		}
		return best;
	}

	public void CountStars(ref int earned, ref int possible, LevelData levelData)
	{
		LevelDifficultyStats best = GetBestStats();
		possible += 3;
		earned += (best.HasCompletionStar() ? 1 : 0) + (best.HasZStar(levelData) ? 1 : 0) + (best.HasSpeedStar(levelData) ? 1 : 0);
	}
}

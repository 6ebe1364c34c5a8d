using System;

/// <summary>
/// Saved progress on one level: whether it has been reached and its stats per difficulty.
/// </summary>
[Serializable]
public class SingleLevelStats
{
	public bool reached;

	public LevelDifficultyStats GetBestStats()
	{
		throw new NotImplementedException();
	}

	public void CountStars(ref int earned, ref int possible, LevelData levelData)
	{
		LevelDifficultyStats best = GetBestStats();
		possible += 3;
		earned += (best.HasCompletionStar() ? 1 : 0) + (best.HasZStar(levelData) ? 1 : 0) + (best.HasSpeedStar(levelData) ? 1 : 0);
	}
}

using System;

/// <summary>
/// Saved results of one level at one difficulty; the three stars are judged from them.
/// </summary>
[Serializable]
public class LevelDifficultyStats
{
	public bool completed;
	public int highestScore;
	public int mostZ;
	public float bestTime;

	public bool HasCompletionStar()
	{
		return completed;
	}

	public bool HasZStar(LevelData levelData)
	{
		return completed && mostZ >= levelData.zForStar;
	}

	public bool HasSpeedStar(LevelData levelData)
	{
		return completed && bestTime <= levelData.timeForStar;
	}

	/// <summary>
	/// Keeps the best of a run: any score counts, Zs and time only from a completed run.
	/// </summary>
	public void Record(bool runCompleted, int zCount, float gameTime, int score)
	{
		highestScore = Math.Max(highestScore, score);
		if (runCompleted)
		{
			mostZ = Math.Max(mostZ, zCount);
			bestTime = completed ? Math.Min(bestTime, gameTime) : gameTime;
			completed = true;
		}
	}
}

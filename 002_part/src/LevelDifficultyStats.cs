using System;

/// <summary>
/// Saved results of one level at one difficulty; the three stars are judged from them.
/// </summary>
[Serializable]
public class LevelDifficultyStats
{
	public bool completed;
	public int highestScore;

	public bool HasCompletionStar()
	{
		return completed;
	}

	public bool HasZStar(LevelData levelData)
	{
		throw new NotImplementedException();
	}

	public bool HasSpeedStar(LevelData levelData)
	{
		throw new NotImplementedException();
	}
}

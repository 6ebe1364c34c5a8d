using UnityEngine;

/// <summary>
/// The player's saved progress: stats for every level and world box, and the mech unlock.
/// </summary>
public class LevelStats : MonoBehaviour
{
	public static LevelStats Inst;

	public bool mechUnlocked;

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

	public SingleLevelStats FindStatsForLevel(string levelName)
	{
		throw new System.NotImplementedException();
	}

	public WorldStats FindStatsForBox(int boxNum)
	{
		throw new System.NotImplementedException();
	}

	public int GetCurrentTotalStars()
	{
		throw new System.NotImplementedException();
	}

	public void Save()
	{
		throw new System.NotImplementedException();
	}
}

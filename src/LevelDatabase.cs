using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Every level and world box of the game, looked up by name or box number.
/// </summary>
public class LevelDatabase : MonoBehaviour
{
	public static LevelDatabase Inst;

	public LevelData[] data;
	public BoxData[] boxData;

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

	public LevelData this[string levelName]
	{
		get
		{
			foreach (LevelData level in data)
			{
				if (level.levelName == levelName)
				{
					return level;
				}
			}
			return null;
		}
	}

	public LevelData[] GetLevelsInBox(int boxNum)
	{
		List<LevelData> levels = new List<LevelData>();
		foreach (LevelData level in data)
		{
			if (level.box == boxNum)
			{
				levels.Add(level);
			}
		}
		return levels.ToArray();
	}
}

using System;

/// <summary>
/// One level's entry in the level database.
/// </summary>
[Serializable]
public class LevelData
{
    /// <summary>
    /// Box (world) numbers.
    /// </summary>
    public static class Box
    {
        public const int KikCoop = 5;
    }

    public string levelName;
    public int box;
    public int globalLevelNumber;
    public LevelType type;
    // The Z star needs at least zForStar Zs, the speed star a finish within timeForStar seconds.
    public int zForStar;
    public float timeForStar;
}

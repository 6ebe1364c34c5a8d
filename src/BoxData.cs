using System;

/// <summary>
/// One box (world) in the world select: its number, the stars that unlock it (negative: unlocked
/// by progression) and its layer in the menu animation.
/// </summary>
[Serializable]
public class BoxData
{
    public int number;
    public int starsRequired;
    public string flashLayerName;
}

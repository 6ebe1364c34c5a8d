using System;

/// <summary>
/// Saved state of one world box.
/// </summary>
[Serializable]
public class WorldStats
{
	public int boxNum;
	public bool unlockAnimationShown;
}

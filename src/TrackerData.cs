using System;
using System.Collections.Generic;

/// <summary>
/// A level's (or a loop section's) placement data: its tracks and its length in u.
/// </summary>
[Serializable]
public class TrackerData
{
    public List<Track> Tracks = new List<Track>();
    public float uScale;
}

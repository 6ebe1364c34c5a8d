using System;
using System.Collections.Generic;

/// <summary>
/// One track of a level: its bars, the prefab used by bars that name none, and whether it is off.
/// </summary>
[Serializable]
public class Track
{
    public List<Bar> Bars = new List<Bar>();
    public bool disabled;
    public ParametricTransform parametricPrefab;

    /// <summary>
    /// Drops empty bar slots.
    /// </summary>
    public void EnsureConsistency()
    {
        Bars.RemoveAll(bar => bar == null);
    }
}

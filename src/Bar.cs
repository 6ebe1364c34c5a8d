using System;
using System.Collections.Generic;
using System.Reflection;

/// <summary>
/// One placement in a level track: which prefab, where (u as a fraction of the level length, v as
/// a fraction of a turn with 0.5 at the bottom, radius above the floor), how many in a grid, in
/// which loops, in which combo, and values for the prefab's [PerBar] fields.
/// </summary>
[Serializable]
public class Bar
{
    public ParametricTransform prefab;
    public float u;
    public float v = 0.5f;
    public float uRange;
    public float vRange;
    public float radius;
    public int uCount = 1;
    public int vCount = 1;
    public int minLoop = 1;
    public int maxLoop = int.MaxValue;
    /// <summary>
    /// Bars sharing a comboId form one combo; -1 is none.
    /// </summary>
    public int comboId = -1;
    public int lowSpecOptions;
    public float hidingChance;
    public string[] customFieldNames;
    public SerializablePrimitive[] customFieldValues;

    /// <summary>
    /// At least one sample in each direction.
    /// </summary>
    public void EnsureConsistency()
    {
        if (uCount < 1)
        {
            uCount = 1;
        }
        if (vCount < 1)
        {
            vCount = 1;
        }
    }

    /// <summary>
    /// This bar's value for field, or the prefab's own value when the bar does not set it.
    /// </summary>
    public object GetCustomFieldValue(FieldInfo field, ParametricTransform prefab)
    {
        if (customFieldNames != null && customFieldValues != null)
        {
            for (int i = 0; i < customFieldNames.Length && i < customFieldValues.Length; ++i)
            {
                if (customFieldNames[i] == field.Name)
                {
                    return customFieldValues[i].Get();
                }
            }
        }
        return field.GetValue(prefab);
    }

    /// <summary>
    /// Sorts by u, keeping the list order of bars at the same u.
    /// </summary>
    public static void SortBarList(List<Bar> bars)
    {
        for (int i = 1; i < bars.Count; ++i)
        {
            Bar bar = bars[i];
            int j = i - 1;
            while (j >= 0 && bars[j].u > bar.u)
            {
                bars[j + 1] = bars[j];
                --j;
            }
            bars[j + 1] = bar;
        }
    }
}

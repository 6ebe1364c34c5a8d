using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using UnityEngine;

namespace Example
{
    /// <summary>
    /// Reads levels/&lt;name&gt;.txt into TrackerData. Lines: "uScale N" sets the track length; every
    /// other line is one bar: "&lt;prefab&gt; key=value ...". Keys naming a Bar field (u, v, uRange,
    /// vRange, radius, uCount, vCount, minLoop, maxLoop, comboId, lowSpecOptions, hidingChance) set
    /// it; any other key is a per-bar field of the prefab, its value converted to the field's type
    /// (a prefab name for references).
    /// </summary>
    public static class LevelFile
    {
        public static TrackerData Read(string path, Func<string, GameObject> prefabs)
        {
            var data = new TrackerData();
            var track = new Track();
            data.Tracks.Add(track);
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Split('#')[0].Trim();
                if (line.Length == 0)
                    continue;
                string[] parts = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (parts[0] == "uScale")
                {
                    data.uScale = Parse<float>(parts[1]);
                    continue;
                }
                var bar = new Bar { prefab = prefabs(parts[0]).GetComponent<ParametricTransform>() };
                var names = new List<string>();
                var values = new List<SerializablePrimitive>();
                for (int i = 1; i < parts.Length; i++)
                {
                    string[] kv = parts[i].Split('=', 2);
                    FieldInfo barField = typeof(Bar).GetField(kv[0]);
                    if (barField != null)
                    {
                        barField.SetValue(bar, Convert(kv[1], barField.FieldType, prefabs));
                        continue;
                    }
                    FieldInfo field = bar.prefab.GetType().GetField(kv[0], BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                    if (field == null)
                        throw new FormatException(path + ": " + parts[0] + " has no field " + kv[0]);
                    names.Add(kv[0]);
                    values.Add(new SerializablePrimitive { value = Convert(kv[1], field.FieldType, prefabs) });
                }
                bar.customFieldNames = names.ToArray();
                bar.customFieldValues = values.ToArray();
                track.Bars.Add(bar);
            }
            return data;
        }

        static T Parse<T>(string text)
        {
            return (T)System.Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
        }

        static object Convert(string text, Type type, Func<string, GameObject> prefabs)
        {
            if (type.IsEnum)
                return Enum.Parse(type, text);
            if (type == typeof(GameObject))
                return prefabs(text);
            if (typeof(Component).IsAssignableFrom(type))
                return prefabs(text).GetComponent(type);
            return System.Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }
    }
}

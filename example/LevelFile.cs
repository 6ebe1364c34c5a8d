using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using UnityEngine;

namespace Example
{
    /// <summary>
    /// Reads levels/&lt;name&gt;.txt into TrackerData. Lines: "uScale N" sets the track length; other
    /// header lines "&lt;key&gt; &lt;value&gt;" (box, zForStar, timeForStar, type, starsRequired) are the
    /// level's entry in the level database, jackIntroSoundId and underwater its LevelSettings
    /// (Headers); every other line is one bar: "&lt;prefab&gt; key=value ...". Keys naming a Bar field
    /// (u, v, uRange, vRange, radius, uCount, vCount, minLoop, maxLoop, comboId, lowSpecOptions,
    /// hidingChance) set it unless the prefab has a [PerBar] field of that name (TubeEvent's radius);
    /// any other key is a per-bar field of the prefab, its value converted to the field's type (a
    /// prefab name for references, x,y,z for a Vector3, a level name for a TrackerData).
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
                if (IsHeader(parts))
                {
                    if (parts[0] == "uScale")
                        data.uScale = Parse<float>(parts[1]);
                    continue;
                }
                var bar = new Bar { prefab = prefabs(parts[0]).GetComponent<ParametricTransform>() };
                var names = new List<string>();
                var values = new List<SerializablePrimitive>();
                for (int i = 1; i < parts.Length; i++)
                {
                    string[] kv = parts[i].Split('=', 2);
                    FieldInfo field = bar.prefab.GetType().GetField(kv[0], BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                    FieldInfo barField = typeof(Bar).GetField(kv[0]);
                    if (barField != null && (field == null || !field.IsDefined(typeof(PerBarAttribute))))
                    {
                        barField.SetValue(bar, Convert(kv[1], barField.FieldType, prefabs));
                        continue;
                    }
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

        /// <summary>
        /// The header lines of a level file, by key.
        /// </summary>
        public static Dictionary<string, string> Headers(string path)
        {
            var headers = new Dictionary<string, string>();
            foreach (string raw in File.ReadAllLines(path))
            {
                string[] parts = raw.Split('#')[0].Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (IsHeader(parts))
                    headers[parts[0]] = parts[1];
            }
            return headers;
        }

        static bool IsHeader(string[] parts)
        {
            return parts.Length == 2 && !parts[1].Contains('=');
        }

        public static T Parse<T>(string text)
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
            if (type == typeof(Vector3))
            {
                float[] xyz = Array.ConvertAll(text.Split(','), Parse<float>);
                return new Vector3(xyz[0], xyz[1], xyz[2]);
            }
            if (type == typeof(TrackerData))
                return Read(Scenes.LevelPath(text), prefabs);
            return System.Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }
    }
}

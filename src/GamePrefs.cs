using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

/// <summary>
/// Typed key-value store of the player's preferences and saved data, kept as one JSON object in
/// folder/prefs.json.
/// </summary>
public static class GamePrefs
{
	public static bool sIsLoaded;

	// Set by the host before Load; while null nothing is read or written.
	public static string folder;

	private const string FILE_NAME = "prefs.json";

	private static readonly JsonSerializerOptions sOptions = new JsonSerializerOptions { IncludeFields = true, WriteIndented = true };

	private static Dictionary<string, object> sValues = new Dictionary<string, object>();

	public static void Load()
	{
		sValues = new Dictionary<string, object>();
		if (folder != null && File.Exists(Path.Combine(folder, FILE_NAME)))
		{
			Dictionary<string, JsonElement> saved = JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(Path.Combine(folder, FILE_NAME)));
			foreach (KeyValuePair<string, JsonElement> item in saved)
			{
				sValues[item.Key] = item.Value;
			}
		}
		sIsLoaded = true;
	}

	public static T Get<T>(string key, T defaultValue = default(T))
	{
		object value;
		if (!sValues.TryGetValue(key, out value))
		{
			return defaultValue;
		}
		// A loaded value stays JSON until it is first read, when it takes the type asked for.
		if (value is JsonElement)
		{
			try
			{
				value = ((JsonElement)value).Deserialize<T>(sOptions);
			}
			catch (JsonException)
			{
				return defaultValue;
			}
			sValues[key] = value;
		}
		if (value is T)
		{
			return (T)Copy(value);
		}
		return defaultValue;
	}

	public static void Set<T>(string key, T value)
	{
		sValues[key] = Copy(value);
	}

	public static void Save()
	{
		if (folder != null)
		{
			Directory.CreateDirectory(folder);
			File.WriteAllText(Path.Combine(folder, FILE_NAME), JsonSerializer.Serialize(sValues, sOptions));
		}
	}

	// Stored data is copied in and out so callers never share it with the store.
	private static object Copy(object value)
	{
		IStorable storable = value as IStorable;
		if (storable != null)
		{
			return storable.Clone();
		}
		Array array = value as Array;
		if (array != null)
		{
			Array copy = (Array)array.Clone();
			for (int i = 0; i < copy.Length; i++)
			{
				copy.SetValue(Copy(copy.GetValue(i)), i);
			}
			return copy;
		}
		return value;
	}
}

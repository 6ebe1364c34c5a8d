using System;
using System.Collections.Generic;

/// <summary>
/// Typed key-value store of the player's preferences and saved data.
/// </summary>
public static class GamePrefs
{
	public static bool sIsLoaded;

	private static Dictionary<string, object> sValues = new Dictionary<string, object>();

	public static T Get<T>(string key, T defaultValue = default(T))
	{
		object value;
		if (sValues.TryGetValue(key, out value) && value is T)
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
		throw new NotImplementedException();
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

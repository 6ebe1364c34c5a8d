using System.Collections.Generic;

/// <summary>
/// Zips a list of keys and a list of values into a dictionary through converters.
/// </summary>
public static class DictionarySewingMachine
{
    /// <summary>
    /// Pairs keys[i] with values[i] up to the shorter list, skipping keys that convert to null;
    /// null when no pair is left.
    /// </summary>
    public static Dictionary<K, V> Sew<K, V, KIn, VIn>(KIn[] keys, VIn[] values, CustomTypeConverter<K, KIn> keyConverter, CustomTypeConverter<V, VIn> valueConverter)
    {
        if (keys == null || values == null)
        {
            return null;
        }
        Dictionary<K, V> result = null;
        int count = keys.Length < values.Length ? keys.Length : values.Length;
        for (int i = 0; i < count; ++i)
        {
            K key = keyConverter(keys[i]);
            if (key == null)
            {
                continue;
            }
            if (result == null)
            {
                result = new Dictionary<K, V>();
            }
            result[key] = valueConverter(values[i]);
        }
        return result;
    }
}

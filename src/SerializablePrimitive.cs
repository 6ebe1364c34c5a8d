using System;

/// <summary>
/// One value of a bar's custom field (a number, bool, string or object reference).
/// </summary>
[Serializable]
public class SerializablePrimitive
{
    public object value;

    public object Get()
    {
        return value;
    }
}

using System;

/// <summary>
/// Marks a field of a placed prefab that a level bar may set (through its custom fields).
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public class PerBarAttribute : Attribute
{
}

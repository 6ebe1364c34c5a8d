using System;

/// <summary>
/// A value that may be unset; HasValue can be cleared in place, unlike Nullable.
/// </summary>
[Serializable]
public struct Optional<T> where T : struct
{
	public bool HasValue;
	public T Value;

	public static implicit operator Optional<T>(T? value)
	{
		Optional<T> optional;
		optional.HasValue = value.HasValue;
		optional.Value = value.GetValueOrDefault();
		return optional;
	}
}

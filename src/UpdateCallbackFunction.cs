/// <summary>
/// Parameterless delegate with no return value.
/// </summary>
public delegate void UpdateCallbackFunction();

/// <summary>
/// The game's callback types.
/// </summary>
public static class Delegates
{
    public delegate void Action();
    public delegate void Action<T>(T arg);
    public delegate void Action<T1, T2>(T1 arg1, T2 arg2);
}

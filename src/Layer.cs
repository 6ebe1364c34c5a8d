/// <summary>
/// Render layer numbers.
/// </summary>
public static class Layer
{
    public const int Default = 0;
    public const int Menu = 8;
}

/// <summary>
/// Render layer numbers.
/// </summary>
public enum Layer
{
    Default = 0,
    Menu = 8
}

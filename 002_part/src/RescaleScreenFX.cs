using UnityEngine;

/// <summary>
/// Scales its object to the screen size, keeping it anchored at a screen edge or centre.
/// </summary>
public class RescaleScreenFX : MonoBehaviour
{
    public enum XAnchor
    {
        Center
    }

    public enum YAnchor
    {
        Top
    }

    public XAnchor xAnchor;
    public YAnchor yAnchor;
}

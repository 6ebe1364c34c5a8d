using UnityEngine;

/// <summary>
/// The dimmed screenshot backdrop behind menus, shown while anyone holds a reference to it.
/// </summary>
public class VignetteFX : MonoBehaviour
{
    public static int RefCount;
    public static bool IsShowingEffects;

    public static void Enable(bool enable)
    {
        if (enable)
        {
            ++RefCount;
            IsShowingEffects = true;
        }
        else if (RefCount > 0)
        {
            --RefCount;
            if (RefCount == 0)
            {
                IsShowingEffects = false;
            }
        }
    }

    public static void RedrawScreenshot()
    {
        throw new System.NotImplementedException();
    }
}

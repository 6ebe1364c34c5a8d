using UnityEngine;

/// <summary>
/// The dimmed screenshot backdrop behind menus, shown while anyone holds a reference to it;
/// ScreenshotFrame is the frame its screenshot was taken.
/// </summary>
public class VignetteFX : MonoBehaviour
{
    public static int RefCount;
    public static bool IsShowingEffects;
    public static int ScreenshotFrame;

    public static void Enable(bool enable)
    {
        if (enable)
        {
            if (++RefCount == 1)
            {
                RedrawScreenshot();
            }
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

    /// <summary>
    /// Takes the backdrop's screenshot again, so it shows the menus now open.
    /// </summary>
    public static void RedrawScreenshot()
    {
        ScreenshotFrame = Time.frameCount;
    }
}

using UnityEngine;

/// <summary>
/// Ends the application; yielded by a sequence, which then waits one frame.
/// </summary>
public class QuitGame
{
    public static CoroutineHandle Terminate()
    {
        Debug.Log("QuitGame: quitting");
        Application.Quit();
        return null;
    }
}

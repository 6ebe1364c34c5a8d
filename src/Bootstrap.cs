using UnityEngine;

/// <summary>
/// The Bootstrap scene's start: once its kept-alive managers and singletons are up, the title
/// follows.
/// </summary>
public class Bootstrap : MonoBehaviour
{
    void Start()
    {
        LevelLoader.Inst.LoadLevel("Title");
    }
}

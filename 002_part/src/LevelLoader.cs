using UnityEngine;

/// <summary>
/// Loads levels and knows which one is current.
/// </summary>
public class LevelLoader : MonoBehaviour
{
    public static LevelLoader Inst;

    public string currentLevel;

    void Awake()
    {
        Inst = this;
    }
}

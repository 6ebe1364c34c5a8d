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
        if (Application.loadedLevelName != null)
        {
            currentLevel = Application.loadedLevelName;
        }
    }

    public void LoadLevel(string levelName)
    {
        currentLevel = levelName;
        Application.LoadLevel(levelName);
    }
}

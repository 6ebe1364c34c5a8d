using UnityEngine;

/// <summary>
/// Per-level settings placed in each level scene.
/// </summary>
public class LevelSettings : MonoBehaviour
{
    public static LevelSettings Inst;

    /// <summary>
    /// Sound id of Jack's voice line when the level starts.
    /// </summary>
    public string jackIntroSoundId;
    public bool underwater;

    void Awake()
    {
        Inst = this;
    }
}

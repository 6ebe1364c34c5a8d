using UnityEngine;

/// <summary>
/// The player's chosen difficulty, controls and graphics setting.
/// </summary>
public class Options : MonoBehaviour
{
    public static Options Inst;

    public Difficulty difficulty;
    public ControlScheme controlScheme;
    public GraphicSetting graphicSetting;

    void Awake()
    {
        Inst = this;
    }
}

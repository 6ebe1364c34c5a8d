using UnityEngine;

/// <summary>
/// The ink splashes on the screen from the squid's ink shots.
/// </summary>
public class InkSplashFX : MonoBehaviour
{
    public static InkSplashFX Inst;

    void Awake()
    {
        Inst = this;
    }

    public void Clear()
    {
        throw new System.NotImplementedException();
    }
}

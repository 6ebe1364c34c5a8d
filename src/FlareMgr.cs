using UnityEngine;

/// <summary>
/// Turns the screen flares on and off, fading over the given seconds (state only).
/// </summary>
public class FlareMgr : MonoBehaviour
{
    public static FlareMgr Inst;

    private bool mEnabled = true;
    private float mFadeTime;

    void Awake()
    {
        Inst = this;
    }

    public void Enable(bool enable, float fadeTime = 0f)
    {
        mEnabled = enable;
        mFadeTime = fadeTime;
    }
}

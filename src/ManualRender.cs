using UnityEngine;

/// <summary>
/// Renders a transform's children by hand while started; kept as state only (no drawing).
/// </summary>
public class ManualRender
{
    private Transform mTarget;
    private bool mRunning;
    private bool mPaused;
    private bool mDisabled;

    public void Start(Transform target)
    {
        mTarget = target;
        mRunning = true;
    }

    public void Stop()
    {
        mRunning = false;
        mTarget = null;
    }

    public void Pause(bool pause)
    {
        mPaused = pause;
    }

    public void Disable(bool disable)
    {
        mDisabled = disable;
    }
}

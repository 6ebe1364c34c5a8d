using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// The effect shown when an enemy makes its entrance: the target's visible renderers blink for a
/// short while in real time.
/// </summary>
public class EnemyIntroFX : MonoBehaviour
{
    public Transform target;
    public float duration = 0.6f;
    public float flashInterval = 0.1f;

    private Transform mDefaultTarget;
    private List<Renderer> mRenderers = new List<Renderer>();

    public void Initialize(bool firstTime)
    {
        if (firstTime)
        {
            mDefaultTarget = target != null ? target : transform;
        }
        target = mDefaultTarget;
        ShowAll();
    }

    public void Uninitialize()
    {
        ShowAll();
    }

    /// <summary>
    /// Takes the target's renderers at once, since a temporary target may be gone a frame later.
    /// </summary>
    public IEnumerator DoIntro()
    {
        ShowAll();
        foreach (Renderer renderer in target.GetComponentsInChildren<Renderer>())
        {
            if (renderer.enabled)
            {
                mRenderers.Add(renderer);
            }
        }
        float time = 0f;
        while (time < duration)
        {
            bool visible = ((int)(time / flashInterval) & 1) == 1;
            for (int i = 0; i < mRenderers.Count; i++)
            {
                if (mRenderers[i] != null)
                {
                    mRenderers[i].enabled = visible;
                }
            }
            yield return null;
            time += UpdateMgr.Inst.unscaledCappedDeltaTime;
        }
        ShowAll();
    }

    private void ShowAll()
    {
        for (int i = 0; i < mRenderers.Count; i++)
        {
            if (mRenderers[i] != null)
            {
                mRenderers[i].enabled = true;
            }
        }
        mRenderers.Clear();
    }
}

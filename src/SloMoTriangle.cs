/*
 * A trigger that, once touched by Jack, runs a timed effect driven from Jack's postUpdate event
 * rather than from UpdateMgr. OnCollision creates the DoTransitionIn enumerator and subscribes
 * OnActivate, which advances it once per event and unsubscribes when it ends. During the effect
 * the triangle glows with a cycling color and grows from its initial scale to maxScale over
 * lingerTime. It is also held just ahead of Jack on the spline, then unspawns. OnSleep
 * unsubscribes and restores scale if the effect was cut short.
 */
using UnityEngine;
using System.Collections;

[RequireComponent(typeof(CollisionBody))]
public class SloMoTriangle : ParametricTransform
{
    public float maxScale = 2f;
    public float lingerTime = 1f;

    private bool mTriggered;

    private IEnumerator mTask;

    private Transform mRoot;
    private Vector3 mInitialScale;

    private Material mMatOrig;
    private Material mMatGlowing;
    private Material mMatCurrent;
    private Renderer mRenderer;

    public bool Triggered { get { return mTriggered; } }

    protected override void OnWake(bool firstTime)
    {
        if (firstTime)
        {
            mRoot = transform;

            CollisionBody.SetupCallbacks(this, OnCollision, null);

            mInitialScale = mRoot.localScale;

            mRenderer = GetComponentInChildren<MeshRenderer>();
            mMatOrig = mRenderer.sharedMaterial;
            // A per-instance copy, so animating its color affects only this triangle.
            mMatGlowing = new Material(mMatOrig);
            mMatCurrent = mMatOrig;
        }

        if (mMatCurrent != mMatOrig)
        {
            mMatCurrent = mMatOrig;
            mRenderer.sharedMaterial = mMatCurrent;
        }

        // Cleared each wake so a reused triangle can trigger again.
        mTriggered = false;
    }

    protected override void OnSleep()
    {
        // mTask is non-null only while the effect is running, so this undoes the subscription made
        // in OnCollision.
        if (mTask != null)
        {
            Jack.Inst.postUpdate -= OnActivate;
            mTask = null;

            mRoot.localScale = mInitialScale;
        }
    }

    private void OnCollision(CollisionBody other, CollisionBody self)
    {
        if (other.userData == Jack.Inst && mTriggered == false)
        {
            mTriggered = true;
            
            mTask = DoTransitionIn();
            Jack.Inst.postUpdate += OnActivate;
        }
    }

    private void OnActivate()
    {
        if (mTask.MoveNext() == false)
        {
            Jack.Inst.postUpdate -= OnActivate;
            mTask = null;
        }       
    }

    private IEnumerator DoTransitionIn()
    {
        StartManualRender();
        DisablePlacementStreamDespawn();

        Jukebox.Inst.PlaySFX("Ring0", 1.0f);

        if (mMatCurrent != mMatGlowing)
        {
            mMatCurrent = mMatGlowing;
            mRenderer.sharedMaterial = mMatCurrent;
        }

        float duration = lingerTime;

        for (float t = 0f; t < duration; t += UpdateMgr.Inst.deltaTime)
        {
            // Three sine waves a third of a cycle apart, each in 0.25 to 1.25, cycle the hue at 4
            // radians per second.
            mMatGlowing.color = new Color(Mathf.Sin(t * 4f) * 0.5f + 0.75f, Mathf.Sin(t * 4f + CurveUtil.TWO_PI_OVER_3) * 0.5f + 0.75f, Mathf.Sin(t * 4f + 2f * CurveUtil.TWO_PI_OVER_3) * 0.5f  + 0.75f);
            // Linear from 1 to maxScale; with the defaults, halfway through lingerTime the scale
            // is 1.5.
            float s = Mathf.Lerp(1f, maxScale, t / duration);

            mRoot.localScale = mInitialScale * s;

            // Snaps to Jack's coordinates, then sets u one unit ahead so the triangle stays just
            // in front of him.
            coords = Jack.Inst.ParametricTransform.coords;
            u += 1f;

            ApplyToTransform();

            yield return null;
        }
        
        StopManualRender();
        SpawnMgr.Inst.Unspawn(this);

        yield break;
    }
}

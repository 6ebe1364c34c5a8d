/*
 * Collectible rings sit on the spline, either alone or in chains that share a ComboCounter. When
 * Jack's collision body hits a ring, OnCollision marks it triggered, adds score and hands the
 * DoTransitionIn enumerator to OnActivate. Jack's postUpdate then steps it once per frame until
 * the ring unspawns itself. Hitting the ring that completes the combo starts a delayed shield and
 * sleep stream. A ring that returns to the pool untriggered voids the combo and animates away the
 * combo displays of the rings after it, while special combo rings listen on postCollisionUpdate
 * and start their particles once LastComboIndexLeft reports true.
 */
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(CollisionBody))]
public class DashRing : ParametricTransform
{
    public float maxScale = 2.0f;
    public float lingerTime = 1.0f;
    public float sleepStreamDuration = 10.0f;
    public Transform shieldPrefab;
    public Transform comboDisplay;
    public bool isSpecial;

    /// <summary>
    /// Spawns count rings that share one new ComboCounter, stepping u by spacing, with the last
    /// ring taken from tailPrefab. count is raised to at least 2, and the radius is read once at
    /// the starting u. For example, u = 10, count 7 and spacing 2 put rings at u = 10, 12 … 22 with
    /// comboIndex 0 to 6, and the tail sits at 22.
    /// </summary>
    public static ComboCounter PlaceChainAt(DashRing tailPrefab, DashRing prefab, float u, float v, int count = 7, float spacing = 2.0f)
    {
        if (count < 2)
        {
            count = 2;
        }

        ComboCounter comboCounter = new ComboCounter();
        comboCounter.comboTotal = count;

        ParametricCoords coords = new ParametricCoords(u, v, Jack.Inst.spline.GetRadiusAt(u));

        for (int ii = 0; ii < count; ++ii)
        {
            bool tail = (ii == (count - 1));

            DashRing ring = SpawnMgr.Inst.Spawn<DashRing>(tail ? tailPrefab : prefab, Jack.Inst.spline, coords, 0.0f, 0.0f, 0.0f,
                comboCounter, ii, 0, 0.0f, null);
            ring.AutoDespawnAtDistance(-1.0f);

            coords.u += spacing;
        }

        return comboCounter;
    }

    public bool Triggered
    {
        get { return mTriggered; }
    }

    /// <summary>
    /// The emit flag stops a second emit; it stays set until OnSleep clears it, so repeated calls
    /// in between do nothing.
    /// </summary>
    public void ShowSpecialEffects()
    {
        if (mEmitter != null && !mEmitter.emit)
        {
            mEmitter.Emit();
            mEmitter.emit = true;
        }
    }

    //##########################################################################

    bool mTriggered;
    /// <summary>
    /// Non-null while OnActivate is stepping DoTransitionIn; OnSleep uses it to know it must
    /// unsubscribe and restore the scale.
    /// </summary>
    IEnumerator mTask;
    Transform mRoot;
    Vector3 mInitialScale;
    Vector3 mInitialComboDisplayPos;
    Material mMatOrig;
    /// <summary>
    /// A per-instance copy of the shared material, so the colour cycling in DoTransitionIn changes
    /// only this ring.
    /// </summary>
    Material mMatGlowing;
    Material mMatCurrent;
    Renderer mRenderer;
    ParticleEmitter mEmitter;

    //##########################################################################
    #region Pooling
    protected override void OnWake(bool firstTime)
    {
        // Caching and the collision hookup happen on the first wake only; later wakes reuse them.
        if (firstTime)
        {
            mRoot = transform;

            CollisionBody.SetupCallbacks(this, new CollisionCallback(OnCollision), null);

            mInitialScale = mRoot.localScale;

            mRenderer = GetComponentInChildren<MeshRenderer>();

            mMatOrig = mRenderer.sharedMaterial;
            mMatGlowing = new Material(mMatOrig);
            mMatCurrent = mMatOrig;

            if (isSpecial)
            {
                mEmitter = GetComponentInChildren<ParticleEmitter>();
            }
            
            if (comboDisplay != null) mInitialComboDisplayPos = comboDisplay.localPosition;
        }
        else if (comboDisplay != null)
        {
            // HideComboDisplay moves the display away, so a reused ring puts it back at its cached
            // position.
            comboDisplay.localPosition = mInitialComboDisplayPos;
        }

        // Restores the shared material in case the previous life left the glowing copy on.
        if (mMatCurrent != mMatOrig)
        {
            mMatCurrent = mMatOrig;
            mRenderer.sharedMaterial = mMatCurrent;
        }

        mTriggered = false;

        // OnCheckSpecial removes itself once it fires, so each wake has to subscribe again.
        if (IsPartOfCombo() && isSpecial)
        {
            UpdateMgr.Inst.postCollisionUpdate += OnCheckSpecial;
        }
    }
    protected override void OnSleep()
    {
        if (!mTriggered)
        {
            // this means it didn't activate
            if (comboCounter != null && !comboCounter.IsComplete(comboIndex))
            {
                // deny combo
                comboCounter.comboMask = -1;

                // all display off
                if (comboCounter != null)
                {
                    // Only the rings after this one along nextInCombo get the hide sequence, each
                    // one run on that ring.
                    for (ParametricTransform pt = nextInCombo; pt != null; pt = pt.nextInCombo)
                    {
                        DashRing r = pt as DashRing;
                        if (r != null && r.comboDisplay != null)
                        {
                            UpdateMgr.Inst.StartSequence(r, r.HideComboDisplay());
                        }
                    }
                }
            }
        }

        // An unfinished transition stops being stepped, and its grown scale is undone before the
        // ring is reused.
        if (mTask != null)
        {
            Jack.Inst.postUpdate -= OnActivate;

            mTask = null;
            mRoot.localScale = mInitialScale;
        }

        if (IsPartOfCombo() && isSpecial)
        {
            UpdateMgr.Inst.postCollisionUpdate -= OnCheckSpecial;
        }

        if (mEmitter != null && mEmitter.emit)
        {
            mEmitter.ClearParticles();
            mEmitter.emit = false;
        }
    }
    #endregion
    //##########################################################################
    void OnCheckSpecial()
    {
        // Runs after collisions each frame and unsubscribes once it fires, so the effect starts
        // only once per wake.
        if (LastComboIndexLeft())
        {
            ShowSpecialEffects();
            UpdateMgr.Inst.postCollisionUpdate -= OnCheckSpecial;
        }
    }

    //##########################################################################

    static int ringSoundIndex = 0;
    static float lastRingSoundTime = 0.0f;

    void OnCollision(CollisionBody other, CollisionBody self)
    {
        // Only Jack's body counts, and mTriggered makes a ring react a single time per wake.
        if (other.userData == Jack.Inst && !mTriggered)
        {
            mTriggered = true;

            if (!TutorialUI.Inst.MessageShowing)
            {
                HudUI.Inst.extraScore += 100;
            }

            // The enumerator is not run here; OnActivate advances it once per Jack postUpdate.
            mTask = DoTransitionIn();
            Jack.Inst.postUpdate += OnActivate;

            if (CompleteThisComboIndex())
            {
                UpdateMgr.Inst.StartSequence(null, DoSleepStream());
            }
        }
    }

    /// <summary>
    /// All waits count UpdateMgr.deltaTime. The shield and stream begin after 0.5 s, the shield
    /// gets sleepStreamDuration, and the stream is switched off after that same duration.
    /// </summary>
    IEnumerator DoSleepStream()
    {
        for (float t = 0.0f; t < 0.5f; )
        {
            yield return null;
            t += UpdateMgr.Inst.deltaTime;
        }

        Jack.Inst.GetShield(shieldPrefab, sleepStreamDuration);

        Jack.Inst.EnableSleepStream(true);
        for (float t = 0.0f; t < sleepStreamDuration; )
        {
            yield return null;
            t += UpdateMgr.Inst.deltaTime;
        }
        Jack.Inst.EnableSleepStream(false);
    }

    /// <summary>
    /// Slides the display along the tube's out normal, captured once at the start, at 20 units per
    /// second for one second (about 20 units), then deactivates it. Each step uses the previous
    /// frame's delta time.
    /// </summary>
    IEnumerator HideComboDisplay()
    {
        float deltaTime = UpdateMgr.Inst.deltaTime;
        Vector3 outNormal = GetCurrentTubeOutNormal();

        float t = 0.0f;
        do
        {
            comboDisplay.position += outNormal * deltaTime * 20.0f;

            yield return null;

            deltaTime = UpdateMgr.Inst.deltaTime;
            t += deltaTime;
        } while (t < 1.0f);

        comboDisplay.gameObject.active = false;
    }

    //##########################################################################

    void OnActivate()
    {
        // MoveNext returning false means the sequence reached its end, so the handler removes
        // itself.
        if (!mTask.MoveNext())
        {
            // done, disable
            Jack.Inst.postUpdate -= OnActivate;
            mTask = null;
        }
    }

    IEnumerator DoTransitionIn()
    {
        DisablePlacementStreamDespawn();

        //plays a sound effect

        int soundIndex;
        // ringSoundIndex and lastRingSoundTime are static and shared by all rings. Rings with
        // comboIndex 0 climb Ring0 to Ring6 and wrap while hits come within 0.8 s of each other,
        // and a longer gap restarts at Ring0. Combo rings use comboIndex modulo 7, so index 9
        // plays Ring2.
        if (comboIndex == 0)
        {
            if ((UpdateMgr.Inst.time - lastRingSoundTime) > 0.8f)
            {
                ringSoundIndex = 0;
            }
            soundIndex = ringSoundIndex;
            ++ringSoundIndex;
            if (ringSoundIndex == 7)
            {
                ringSoundIndex = 0;
            }
        }
        else
        {
            soundIndex = comboIndex;
            while (soundIndex >= 7)
            {
                soundIndex -= 7;
            }
        }
        Jukebox.Inst.PlaySFX("Ring" + soundIndex, 1.0f);
        lastRingSoundTime = UpdateMgr.Inst.time;

        //highlight
        if (mMatCurrent != mMatGlowing)
        {
            mMatCurrent = mMatGlowing;
            mRenderer.sharedMaterial = mMatCurrent;
        }

        float duration = lingerTime;
        float sleepStreamTimeLeft = 0.25f;
        for (float t = 0.0f; t < duration; )
        {
            // Three sine waves 120 degrees apart at 4 radians per second cycle the hue, each
            // mapped into 0.25..1.25.
            mMatGlowing.color = new Color(
                Mathf.Sin(t * 4.0f) * 0.5f + 0.75f,
                Mathf.Sin(t * 4.0f + CurveUtil.TWO_PI_OVER_3) * 0.5f + 0.75f,
                Mathf.Sin(t * 4.0f + Mathf.PI * 4.0f / 3.0f) * 0.5f + 0.75f);

            // grow
            float scale = Mathf.Lerp(1.0f, maxScale, t / duration);
            // The scale lerps from 1 to maxScale over lingerTime; for example, maxScale 2 at half
            // the time gives 1.5.
            mRoot.localScale = mInitialScale * scale;

            // ride with jack
            coords = Jack.Inst.ParametricTransform.coords;
            // Copying Jack's coords and adding one to u keeps the ring one unit ahead of him while
            // it rides along.
            ++u;
            ApplyToTransform();

            yield return null;

            // In the sleep stream the growth ends early, after 0.25 s of stream time.
            if (Jack.Inst.InSleepStream)
            {
                sleepStreamTimeLeft -= UpdateMgr.Inst.deltaTime;
                if (sleepStreamTimeLeft < 0.0f)
                {
                    break;
                }
            }

            t += UpdateMgr.Inst.deltaTime;
        }

        // a little trailing linger after main shoot so the user can see it for a little bit
        for (float t = 0.0f; t < 0.25f; )
        {
            yield return null;
            t += UpdateMgr.Inst.deltaTime;
        }

        // auto turn off
        SpawnMgr.Inst.Unspawn(this);
    }
}

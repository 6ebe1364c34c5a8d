/*
 * Places a game object on a DynamicTubePath in tube coordinates: u is distance along the path, v a
 * fraction of a turn around it, and r the distance from the centerline. Setting u, v, r, coords or
 * spline only raises dirty flags; CacheIfDirty recomputes world position and rotation when a
 * getter next needs them, and ApplyToTransform writes them to the target. Objects are pooled:
 * OnPreAllocated, Create, Sleep and WakeUp switch the whole child hierarchy on and off and hook or
 * unhook despawn checks, combo requirements, manual rendering and sleep and wake events. The
 * coroutines animate an object into place by adding temporary offsets to its coordinates or scale
 * each frame.
 */
using System;
using System.Collections;
using UnityEngine;

public class ParametricTransform : MonoBehaviour
{
    [NonSerialized]
    public bool applyToRotation = true;

    public bool useManualRender;

    [NonSerialized]
    public Transform target;
    [NonSerialized]
    public float uRange;
    [NonSerialized]
    public float vRange;
    [NonSerialized]
    public float rTracker;

    [NonSerialized]
    public ComboCounter comboCounter;
    [NonSerialized]
    public int comboIndex;
    [NonSerialized]
    public ParametricTransform nextInCombo;

    /// <summary>
    /// True while pooled and inactive; IsAlive is its inverse.
    /// </summary>
    [NonSerialized]
    internal bool sleeping = true;

    private ParametricCoords mCoords;

    private Vector3 mOffsetAtCurrentUV;
    private Vector3 mOffsetAtCurrentUVR;
    private Vector3 mCurrentSplineCenter;
    private Vector3 mCurrentSplineDeriv;
    private Vector3 mCurrentWorldPos;
    private Quaternion mCurrentWorldRotation;
    private float mCurrentSplineRadius;
    private float mCurrentSplineInvRadius;

    /// <summary>
    /// Tracks which coordinates changed since the last cache; a v change alone skips re-sampling
    /// the centerline and the radius.
    /// </summary>
    private bool mUDirty, mVDirty, mRDirty;

    private DynamicTubePath mSpline;

    private float mAutoDespawnDistance = -1;

    /// <summary>
    /// Every GameObject in this object's hierarchy, its own included, so Sleep and WakeUp switch
    /// them together.
    /// </summary>
    [NonSerialized]
    GameObject[] mJoints;

    /// <summary>
    /// Manual renderer used to avoid rendering child objects that are outside of the viewing frustum but
    /// within the viewing sphere. Most notably, this is used to avoid rendering standmeshes that are
    /// behind the player's head (or behind somewhere else that's bouncing around).
    /// </summary>
    protected ManualRender mManual;
    /// <summary>
    /// Nesting count for StartManualRender and StopManualRender; only moving from 0 to 1 or from 1
    /// to 0 starts or stops the renderer.
    /// </summary>
    private int mManualRenderCount;
    [NonSerialized]
    internal ParametricTransform next;

    [NonSerialized]
    internal int sleepCount;

    [NonSerialized]
    internal PlacementStream stream;
    [NonSerialized]
    internal object streamToken;

    void Awake()
    {
        target = transform;

        mUDirty = true;
        mVDirty = true;
        mRDirty = true;

        // GetComponentsInChildren also returns this object's own transform, so the root is toggled
        // along with its children.
        Transform[] ts = GetComponentsInChildren<Transform>();
        mJoints = new GameObject[ts.Length];
        for (int i = 0; i < ts.Length; ++i)
        {
            mJoints[i] = ts[i].gameObject;
        }
    }

    void Start()
    {
        // Objects given no path by the time Start runs use the scene's primary path.
        if (spline == null && SceneMgr.Inst != null)
        {
            spline = SceneMgr.Inst.primarySpline;
        }
    }

    public ParametricCoords coords
    {
        get { return mCoords; }
        set
        {
            mCoords = value;
            mUDirty = true;
            mVDirty = true;
            mRDirty = true;
        }
    }

    public DynamicTubePath spline
    {
        get { return mSpline; }
        set
        {
            // Reassigning the same path leaves the cache valid.
            if (mSpline != value)
            {
                mSpline = value;
                CacheSpline();
            }
        }
    }

    public float u
    {
        get { return mCoords.u; }
        set
        {
            mCoords.u = value;
            mUDirty = true;
        }
    }

    public float v
    {
        get { return mCoords.v; }
        set
        {
            mCoords.v = value;
            mVDirty = true;
        }
    }

    public float r
    {
        get { return mCoords.r; }
        set
        {
            mCoords.r = value;
            mRDirty = true;
        }
    }

    private void CacheSpline()
    {
        mUDirty = true;
        mVDirty = true;
        mRDirty = true;
    }

    /// <summary>
    /// Recomputes in dependency order: centerline point and tangent when u changed, the rotated
    /// wall offset when u or v changed, and the radius only when u changed, since rotating around
    /// the tangent keeps the offset's length.
    /// </summary>
    private void CacheIfDirty()
    {
        if (mUDirty || mVDirty || mRDirty)
        {
            if (mUDirty || mVDirty)
            {
                if (mUDirty)
                {
                    mSpline.GetPositionAndDerivAt(u, out mCurrentSplineCenter, out mCurrentSplineDeriv);
                }
                mOffsetAtCurrentUV = mSpline.GetOffsetAt(u, v);
                if (mUDirty)
                {
                    mCurrentSplineRadius = mOffsetAtCurrentUV.magnitude;
                    mCurrentSplineInvRadius = 1.0f / mCurrentSplineRadius;
                }
            }

            // r is kept at least 0.005 from zero so the up vector below never collapses; r = 0
            // becomes -0.005.
            float r_val = r;
            if (MathUtil.Abs(r_val) < 0.005f)
            {
                r_val = r_val > 0 ? 0.005f : -0.005f;
            }

            // Scales the wall offset to length r: with a tube radius of 4.4 and r = 2.2 the object
            // sits halfway between centerline and wall.
            mOffsetAtCurrentUVR = mOffsetAtCurrentUV * (r_val * mCurrentSplineInvRadius);
            mCurrentWorldPos = mCurrentSplineCenter + mOffsetAtCurrentUVR;
            // The up vector equals the offset times -r squared over the radius, so it points
            // toward the centerline for either sign of r, while forward follows the path tangent.
            mCurrentWorldRotation = Quaternion.LookRotation(mCurrentSplineDeriv, mOffsetAtCurrentUVR * -r_val);

            mUDirty = false;
            mVDirty = false;
            mRDirty = false;
        }
    }

    public void ApplyToTransform()
    {
        Vector3 pos;
        Quaternion rot;
        GetWorldPositionAndRotation(out pos, out rot);
        target.localPosition = pos;
        if (applyToRotation)
            target.localRotation = rot;
    }

    public void ApplyToTransformPositionOnly()
    {
        target.localPosition = GetWorldPosition();
    }

    public void ApplyToTransformRotationOnly()
    {
        target.localRotation = GetWorldRotation();
    }

    /// <summary>
    /// Puts the object on the tube's wall at its current u.
    /// </summary>
    public void SnapToGround()
    {
        r = GetCurrentTubeRadius();
    }

    /// <summary>
    /// A negative distance takes the magnitude of the SpawnConfig's despawnDist, or 5 without one;
    /// each call adds CheckForDespawn to the post-collision update.
    /// </summary>
    public void AutoDespawnAtDistance(float distance = -1)
    {
        if (distance < 0)
        {
            SpawnConfig sc = GetComponent<SpawnConfig>();
            if (sc == null)
            {
                mAutoDespawnDistance = 5; // arbitrary
            }
            else
            {
                mAutoDespawnDistance = Mathf.Abs(sc.despawnDist);
            }
        }
        else
        {
            mAutoDespawnDistance = distance;
        }
        UpdateMgr.Inst.postCollisionUpdate += CheckForDespawn;
    }

    public void DisableAutoDespawnAtDistance()
    {
        UpdateMgr.Inst.postCollisionUpdate -= CheckForDespawn;
    }

    /// <summary>
    /// Tells the placement stream the object left on its own and clears the token, so a second call
    /// does nothing.
    /// </summary>
    public void DisablePlacementStreamDespawn()
    {
        if (streamToken != null)
        {
            stream.OnManuallyUnspawned(streamToken);
            streamToken = null;
        }
    }

    /// <summary>
    /// Unspawns once this object is more than mAutoDespawnDistance behind Jack along u (Jack at 100
    /// with distance 5 removes anything below 95), and at once if it is on a different path from
    /// Jack.
    /// </summary>
    private void CheckForDespawn()
    {
        if (mSpline == Jack.Inst.spline)
        {
            if (mCoords.u < Jack.Inst.ParametricTransform.mCoords.u - mAutoDespawnDistance)
            {
                SpawnMgr.Inst.Unspawn(this);
            }
        }
        else
        {
            SpawnMgr.Inst.Unspawn(this);
        }
    }

    public bool IsPartOfCombo()
    {
        return comboCounter != null;
    }

    /// <summary>
    /// Marks this object's slot done and returns whether the whole combo is now complete; false
    /// when not in a combo.
    /// </summary>
    public bool CompleteThisComboIndex()
    {
        if (comboCounter != null)
        {
            comboCounter.SetComplete(comboIndex);
            return comboCounter.IsComplete();
        }
        return false;
    }

    public bool ThisComboIndexComplete()
    {
        return comboCounter != null && comboCounter.IsComplete(comboIndex);
    }

    public bool LastComboIndexLeft()
    {
        // True when the counter reports one left and this object's own slot is not yet done.
        return comboCounter != null && comboCounter.OneLeft() && !ThisComboIndexComplete();
    }

    /// <summary>
    /// Dropping the counter after satisfying it keeps a later Sleep from satisfying the same
    /// requirement again.
    /// </summary>
    public void SatisfyAndDropComboRequirement()
    {
        if (comboCounter != null)
        {
            comboCounter.SatisfyRequirement();
            comboCounter = null;
        }
    }

    public float GetAngle()
    {
        return coords.GetAngle();
    }

    /// <summary>
    /// Positive inside the wall, zero on it, negative beyond it.
    /// </summary>
    public float GetDistanceAboveGround()
    {
        CacheIfDirty();

        return mCurrentSplineRadius - r;
    }

    /// <summary>
    /// 1 on the wall, 0 on the centerline.
    /// </summary>
    public float GetRAsFactorOfTubeRadius()
    {
        CacheIfDirty();

        return r * mCurrentSplineInvRadius;
    }

    public float GetCurrentTubeRadius()
    {
        CacheIfDirty();

        return mCurrentSplineRadius;
    }

    /// <summary>
    /// Unit vector from the centerline toward the wall at the current u and v.
    /// </summary>
    public Vector3 GetCurrentTubeOutNormal()
    {
        CacheIfDirty();

        return mOffsetAtCurrentUV * mCurrentSplineInvRadius;
    }

    public Vector3 GetCurrentSplineCenter()
    {
        CacheIfDirty();

        return mCurrentSplineCenter;
    }

    public Vector3 GetCurrentSplineDeriv()
    {
        CacheIfDirty();

        return mCurrentSplineDeriv;
    }

    public Vector3 GetWorldPosition()
    {
        CacheIfDirty();

        return mCurrentWorldPos;
    }

    public Quaternion GetWorldRotation()
    {
        CacheIfDirty();

        return mCurrentWorldRotation;
    }

    public void GetWorldPositionAndRotation(out Vector3 position, out Quaternion rotation)
    {
        CacheIfDirty();

        position = mCurrentWorldPos;
        rotation = mCurrentWorldRotation;
    }

    public Vector3 GetSplineRelativePosition()
    {
        CacheIfDirty();

        return mOffsetAtCurrentUVR;
    }

    public float GetWorldDistanceFrom(ParametricCoords parametricPos)
    {
        return (parametricPos.GetWorldPosition(spline) - GetWorldPosition()).magnitude;
    }

    public float GetWorldDistanceSqFrom(ParametricCoords parametricPos)
    {
        return (parametricPos.GetWorldPosition(spline) - GetWorldPosition()).sqrMagnitude;
    }

    public float GetWorldDistanceFrom(Vector3 worldPos)
    {
        return (worldPos - GetWorldPosition()).magnitude;
    }

    public float GetWorldDistanceSqFrom(Vector3 worldPos)
    {
        return (worldPos - GetWorldPosition()).sqrMagnitude;
    }

    /// <summary>
    /// Compares u only, ignoring v, r and how the path curves.
    /// </summary>
    public float GetDistAlongSplineFrom(ParametricCoords other)
    {
        return MathUtil.Abs(other.u - u);
    }

    public float GetDiffAlongSplineFrom(ParametricCoords other)
    {
        return other.u - u;
    }

    public ParametricCoords GetParametricOffsetFromEuclidXYOffset(float offsetX, float offsetY)
    {
        CacheIfDirty();

        return ParametricCoords.GetParametricOffsetFromEuclidXYOffset(target, spline, coords, mCurrentSplineCenter, mCurrentSplineDeriv, mCurrentWorldPos, offsetX, offsetY);
    }

    public ParametricCoords GetParametricOffsetFromEuclidOffset(Vector3 offsetInEuclid)
    {
        return ParametricCoords.GetParametricOffsetFromEuclidOffset(target, spline, coords, offsetInEuclid);
    }

    /// <summary>
    /// Calls nest: only the first one creates or starts the renderer, and StopManualRender must be
    /// called as many times to stop it.
    /// </summary>
    public void StartManualRender()
    {
        ++mManualRenderCount;
        if (mManualRenderCount == 1)
        {
            if (mManual == null)
            {
                mManual = new ManualRender();
            }
            mManual.Start(target);
        }
    }

    /// <summary>
    /// Calls at a count of zero are ignored, so extra stops cannot drive the count negative.
    /// </summary>
    public void StopManualRender()
    {
        if (mManualRenderCount > 0)
        {
            --mManualRenderCount;
            if (mManualRenderCount == 0 && mManual != null)
            {
                mManual.Stop();
            }
        }
    }

    public event Delegates.Action onSleepCallbacks;

    public event Delegates.Action<bool> onWakeCallbacks;

    public void PauseManualRender(bool pause)
    {
        if (mManual == null)
        {
            mManual = new ManualRender();
        }
        mManual.Pause(pause);
    }

    public void DisableManualRender(bool disable)
    {
        if (mManual == null)
        {
            mManual = new ManualRender();
        }
        mManual.Disable(disable);
    }

    public override string ToString()
    {
        return string.Format("{0} ({1:0.000}, {2:0.000}, {3:0.000})", name, u, v, r);
    }

    public bool IsAlive { get { return !sleeping; } }

    /// <summary>
    /// Entry for a newly spawned object; reused objects come through WakeUp, which also resets the
    /// despawn distance and reactivates the hierarchy.
    /// </summary>
    internal void Create()
    {
        sleeping = false;
        CreateOrWake(true);
    }

    /// <summary>
    /// Order matters: despawn hooks and stream tracking go first, then manual rendering stops,
    /// sleep callbacks run and the combo requirement is satisfied, and the hierarchy is deactivated
    /// last so callbacks still see active objects.
    /// </summary>
    internal void Sleep()
    {
        sleeping = true;
        ++sleepCount;
        DisableAutoDespawnAtDistance();
        DisablePlacementStreamDespawn();
        if (mAutoDespawnDistance < 0)
        {
            UpdateMgr.Inst.postCollisionUpdate -= CheckForDespawn;
        }
        if (useManualRender)
        {
            StopManualRender();
        }
        OnSleep();
        SatisfyAndDropComboRequirement();
        for (int i = 0; i < mJoints.Length; ++i)
        {
            mJoints[i].active = false;
        }
    }

    /// <summary>
    /// Reactivates without raising wake events or combo and render hooks; WakeUp adds those through
    /// CreateOrWake.
    /// </summary>
    internal void WakeUpPreallocated()
    {
        mAutoDespawnDistance = -1;
        for (int i = 0; i < mJoints.Length; ++i)
        {
            mJoints[i].active = true;
        }
        sleeping = false;
    }

    internal void WakeUp()
    {
        WakeUpPreallocated();
        CreateOrWake(false);
    }

    internal void CreateOrWake(bool isCreate)
    {
        // A negative comboIndex adds one requirement to the counter on every create or wake.
        if (comboCounter != null && comboIndex < 0)
        {
            comboCounter.AddRequirement(1);
        }
        if (useManualRender)
        {
            StartManualRender();
        }
        OnWake(isCreate);
    }

    internal void OnPreAllocated()
    {
        sleeping = true;
        // Starts at -1 so the first Sleep after preallocation brings the count to 0.
        sleepCount = -1;
        for (int i = 0; i < mJoints.Length; ++i)
        {
            mJoints[i].active = false;
        }
    }

    /// <summary>
    /// Each frame r and v get an extra push that falls quadratically to zero, are applied, then
    /// lose it after the yield, so the stored coordinates end unchanged. With distance 10, halfway
    /// through the factor is 0.5 and r is 2.5 further out. Dividing by the over-speed factor makes
    /// the effect shorter and smaller at high speed.
    /// </summary>
    internal IEnumerator SnapIntoWorld(float distanceScale)
    {
        float decrease = 1 / Jack.Inst.GetOverSpeedFactor();

        float distance = UnityEngine.Random.Range(8f, 15f) * distanceScale * decrease;
        float duration = UnityEngine.Random.Range(0.25f, 0.5f) * decrease;
        float spinDoctor = UnityEngine.Random.Range(-0.075f, 0.075f) * distanceScale * decrease;

        float invDuration = 1.0f / duration;
        float t = 0;
        while (t < duration)
        {
            float factor = (duration - t) * invDuration;
            float extra = distance * factor * factor;
            r += extra;
            v += factor * spinDoctor;
            ApplyToTransform();
            yield return null;
            r -= extra;
            v -= factor * spinDoctor;
            t += UpdateMgr.Inst.deltaTime;
        }
        ApplyToTransform();
    }

    internal IEnumerator ScaleIntoWorld(bool scaleUp)
    {
        float decrease = 1 / Jack.Inst.GetOverSpeedFactor();

        // With scaleUp the object starts at 5% of its size and grows; otherwise it starts larger,
        // 1.4 to 1.8 times before the speed factor, and shrinks.
        float maxScaleExtra = (scaleUp ? -.95f : UnityEngine.Random.Range(0.4f, 0.8f)) * decrease;
        float duration = UnityEngine.Random.Range(0.25f, 0.5f) * decrease;

        float invDuration = 1.0f / duration;
        bool startManualRender = true;
        float t = 0;

        while (t < duration)
        {
            float factor = (duration - t) * invDuration;
            float scale = 1 + maxScaleExtra * factor * factor;
            // Multiplied before the yield and divided after it, so localScale returns to its own
            // value each frame.
            target.localScale *= scale;
            yield return null;
            // Manual rendering starts after the first frame and is balanced by the
            // StopManualRender after the loop.
            if (startManualRender)
            {
                StartManualRender();
                startManualRender = false;
            }
            target.localScale /= scale;
            t += UpdateMgr.Inst.deltaTime;
        }
        StopManualRender();
    }

    internal IEnumerator SpinIntoWorld()
    {
        float decrease = 1 / Jack.Inst.GetOverSpeedFactor();

        float duration = UnityEngine.Random.Range(0.25f, 0.5f) * decrease;
        float spinDoctor = UnityEngine.Random.Range(0.06f, 0.19f) * decrease;
        if (UnityEngine.Random.value < 0.5f)
        {
            // Spin direction is picked at random with even odds.
            spinDoctor = -spinDoctor;
        }

        float invDuration = 1.0f / duration;
        float t = 0;
        while (t < duration)
        {
            float factor = (duration - t) * invDuration;
            factor *= factor;
            v += factor * spinDoctor;
            ApplyToTransform();
            yield return null;
            v -= factor * spinDoctor;
            t += UpdateMgr.Inst.deltaTime;
        }
        ApplyToTransform();
    }

    /// <summary>
    /// Replaces go and each of its descendants in the owner's joint list with the owner's own
    /// object, so Sleep and WakeUp stop toggling them; recursion into children happens only when an
    /// owner is found.
    /// </summary>
    public static void ExcludeJointsFromAutoEnable(GameObject go)
    {   
        // Search up
        ParametricTransform owner = SceneHelper.SearchUpwardsFor<ParametricTransform>(go.transform);
        if (owner != null)
        {
            GameObject[] joints = owner.mJoints;
            for (int i = 0, len = owner.mJoints.Length; i < len; ++i)
            {
                if (joints[i] == go)
                {
                    joints[i] = owner.gameObject;
                }
            }

            // Search down
            foreach (Transform child in go.transform)
            {
                ExcludeJointsFromAutoEnable(child.gameObject);
            }
        }
    }

    /// <summary>
    /// Subclasses override this to add sleep work; the base only raises onSleepCallbacks.
    /// </summary>
    virtual protected void OnSleep()
    {
        if (onSleepCallbacks != null)
        {
            onSleepCallbacks();
        }
    }

    virtual protected void OnWake(bool firstTime)
    {
        if (onWakeCallbacks != null)
        {
            onWakeCallbacks(firstTime);
        }
    }
}

/*
 * Builds an endless tube path one fixed-length cubic Bezier segment at a time and answers queries
 * about it by path distance u. Each segment pairs a centerline curve with an offset curve that
 * points from the centerline to the tube wall. Every query goes through GlobalToLocal, which turns
 * u into a buffer slot and a 0..1 segment parameter, and which generates more segments when u is
 * past the end, so reading ahead grows the tube. Segments sit in a 64-slot ring buffer indexed by
 * global segment number. Callbacks registered for a distance run just before the segment holding
 * that distance is generated.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class DynamicTubePath : MonoBehaviour
{
    private Segment[] mSegments;
    public const float kSegmentSpacing = 10;
    public const int kSegmentBufferLength = 64;
    /// <summary>
    /// Works as a slot mask because the buffer length is a power of two: global index 66 maps to
    /// slot 2, and negative indices still land in 0..63.
    /// </summary>
    private const int kSegmentIndexMask = kSegmentBufferLength - 1;

    /// <summary>
    /// Global indices from mMinGlobalIndex up to but not including mMaxGlobalIndex are the segments
    /// held in the buffer; ExpandToIndex keeps that span at most kSegmentBufferLength.
    /// </summary>
    private int mMinGlobalIndex;
    private int mMaxGlobalIndex;

    /// <summary>
    /// Kept sorted by globalIndex so GenerateSegment can take due callbacks from the front.
    /// </summary>
    private List<IndexActionPair> queuedActions;

    [SerializeField]
    private float mCurvature = 4;
    [SerializeField]
    private float mRadius = 4.4f;

    /// <summary>
    /// Not using the standard encapsulation style here because of inspector use.
    /// </summary>
    public float Curvature { get { return mCurvature; } set { mCurvature = value; } }
    public float Radius { get { return mRadius; } set { mRadius = value; } }

    public Vector3 GetPositionAt(float u)
    {
        int index = GlobalToLocal(ref u);
        return mSegments[index].positions.ValueAt(u);
    }

    public Vector3 GetDerivAt(float u)
    {
        int index = GlobalToLocal(ref u);
        return mSegments[index].positions.DerivAt(u);
    }

    public Vector3 GetDirectionAt(float u)
    {
        return GetDerivAt(u).normalized;
    }

    public void GetPositionAndDerivAt(float u, out Vector3 pos, out Vector3 deriv)
    {
        int index = GlobalToLocal(ref u);
        mSegments[index].positions.ValueAndDerivAt(u, out pos, out deriv);
    }

    public Vector3 GetOffsetAt(float u)
    {
        int index = GlobalToLocal(ref u);
        return mSegments[index].offsets.ValueAt(u);
    }

    /// <summary>
    /// v is a fraction of a full turn around the tangent: v = 0.25 rotates the wall offset by 90
    /// degrees.
    /// </summary>
    public Vector3 GetOffsetAt(float u, float v)
    {
        int index = GlobalToLocal(ref u);
        Vector3 deriv = mSegments[index].positions.DerivAt(u);
        Quaternion rot = Quaternion.AngleAxis(v * 360, deriv);
        return rot * mSegments[index].offsets.ValueAt(u);
    }

    public Vector3 GetOuterPositionAt(float u)
    {
        int index = GlobalToLocal(ref u);
        Vector3 pos = mSegments[index].positions.ValueAt(u);
        return pos + mSegments[index].offsets.ValueAt(u);
    }

    public Vector3 GetOuterPositionAt(float u, float v)
    {
        int index = GlobalToLocal(ref u);
        Vector3 pos, deriv;
        mSegments[index].positions.ValueAndDerivAt(u, out pos, out deriv);
        Quaternion rot = Quaternion.AngleAxis(v * 360, deriv);
        return pos + rot * mSegments[index].offsets.ValueAt(u);
    }

    public void GetPositionAndDerivAndOffsetAt(float u, float v, out Vector3 pos, out Vector3 deriv, out Vector3 offset)
    {
        int index = GlobalToLocal(ref u);
        mSegments[index].positions.ValueAndDerivAt(u, out pos, out deriv);
        Quaternion rot = Quaternion.AngleAxis(v * 360, deriv);
        offset = rot * mSegments[index].offsets.ValueAt(u);
    }

    public float GetRadiusAt(float u)
    {
        int index = GlobalToLocal(ref u);
        return mSegments[index].offsets.ValueAt(u).magnitude;
    }

    public float GetRadiusSqAt(float u)
    {
        int index = GlobalToLocal(ref u);
        return mSegments[index].offsets.ValueAt(u).sqrMagnitude;
    }

    /// <summary>
    /// 0.1f is the reciprocal of kSegmentSpacing, so this turns a distance into a global segment
    /// index.
    /// </summary>
    public bool IsBeforeGeneratedRange(float u)
    {
        int globalIndex = Mathf.FloorToInt(u * 0.1f);
        return globalIndex < mMinGlobalIndex;
    }

    public bool IsAfterGeneratedRange(float u)
    {
        int globalIndex = Mathf.FloorToInt(u * 0.1f);
        return globalIndex >= mMaxGlobalIndex;
    }

    public float GetMaxGeneratedU()
    {
        return mMaxGlobalIndex * kSegmentSpacing;
    }

    public float GetMinGeneratedU()
    {
        return mMinGlobalIndex * kSegmentSpacing;
    }

    public void RegisterPreGenerationCallback(float u, Delegates.Action action)
    {
        int globalIndex = Mathf.FloorToInt(u * 0.1f);
        queuedActions.Add(new IndexActionPair() { globalIndex = globalIndex, action = action });
        // List.Sort is not stable, so callbacks registered for the same segment may run in any
        // order relative to each other.
        queuedActions.Sort(delegate(IndexActionPair a, IndexActionPair b) { return a.globalIndex.CompareTo(b.globalIndex); });
    }

    /// <summary>
    /// Rewrites u in place to the parameter within its segment and returns the buffer slot: u = 25
    /// gives global index 2, local u 0.5 and slot 2.
    /// </summary>
    private int GlobalToLocal(ref float u)
    {
        float globalU = u * 0.1f;
        float floorU = Mathf.Floor(globalU);
        u = globalU - floorU;
        int globalIndex = (int)floorU;
        if (globalIndex < mMinGlobalIndex || globalIndex >= mMaxGlobalIndex)
        {
            ExpandToIndex(ref globalIndex);
        }
        return globalIndex & kSegmentIndexMask;
    }

    /// <summary>
    /// Only grows the path forward; an index below the held range is clamped to the oldest held
    /// segment while the caller keeps its fractional u. Once 64 segments are held, the oldest is
    /// dropped before each new one: with min 0 and max 64, asking for 64 raises min to 1 and writes
    /// segment 64 into slot 0.
    /// </summary>
    private void ExpandToIndex(ref int globalIndex)
    {
        if (globalIndex < mMinGlobalIndex)
        {
            globalIndex = mMinGlobalIndex;
        }
        while (globalIndex >= mMaxGlobalIndex)
        {
            if (mMaxGlobalIndex - mMinGlobalIndex >= kSegmentBufferLength)
            {
                ++mMinGlobalIndex;
            }
            GenerateSegment(mMaxGlobalIndex++, 1);
        }
    }

    /// <summary>
    /// Starts from the end point and end tangent of the segment at globalIndex - indexDirection, so
    /// the path stays continuous.
    /// </summary>
    private void GenerateSegment(int globalIndex, int indexDirection)
    {
        int index = globalIndex & kSegmentIndexMask;
        int prevIndex = (globalIndex - indexDirection) & kSegmentIndexMask;

        // Callbacks for this or any earlier segment run before the segment is built, so changes
        // they make to Curvature or Radius already shape it.
        while (queuedActions.Count != 0 && globalIndex >= queuedActions[0].globalIndex)
        {
            IndexActionPair pair = queuedActions[0];
            pair.action();
            queuedActions.RemoveAt(0);
        }

        float time = UpdateMgr.Inst.time;
        // The turn angle and its axis both vary with the current time, so consecutive segments
        // bend differently.
        Quaternion rot = Quaternion.AngleAxis(Mathf.Sin(time) * mCurvature, new Vector3(Mathf.Sin(time * .2f) * .5f, 1, Mathf.Sin(time * .11f) * .5f));

        Vector3 prevEnd = mSegments[prevIndex].positions.p3;
        Vector3 newDir = (prevEnd - mSegments[prevIndex].positions.p2).normalized;
        // Applying rot once and then twice gives three progressively bending directions; the trial
        // curve steps a third of the spacing along each, starting from the origin.
        Vector3 nextDeriv = rot * newDir;
        Vector3 endDir = rot * nextDeriv;
        Vector3 bez1 = newDir * kSegmentSpacing * (1.0f / 3);
        Vector3 bez2 = bez1 + nextDeriv * kSegmentSpacing * (1.0f / 3);
        Vector3 bez3 = bez2 + endDir * kSegmentSpacing * (1.0f / 3);
        CubicBezier trial = new CubicBezier();
        trial.p0 = Vector3.zero;
        trial.p1 = bez1;
        trial.p2 = bez2;
        trial.p3 = bez3;

        float approxLength = trial.CalculateApproximateArcLength(32, .03125f);
        // The trial curve's measured length rescales the control points so the real segment's arc
        // length comes out near kSegmentSpacing.
        float scale = kSegmentSpacing / approxLength;

        CubicBezier curve = new CubicBezier();
        curve.p0 = prevEnd;
        // p1 keeps its unscaled offset along the previous end direction, so the tangent direction
        // at the joint matches the previous segment.
        curve.p1 = prevEnd + bez1;
        curve.p2 = prevEnd + bez2 * scale;
        curve.p3 = prevEnd + bez3 * Mathf.Pow(scale, 1.0019531f);
        mSegments[index].positions = curve;

        Vector3 startDir = curve.DerivAt(0).normalized;
        newDir = curve.DerivAt(1.0f / 3).normalized;
        nextDeriv = curve.DerivAt(2.0f / 3).normalized;
        endDir = curve.DerivAt(1).normalized;

        // The new wall offset starts exactly at the previous segment's end offset, so the wall has
        // no seam between segments.
        Vector3 prevWidthEnd = mSegments[prevIndex].offsets.p3;
        float width = prevWidthEnd.magnitude;
        // The binormal is perpendicular to the start tangent and the incoming offset; crossing it
        // with each later tangent gives wall directions that stay perpendicular to the path as it
        // turns.
        Vector3 binormal = Vector3.Cross(startDir, prevWidthEnd);

        bez1 = Vector3.Cross(binormal, newDir);
        bez2 = Vector3.Cross(binormal, nextDeriv);
        bez3 = Vector3.Cross(binormal, endDir);

        // Offset lengths move from the previous end width toward mRadius, reaching it at p3, so a
        // change to Radius spreads over one segment.
        mSegments[index].offsets = new CubicBezier()
        {
            p0 = prevWidthEnd,
            p1 = MathUtil.Rescale(bez1, MathUtil.Lerp(width, mRadius, 1.0f / 3)),
            p2 = MathUtil.Rescale(bez2, MathUtil.Lerp(width, mRadius, 2.0f / 3)),
            p3 = MathUtil.Rescale(bez3, mRadius),
        };
    }

    void Awake()
    {
        Initialize();
    }

    /// <summary>
    /// Resets to one straight segment along +z from 0 to kSegmentSpacing with a constant downward
    /// offset of length 4.4, drops pending callbacks, and sets Curvature and Radius back to 4 and
    /// 4.4, replacing serialized values when run from Awake.
    /// </summary>
    public void Initialize()
    {
        mSegments = new Segment[kSegmentBufferLength];
        mMinGlobalIndex = 0;
        mMaxGlobalIndex = 1;

        mSegments[0].positions = new CubicBezier()
        {
            p0 = new Vector3(0, 0, 0),
            p1 = new Vector3(0, 0, kSegmentSpacing / 3),
            p2 = new Vector3(0, 0, kSegmentSpacing * 2 / 3),
            p3 = new Vector3(0, 0, kSegmentSpacing)
        };
        mSegments[0].offsets = new CubicBezier()
        {
            p0 = new Vector3(0, -4.4f, 0),
            p1 = new Vector3(0, -4.4f, 0),
            p2 = new Vector3(0, -4.4f, 0),
            p3 = new Vector3(0, -4.4f, 0)
        };
        queuedActions = new List<IndexActionPair>();

        mCurvature = 4;
        mRadius = 4.4f;
    }

    private struct Segment
    {
        public CubicBezier positions;
        public CubicBezier offsets;
    }

    private struct IndexActionPair
    {
        public int globalIndex;
        public Delegates.Action action;
    }
}

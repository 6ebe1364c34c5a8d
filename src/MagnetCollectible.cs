/*
 * A pickup that, when a collision body tagged Player touches it, spawns a magnet bomb at the
 * player's coordinates if a prefab is set and plays a sound. It then shrinks its two rings while
 * easing toward the player's target joint, and unspawns. OnWake caches the ring joints, their
 * scales, the inner material and a mutable glowing copy, and registers OnCollision. OnCollision
 * starts DoCollect as a sequence. OnSleep restores scales and the original material so a reused
 * instance starts clean.
 */
using UnityEngine;
using System.Collections;

[RequireComponent(typeof(CollisionBody))]
public class MagnetCollectible : ParametricTransform
{
    public ParametricTransform magnetBombPrefab;

    /// <summary>
    /// Set at the start of DoCollect and cleared in OnSleep; while true, further collisions are
    /// ignored.
    /// </summary>
    private bool mCollected;

    private Transform mOuterRing;
    private Transform mInnerRing;
    /// <summary>
    /// Inner ring materials: the shared original, a mutable one from BatchManager whose color
    /// DoCollect animates, and the one currently assigned, tracked so sharedMaterial is only
    /// written when it changes.
    /// </summary>
    private Material mInnerMatOrig;
    private Material mInnerMatGlowing;
    private Material mInnerMatCurrent;
    private Renderer mInnerRenderer;

    private Vector3 mInitialOuterScale;
    private Vector3 mInitialInnerScale;

    protected override void OnWake(bool firstTime)
    {
        base.OnWake(firstTime);

        // Joint lookups and material setup run on the first wake only; later wakes reuse the
        // cached references.
        if (firstTime)
        {
            Transform root = transform;
            mOuterRing = root.Find("joint1");
            mInnerRing = root.Find("joint2");

            mInitialOuterScale = mOuterRing.localScale;
            mInitialInnerScale = mInnerRing.localScale;

            mInnerRenderer = mInnerRing.GetComponentInChildren<Renderer>();
            mInnerMatOrig = mInnerRenderer.sharedMaterial;
            mInnerMatGlowing = BatchManager.Inst.GetOrCreateMutableMaterial(mInnerMatOrig, MutableType.Default);
            mInnerMatCurrent = mInnerMatOrig;

            CollisionBody.SetupCallbacks(this, OnCollision, null);
        }

        // Ensures each wake starts with the original inner material.
        if (mInnerMatCurrent != mInnerMatOrig)
        {
            mInnerMatCurrent = mInnerMatOrig;
            mInnerRenderer.sharedMaterial = mInnerMatCurrent;
        }
    }

    private void OnCollision(CollisionBody other, CollisionBody self)
    {
        if (mCollected)
            return;

        if (other.tag == CollisionTag.Player)
        {
            // DoCollect receives the player's ParametricTransform and follows its target joint.
            UpdateMgr.Inst.StartSequence(this, DoCollect(Jack.Inst.ParametricTransform));
        }
    }

    private IEnumerator DoCollect(ParametricTransform dest, bool slow = false)
    {
        mCollected = true;

        if (magnetBombPrefab != null)
        {
            // The bomb is placed on this pickup's spline but at the player's coordinates.
            SpawnMgr.Inst.Spawn<ParametricTransform>(magnetBombPrefab, spline, Jack.Inst.ParametricTransform.coords, 0f, 0f, 0f, null, 0, 0, 0f, null);
        }

        Jukebox.Inst.PlaySFX("Magnet", 1.0f);
        Jack.Inst.ResetXTap();
        DisablePlacementStreamDespawn();
        DisableAutoDespawnAtDistance();

        Transform root = transform;

        StartManualRender();

        if (mInnerMatCurrent != mInnerMatGlowing)
        {
            mInnerMatCurrent = mInnerMatGlowing;
            mInnerRenderer.sharedMaterial = mInnerMatCurrent;
        }

        Transform playerJoint = dest.target;

        // Lasts 0.16 s, or 0.32 s when slow is set; OnCollision never passes slow.
        float duration = 0.16f;

        if (slow)
            duration *= 2f;

        // Sampled before the loop and refreshed after each yield, so t advances by the delta of
        // the frame just finished.
        float dt = UpdateMgr.Inst.deltaTime;

        for (float t = 0f; t < duration; t += dt)
        {
            float progress = t / duration;

            mInnerRing.localScale = (1f - progress) * mInitialInnerScale;
            // Outer ring shrinks as 1 - progress squared, slower at first than the inner ring; at 0.5
            // it is at 75% versus 50%.
            mOuterRing.localScale = (1f - progress * progress) * mInitialOuterScale;

            // The position is offset by Jack.Inst.WorldDiff before easing toward the joint with
            // factor 0.985.
            root.position = Ease.Towards(root.position + Jack.Inst.WorldDiff, playerJoint.position, 0.985f);

            // Glow ramps from black to white with progress; at 0.5 it is mid grey.
            mInnerMatGlowing.color = new Color(progress, progress, progress);

            yield return null;

            dt = UpdateMgr.Inst.deltaTime;
        }

        StopManualRender();
        SpawnMgr.Inst.Unspawn(this);
        
        yield break;
    }
    
    protected override void OnSleep()
    {
        base.OnSleep();

        // Clearing the flag lets a reused instance be collected again.
        mCollected = false;

        mInnerRing.localScale = mInitialInnerScale;
        mOuterRing.localScale = mInitialOuterScale;

        if (mInnerMatCurrent != mInnerMatOrig)
        {
            mInnerMatCurrent = mInnerMatOrig;
            mInnerRenderer.sharedMaterial = mInnerMatCurrent;
        }
    }
}

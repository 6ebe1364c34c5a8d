/*
 * Z pickups that give energy, placed singly or as chains sharing a ComboCounter. Contact with the
 * player collects directly. Contact with the player magnet, or autoMagnetize, collects after a
 * pull. A chain member that sleeps uncollected fails its combo and makes later members vanish
 * through DoCollect in lost mode. EarnEnergy picks between combo-completion rewards and a
 * single-pickup reward scaled by difficulty and current energy. OnWake and OnSleep reset rings and
 * the inner material for reuse.
 */
using UnityEngine;
using System.Collections;

[RequireComponent(typeof(CollisionBody))]
public class ZCollectible : ParametricTransform
{
    public float energyForPickup = 0.01f;
    public float energyForCombo = 0.05f;

    public bool isSpecial;

    public bool vanishOnComboFail = true;

    /// <summary>
    /// Shown while a lost Z flies off; falls back to the original inner material when unset.
    /// </summary>
    public Material lostMat;

    private bool mCollected;

    public bool Collected
    {
        get { return mCollected; }
    }

    public bool autoMagnetize;

    private Transform mOuterRing;
    private Transform mInnerRing;
    private Material mInnerMatOrig;
    private Material mInnerMatGlowing;
    private Material mInnerMatCurrent;
    private Renderer mInnerRenderer;

    private Vector3 mInitialOuterScale;
    private Vector3 mInitialInnerScale;

    public static ZCollectible PlaceInstanceAt(ZCollectible prefab, float u, float v)
    {
        ZCollectible zc = SpawnMgr.Inst.Spawn<ZCollectible>(prefab, Jack.Inst.spline, new ParametricCoords(u, v, Jack.Inst.spline.GetRadiusAt(u)));
        zc.AutoDespawnAtDistance(-1f);

        return zc;
    }

    /// <summary>
    /// Spawns count Zs spaced along u on Jack's spline, using headPrefab at both ends and prefab
    /// between, each given the shared combo and its index. With u 100, count 7 and spacing 2, Zs
    /// sit at 100 to 112 with heads at 100 and 112. Counts below 2 become 2, making both heads.
    /// </summary>
    public static ComboCounter PlaceChainAt(ZCollectible headPrefab, ZCollectible prefab, float u, float v, int count = 7, float spacing = 2f)
    {
        if (count < 2)
            count = 2;

        ComboCounter combo = new ComboCounter();
        combo.comboTotal = count;

        // The radius is taken at the starting u and kept for every member.
        ParametricCoords coords = new ParametricCoords(u, v, Jack.Inst.spline.GetRadiusAt(u));

        for (int i = 0; i < count; i++)
        {
            bool first = i == 0 || i == count - 1;

            ZCollectible zc = SpawnMgr.Inst.Spawn<ZCollectible>(first ? headPrefab : prefab, Jack.Inst.spline, coords, 0f, 0f, 0f, combo, i);
            zc.AutoDespawnAtDistance(-1f);

            coords.u += spacing;
        }

        return combo;
    }

    protected override void OnWake(bool firstTime)
    {
        base.OnWake(firstTime);

        mCollected = false;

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

            if (lostMat == null)
            {
                lostMat = mInnerMatOrig;
            }

            CollisionBody.SetupCallbacks(this, OnCollision, null);
        }

        if (mInnerMatCurrent != mInnerMatOrig)
        {
            mInnerMatCurrent = mInnerMatOrig;
            mInnerRenderer.sharedMaterial = mInnerMatCurrent;
        }

        // A member whose combo index is already complete is removed at once when vanishOnComboFail
        // is set; mCollected is set first because OnSleep only fails the combo for uncollected Zs.
        if (vanishOnComboFail && ThisComboIndexComplete())
        {
            mCollected = true;
            SpawnMgr.Inst.Unspawn(this);
            return;
        }

        if (autoMagnetize)
        {
            // A magnetized collect skips ResetXTap and pulls the Z in first.
            UpdateMgr.Inst.StartSequence(this, DoCollect(Jack.Inst.ParametricTransform.target, false, true), SequenceType.Normal, true);
        }
    }

    private void OnCollision(CollisionBody other, CollisionBody self)
    {
        if (mCollected)
            return;

        if (other.tag == CollisionTag.Player)
        {
            UpdateMgr.Inst.StartSequence(this, DoCollect(Jack.Inst.ParametricTransform.target), SequenceType.Normal, true);
        }

        else if (other.tag == CollisionTag.PlayerMagnet)
        {
            UpdateMgr.Inst.StartSequence(this, DoCollect(Jack.Inst.ParametricTransform.target, false, true), SequenceType.Normal, true);
        }
    }

    /// <summary>
    /// Lost-mode collect used when an earlier chain member was missed; ignored if already
    /// collected.
    /// </summary>
    private void Vanish()
    {
        if (mCollected)
            return;

        UpdateMgr.Inst.StartSequence(this, DoCollect(Jack.Inst.ParametricTransform.target, true), SequenceType.Normal, true);
        Jukebox.Inst.PlaySFX("ComboMiss", 1f);
    }

    private IEnumerator DoCollect(Transform playerJoint, bool lost = false, bool magnetized = false)
    {
        mCollected = true;

        // Only a direct player pickup resets the tap state.
        if (lost == false && magnetized == false)
            Jack.Inst.ResetXTap();
        DisablePlacementStreamDespawn();
        DisableAutoDespawnAtDistance();

        Transform root = transform;

        StartManualRender();

        if (magnetized)
        {
            // Pulls only when more than 5 units away along u: a random 0.1 to 0.4 s jitter, halved
            // within 15 units, then 0.24 s easing toward Jack while u also advances by Jack's
            // speed.
            float uDistFromJack = MathUtil.Dist(u, Jack.Inst.ParametricTransform.u);

            if (uDistFromJack > 5f)
            {
                float delay = Random.Range(0.1f, 0.4f);

                if (uDistFromJack < 15f)
                {
                    delay *= 0.5f;
                }

                for (float t = 0f; t < delay; t += UpdateMgr.Inst.deltaTime)
                {
                    root.position += Random.onUnitSphere * 10f * UpdateMgr.Inst.deltaTime;
                    yield return null;
                }

                float pullDuration = 0.24f;

                for (float t = 0f; t < pullDuration; t += UpdateMgr.Inst.deltaTime)
                {
                    coords = ParametricCoords.EaseTowards(coords, Jack.Inst.ParametricTransform.coords, 0.985f);
                    u += Jack.Inst.speed * UpdateMgr.Inst.deltaTime;

                    ApplyToTransform();

                    yield return null;
                }
            }
        }

        // A lost Z gives no energy, sound or particles.
        if (lost == false)
        {
            EarnEnergy();
            Jukebox.Inst.PlaySFX("CollectZ", 1.0f);
            Jack.Inst.appDropParticles.Emit();
        }
        
        Material mat = lost == true ? lostMat : mInnerMatGlowing;

        if (mInnerMatCurrent != mat)
        {
            mInnerMatCurrent = mat;
            mInnerRenderer.sharedMaterial = mInnerMatCurrent;
        }

        float dt = UpdateMgr.Inst.deltaTime;

        // Captured once, so a lost Z flies out in a fixed direction at 20 units per second.
        Vector3 outNormal = GetCurrentTubeOutNormal();

        // Lost Zs take 0.3 s and drift outward; collected ones take 0.16 s, ease to the joint and
        // brighten from black to white.
        float duration = lost ? 0.3f : 0.16f;

        for (float t = 0f; t < duration; t += dt)
        {
            float progress = t / duration;

            mInnerRing.localScale = (1f - progress) * mInitialInnerScale;
            mOuterRing.localScale = (1f - progress * progress) * mInitialOuterScale;

            if (lost == false)
            {
                root.position = Ease.Towards(root.position + Jack.Inst.WorldDiff, playerJoint.position, 0.999985f);
                mInnerMatGlowing.color = new Color(progress, progress, progress);
            }

            else
            {
                root.position += outNormal * dt * 20f;
            }

            yield return null;

            dt = UpdateMgr.Inst.deltaTime;
        }

        StopManualRender();
        SpawnMgr.Inst.Unspawn(this);

        yield break;
    }
        
    private void EarnEnergy()
    {
        // Completing the combo gives 5 to the Z count, energyForCombo, a combo increment at the
        // target position, and both GotZCombo and CollectedZ events.
        if (CompleteThisComboIndex())
        {
            HudUI.Inst.IncrementZCount(5);
            Jack.Inst.OnZComboComplete();
            HudUI.Inst.GainEnergy(energyForCombo, true);
            HudUI.Inst.IncrementCombos(target.position);
            GameEventMgr.Inst.TriggerEvent(this, GameEventType.GotZCombo, null);
            GameEventMgr.Inst.TriggerEvent(this, GameEventType.CollectedZ, null);
        }
        
        else
        {
            HudUI.Inst.IncrementZCount(1);

            // Easy multiplies by 1.5; below 0.09, Medium multiplies by 1.25, and zEnergy below 0.6
            // and below 0.3 each double it. The default 0.01 on Medium at zEnergy 0.2 gives 0.01 ×
            // 1.25 × 2 × 2 = 0.05.
            float amt = energyForPickup;

            if (Options.Inst.difficulty == Difficulty.Easy)
            {
                amt *= 1.5f;
            }

            if (amt < 0.090f)
            {
                if (Options.Inst.difficulty == Difficulty.Medium)
                    amt *= 1.25f;

                if (HudUI.Inst.zEnergy < 0.6f)
                    amt *= 2f;

                if (HudUI.Inst.zEnergy < 0.3f)
                    amt *= 2f;
            }

            HudUI.Inst.GainEnergy(amt, true);
            GameEventMgr.Inst.TriggerEvent(this, GameEventType.CollectedZ, null);
        }
    }

    protected override void OnSleep()
    {
        base.OnSleep();
        
        if (mCollected == false)
        {
            // An uncollected Z sleeping before its index is complete fails the combo: comboMask is
            // set to -1 and each later member with vanishOnComboFail vanishes.
            if (comboCounter != null && comboCounter.IsComplete(comboIndex) == false)
            {
                comboCounter.comboMask = -1;

                for (ParametricTransform pt = nextInCombo; pt != null; pt = pt.nextInCombo)
                {
                    ZCollectible zc = pt as ZCollectible;

                    if (zc != null && zc.vanishOnComboFail)
                    {
                        zc.Vanish();
                    }
                }
            }
        }
        
        // Reset after the check above, so the next wake starts uncollected.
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

/*
 * Fires a beam made of a chain of effect segments that follow the shooter for a set time. On each
 * wake it resets its per-shot length, spacing and duration from the serialized fields. Charge then
 * adds up to an extra second, widens the collision box and fans out sub-lasers, each started by
 * its own delayed DoSpawnSubLaser coroutine. DoSequence spawns the segments and ticks them every
 * frame until the duration ends, then shows a dissipate effect at each particle emitter and
 * unspawns the beam. OnSleep hands the segments back to SpawnMgr and empties both lists for the
 * next wake.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Laser : Bullet {
    private const int chargeMaxBullets = 7;
    public ParametricTransform effect;
    public ParametricTransform dissipatePrefab;
    public Laser chargeSubLaserPrefab;
    public bool isPlayer;
    public float gravity;
    public float xVelocity;

    public float duration = 0.5f;
    public float collisionRefreshDuration = 0.25f;
    public float totalLength = 30f;
    public float segmentLength = 1f;

    [System.NonSerialized]
    public int numBulletsShot;
    
    /// <summary>
    /// Per-shot copies of duration, totalLength and segmentLength, reset on every wake so
    /// DoSpawnSubLaser can change a sub-laser's values without touching the serialized fields.
    /// </summary>
    private float mDuration;
    private float mTotalLength;
    private float mSegmentLength;

    private List<EffectInfo> mEffects;
    private List<Transform> mEmitterTransforms;
    private CollisionBody mBody;

    private struct EffectInfo {
        public ParametricTransform effect;
    }

    /// <summary>
    /// Ignores freeze requests: it reports false and never calls the base Freeze.
    /// </summary>
    public override bool Freeze(bool freeze) {
        return false;
    }

    protected override void OnWake(bool firstTime) {
        base.OnWake(firstTime);

        if (firstTime) {
            mEffects = new List<EffectInfo>();
            mEmitterTransforms = new List<Transform>();
            mBody = GetComponentInChildren<CollisionBody>();
            piercing = true;
        }

        mDuration = duration;
        mTotalLength = totalLength;
        mSegmentLength = segmentLength;
        xVelocity = 0f;
        numBulletsShot = 1;

        if (chargeSubLaserPrefab != null) {
            // Charge sets the sub-laser count. Charge 0.5 gives 3, so numBulletsShot is 3 + (3 >>
            // 1) = 4. Charge 1.0 gives 6 + 3 = 9, or 4 on Low graphics. Below 1/6 charge this is 0
            // and no sub-lasers are spawned.
            int numSubLaser = (int)(6f * mChargePercent);
            if (numSubLaser != 0) {
                numBulletsShot = numSubLaser;
                numBulletsShot += numBulletsShot >> 1;
                int spawnCount = numBulletsShot;
                if (Options.Inst.graphicSetting == GraphicSetting.Low && spawnCount > 2) {
                    spawnCount /= 2;
                }
                
                // With spawnCount equal to 1 this is 0, and the rescale below gives the middle of -1..1.
                float lastIndex = (float)spawnCount - 1;
                        
                float max = 6f;
                for (int i = 0; i < spawnCount; i++) {
                    // Spreads the lasers evenly over -1..1 and then scales by charge. With 4
                    // lasers and numSubLaser 3 the factors are -0.5, -0.17, 0.17 and 0.5, so at
                    // full charge (6/6) the outermost reach ±1.
                    float dirFactor = MathUtil.Rescale((float)i, 0f, lastIndex, -1f, 1f);
                    dirFactor *= (float)numSubLaser / max;
                    
                    UpdateMgr.Inst.StartSequence(this, DoSpawnSubLaser(dirFactor));
                }
                
                // A fully charged laser lasts one second longer than duration.
                mDuration += mChargePercent * 1.0f;
            }
        }
        
        // Increase collision when charging
        float sizeBonus = 9f*mChargePercent;
        if (mBody != null) {
            mBody.extent.x = 0.5f + sizeBonus;
            mBody.extent.y = 1f + sizeBonus*0.5f;
        }
        
        UpdateMgr.Inst.StartSequence(this, DoSequence());
    }

    private IEnumerator DoSpawnSubLaser(float dirFactor) {
        float dirAbs = MathUtil.Abs(dirFactor);
        // Outer sub-lasers fire later. At dirAbs 0.5 and mDuration 1.5 the wait is 0.13 s, and the
        // centre fires at once.
        yield return WaitTimer.Wait(dirAbs*mDuration*0.175f);
        Laser bullet = Shoot(chargeSubLaserPrefab, 0f, mShooter, shootPointOffset, mIsOffsetVNormalized) as Laser;
        if (bullet != null) {
            // Sub-lasers near the centre gain more extra time than outer ones. At full charge the
            // centre gets +1 s and the edge +0.5 s.
            bullet.mDuration += mChargePercent * (1.0f-0.5f*dirAbs);
            // Each sub-laser is moved sideways and drifts by dirFactor. Its beam shrinks to half
            // length at the edge, and its segment spacing ranges from double at the centre to
            // unchanged at the edge, which gives it fewer segments.
            bullet.shootPointOffset.v -= dirFactor * 1f;
            bullet.xVelocity = dirFactor * 0.1f;
            bullet.mTotalLength = bullet.totalLength*(1.0f-0.5f*dirAbs);
            bullet.mSegmentLength *= (2f-dirAbs);
        }
    }

    private IEnumerator DoSequence() {
        if (effect != null) {
            float udiff = 0f;
            // Places a segment every mSegmentLength from 0 up to mTotalLength: 30 and 1 give 31
            // segments. The small epsilon keeps the last segment from being lost to float error.
            while (udiff <= mTotalLength+0.0001f) {
                ParametricTransform laserEffect = SpawnMgr.Inst.Spawn(effect,
                    mShooter.spline, mShooter.coords, 0f, 0f, 0f);
                ParticleEmitter[] emitters = laserEffect.GetComponentsInChildren<ParticleEmitter>();
                foreach(ParticleEmitter emitter in emitters) {
                    mEmitterTransforms.Add(emitter.transform);
                    // Only player lasers get a sideways particle velocity opposite to xVelocity
                    // and are pre-warmed by two seconds of simulation before emitting.
                    if (isPlayer) {
                        Vector3 vel = emitter.localVelocity;
                        vel.x = -xVelocity*1f;
                        emitter.localVelocity = vel;
                        emitter.Simulate(2f);
                        emitter.Emit();
                    }
                }
                mEffects.Add(new EffectInfo { effect = laserEffect });
                udiff += mSegmentLength;
            }
        }

        float time = 0f;
        float curDuration = mDuration;
        
        // repeat to allow piercing
        float curRefreshDuration = collisionRefreshDuration;
        
        // The loop counts time in the manager's deltaTime. Roughly every collisionRefreshDuration
        // seconds (0.25 by default, so near 0.25, 0.5 and so on), a body that is still overlapping
        // something is re-registered.
        while (time < curDuration) {
            if (time > curRefreshDuration && mBody != null) {
                if (mBody.IsIntersectingSomething()) {
                    CollisionManager.Inst.ReregisterBody(mBody);
                }
                curRefreshDuration += collisionRefreshDuration;
            }
        
            time += UpdateMgr.Inst.deltaTime;
            Tick();
            yield return null;
        }
        
        // Shows one dissipate effect per collected emitter, all rotated to Jack's current world
        // rotation.
        if (dissipatePrefab != null) {
            int count = mEmitterTransforms.Count;
            for (int i = 0; i < count; i++) {
                ExplosionHelper.Show(dissipatePrefab, mEmitterTransforms[i].position,
                    Jack.Inst.ParametricTransform.GetWorldRotation(), string.Empty);
            }
        }

        SpawnMgr.Inst.Unspawn(this);
    }

    private void Tick() {
        // Same origin rule as the segments below: the offset is applied in Euclidean v unless it
        // is already normalized.
        if (!mIsOffsetVNormalized) {
            coords = ParametricCoords.OffsetWithEuclidV(mShooter.coords, shootPointOffset);
        } else {
            coords = mShooter.coords + shootPointOffset;
        }
        SnapToGround();
        ApplyToTransform();

        float radius = GetCurrentTubeRadius();
        float diffU = 0f;
        int count = mEffects.Count;
        for (int i = 0; i < count; i++) {
            // Player beams extend forward along u and enemy beams extend backward. Even the first
            // segment sits one spacing away from the origin.
            if (isPlayer) diffU += mSegmentLength;
            else diffU -= mSegmentLength;
            ParametricCoords tmpCoords;
            if (!mIsOffsetVNormalized) {
                tmpCoords = ParametricCoords.OffsetWithEuclidV(mShooter.coords, shootPointOffset);
            } else {
                tmpCoords = mShooter.coords + shootPointOffset;
            }
            tmpCoords.u = tmpCoords.u + diffU;
            if (gravity != 0f) {
                // Gravity bends the beam radially with the square of distance, clamped at the tube
                // wall. Gravity 0.01 at diffU 10 adds 1 to r.
                tmpCoords.r = tmpCoords.r + gravity*diffU*diffU;
                if (tmpCoords.r > radius) tmpCoords.r = radius;
            }
            if (xVelocity != 0f) {
                // The sideways bend grows linearly along the beam, reaching 15·xVelocity/radius at
                // diffU = mTotalLength. It bends the other way for enemy beams, where diffU is
                // negative.
                tmpCoords.v = tmpCoords.v + 15f*xVelocity*(diffU/(mTotalLength*radius));
            }
            mEffects[i].effect.coords = tmpCoords;
            mEffects[i].effect.ApplyToTransform();
        }
    }

    protected override void OnSleep() {
        base.OnSleep();

        // The lists exist only after the first wake, hence the null checks; clearing them lets the
        // next wake rebuild them.
        if (mEffects != null) {
            int count = mEffects.Count;
            for (int i = 0; i < count; i++) {
                SpawnMgr.Inst.Unspawn(mEffects[i].effect);
            }
            mEffects.Clear();
        }

        if (mEmitterTransforms != null) {
            mEmitterTransforms.Clear();
        }
    }
}

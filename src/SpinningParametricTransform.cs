/*
 * Spins an object around the tube by advancing v every pre-collision update, applying only its
 * rotation.
 */
using UnityEngine;

public class SpinningParametricTransform : ParametricTransform {
    public float speed = 1f;

    protected override void OnWake(bool firstTime) {
        base.OnWake(firstTime);
        UpdateMgr.Inst.preCollisionUpdate += PreCollisionUpdate;
    }

    protected override void OnSleep() {
        base.OnSleep();
        UpdateMgr.Inst.preCollisionUpdate -= PreCollisionUpdate;
    }

    private void PreCollisionUpdate() {
        // speed is in metres per second, turned into turns. At radius 2 and speed 1 that is about
        // 0.08 turn per second.
        v = v + speed*UpdateMgr.Inst.deltaTime / (GetCurrentTubeRadius()*2f*Mathf.PI);
        ApplyToTransformRotationOnly();
    }
}

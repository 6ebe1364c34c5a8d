/*
 * Each tick moves the object back in u by unscaled time, so it keeps moving while the game is
 * paused because DoUpdate is attached to both the pause and the post-collision updates. Once it
 * falls more than 5 behind Jack it unspawns itself. CreateAt places a new one relative to Jack, on
 * the tube wall.
 */
using UnityEngine;

/// <summary>
/// Prop that drifts backwards at metersPerSecond (one by default) per unscaled second, both in play
/// and while paused.
/// </summary>
public class PauseDecoration : ParametricTransform {
    public float metersPerSecond = 1f;

    public static PauseDecoration CreateAt(PauseDecoration prefab, float au, float av) {
        float spawnU = Jack.Inst.u + au;
        // The offset is along the spline from Jack, and r is the spline radius at that point.
        return SpawnMgr.Inst.Spawn<PauseDecoration>(prefab, Jack.Inst.spline,
            new ParametricCoords(spawnU, av, Jack.Inst.spline.GetRadiusAt(spawnU)));
    }

    protected override void OnWake(bool firstTime) {
        UpdateMgr.Inst.pauseUpdate += DoUpdate;
        UpdateMgr.Inst.postCollisionUpdate += DoUpdate;
    }

    protected override void OnSleep() {
        UpdateMgr.Inst.pauseUpdate -= DoUpdate;
        UpdateMgr.Inst.postCollisionUpdate -= DoUpdate;
    }

    private void DoUpdate() {
        float newU = u - metersPerSecond * UpdateMgr.Inst.unscaledDeltaTime;
        // Past 5 units behind Jack the decoration unspawns instead of moving.
        if (newU < Jack.Inst.u - 5f) {
            SpawnMgr.Inst.Unspawn(this);
        }
        else {
            u = newU;
            ApplyToTransform();
        }
    }
}

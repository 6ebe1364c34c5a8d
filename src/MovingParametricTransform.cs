using UnityEngine;

/// <summary>
/// Moves at a constant speed in metres per second; x is turned into turns around the tube.
/// </summary>
public class MovingParametricTransform : ParametricTransform {
    public Vector3 speed = new Vector3(1f, 0f, 1f);
    
    protected override void OnWake(bool firstTime) {
        base.OnWake(firstTime);
        UpdateMgr.Inst.preCollisionUpdate += PreCollisionUpdate;
    }
    
    protected override void OnSleep() {
        base.OnSleep();
        UpdateMgr.Inst.preCollisionUpdate -= PreCollisionUpdate;
    }
    
    private void PreCollisionUpdate() {
        Vector3 delta = speed*UpdateMgr.Inst.deltaTime;
        // Dividing by the circumference makes x a metres per second speed whatever the radius.
        v = v + delta.x/(GetCurrentTubeRadius()*2f*Mathf.PI);
	    r = r + delta.y;
	    u = u + delta.z;
	    
	    ApplyToTransform();
    }
    
}

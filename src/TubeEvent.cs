/*
 * Each wake registers a callback on the primary spline at u - uRange that sets radius and
 * curvature where their flags allow.
 */
using UnityEngine;

public class TubeEvent : ParametricTransform {
	[PerBar] public float radius = 4.4f;
	public bool setRadius = true;
	[PerBar] public float curvature = 4;
	public bool setCurvature = true;

	protected override void OnWake(bool firstTime) {
		DynamicTubePath dtp = SceneMgr.Inst.primarySpline;

		// Locals pin this wake's values for the callback.
		float lradius = radius;
		bool lsetRadius = setRadius;
		float lcurvature = curvature;
		bool lsetCurvature = setCurvature;

		dtp.RegisterPreGenerationCallback(u-uRange, () => {
			if(lsetRadius) {
				dtp.Radius = lradius;
			}
			if(lsetCurvature) {
				dtp.Curvature = lcurvature;
			}
		});
	}
}

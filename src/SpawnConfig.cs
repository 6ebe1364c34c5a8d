/*
 * Holds per-prefab spawn settings and writes them onto objects. Apply copies a prefab's settings
 * into the spawn arguments, adds random jitter to u, v and floor offset, and resolves a random
 * easing. ApplyDirect applies the random offsets, scale and rotation choice to an object that is
 * already placed. Both do nothing without a SpawnConfig.
 */
using System;
using UnityEngine;

public class SpawnConfig : MonoBehaviour {

	public float offsetFromFloor;
	public bool uvCountWiggle;
	public float uRandom;
	public float vRandom;
	public float rRandom;

	public PlacementStream.DespawnType despawnType;
	public bool unskippable;
	public bool scale;
	public bool autoScale;
	public bool flip;
	public bool worldRelative;
	public bool jackRelative;
	public bool offset = true;
	public float spawnDist = 60;
	public float despawnDist = -5;
	public Vector3 localScale = Vector3.one;
	public SnapEaseType easing;
	public bool rotate = true;
	public float maxVDistFromJack = 20;

	public static void Apply(ref PlacementStream.SpawnEventArgs args, float du, float dv) {
		if(args.prefab != null) {
			SpawnConfig c = args.prefab.GetComponent<SpawnConfig> ();
			if(c != null) {
				args.spawnDist = c.spawnDist;
				args.despawnDist = c.despawnDist;
				args.offset = c.offset;
				args.rotate = c.rotate;
				args.scale = c.scale;
				args.flip = c.flip;
				args.easing = c.easing;
				args.despawnType = c.despawnType;
				args.unskippable = c.unskippable;
				args.localScale = c.localScale;
				args.autoScale = c.autoScale;
				args.worldRelative = c.worldRelative;
				args.jackRelative = c.jackRelative;
				// Floor offset is added to the value already in args rather than replacing it,
				// unlike the fields copied above.
				args.offsetFromFloor += c.offsetFromFloor;
				if(c.uvCountWiggle) {
					// Wiggle shifts u by up to ±du, clamped so it never drops below 0, and v by up
					// to ±dv, wrapped back into 0..1.
					args.u += UnityEngine.Random.Range(-du,du);
					args.u = Mathf.Max(args.u, 0);
					args.v += UnityEngine.Random.Range(-dv,dv);
					args.v = MathUtil.Wrap01(args.v);
				}
				// Values at or below 0.0001 count as zero and add no jitter.
				if(c.uRandom > 0.0001f) {
					args.u += UnityEngine.Random.Range(0, c.uRandom);
				}
				if(c.vRandom > 0.0001f) {
					args.v = MathUtil.Wrap01(args.v + UnityEngine.Random.Range(0, c.vRandom));
				}
				if(c.rRandom > 0.0001f) {
					args.offsetFromFloor += UnityEngine.Random.Range(0, c.rRandom);
				}

				if(args.easing == SnapEaseType.Random) {
					// The integer overload excludes 6, so each of the six easings is picked with
					// equal odds.
					switch(UnityEngine.Random.Range(0, 6)) {
					case 0:
						args.easing = SnapEaseType.Motion;
						break;
					case 1:
						args.easing = SnapEaseType.Scale;
						break;
					case 2:
						args.easing = SnapEaseType.ReverseMotion;
						break;
					case 3:
						args.easing = SnapEaseType.ScaleUp;
						break;
					case 4:
						args.easing = SnapEaseType.Rotate;
						break;
					case 5:
						args.easing = SnapEaseType.HalfMotion;
						break;
					}
				}

				args.maxVDistFromJack = c.maxVDistFromJack;

				// This runs after the random pick, so a randomly chosen Scale or ScaleUp also
				// becomes Motion.
				if(Options.Inst.graphicSetting == GraphicSetting.Low) {
					// don't scale objects to bubble up on the low graphics setting.  Snap to position instead.
					if(args.easing == SnapEaseType.Scale || args.easing == SnapEaseType.ScaleUp) {
						args.easing = SnapEaseType.Motion;
					}
				}
			}
		}
	}

	public static void ApplyDirect(ParametricTransform placed) {
		if(placed != null) {
			SpawnConfig c = placed.GetComponent<SpawnConfig> ();
			if(c != null) {
				// applies to: uRandom, vRandom, rRandom, scale, rotate
				if(c.uRandom > 0.0001f) {
					placed.u += UnityEngine.Random.Range(0, c.uRandom);
				}
				if(c.vRandom > 0.0001f) {
					placed.v = MathUtil.Wrap01(placed.v + UnityEngine.Random.Range(0, c.vRandom));
				}
				if(c.rRandom > 0.0001f) {
					placed.r += UnityEngine.Random.Range(0, c.rRandom);
				}
				if(c.scale) {
					placed.target.localScale = c.localScale;
					if(c.autoScale) {
						float r = placed.spline.GetRadiusAt(placed.u);
						// Scale follows tube radius relative to 4.4: at radius 8.8 it doubles, and
						// at 4.4 it is unchanged.
						placed.target.localScale *= r * 1.0f/4.4f;
					}
				}

				placed.applyToRotation = c.rotate;
				if(!c.rotate) {
					// to make UpdateTransform calculate an "identity" rotation
					placed.target.rotation = Quaternion.identity;
				}
			}
		}
	}

}

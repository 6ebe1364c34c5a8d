using System;
using UnityEngine;

// Spawns things in front of Jack constantly, regardless of the game's parameters.
// i.e. not driven by the level's file.
public class SpawnField : ParametricTransform {
	[PerBar] public ParametricTransform prefabToSpawn;
	[PerBar] public float spacing = 1;
	[PerBar] public bool randomizeU = true;
	[PerBar] public bool randomizeV = true;

	private float mSpawnDist = 60;
	private float mPrevPos;
	private float mCount = 0;
	private bool mCenter;

	protected override void OnWake(bool firstTime) {
		if(firstTime) {
			SpawnConfig c = prefabToSpawn.GetComponent<SpawnConfig>();
			if(c != null) {
				mSpawnDist = c.spawnDist;
				mCenter = !c.offset;
			}
		}
		Jack.Inst.postUpdate += OnUpdate;
		mPrevPos = Jack.Inst.ParametricTransform.u;
	}

	protected override void OnSleep() {
		Jack.Inst.postUpdate -= OnUpdate;
	}

	/// <summary>
	/// Counts fractional spacings travelled by Jack and spawns one item per whole spacing.
	/// </summary>
	private void OnUpdate() {
		float current = Jack.Inst.ParametricTransform.u;			// Jack's position
		// Only accumulates while streams are paused; mPrevPos is still updated otherwise, so
		// distance covered before the pause is never counted.
		if(SceneMgr.Inst.StreamsPaused) {
			// handles funky cases like time warping and screen space emitters.
			mCount += (current - mPrevPos) / spacing;

			while(mCount > 1.0) {
				// spawn
				ParametricCoords c = Jack.Inst.ParametricTransform.coords;
				// Ahead of Jack by spawnDist plus the leftover count; with mCount 1.5 and spacing
				// 2, about 63 ahead, give or take 10 percent.
				c.u += mSpawnDist + mCount*spacing * (randomizeU ? UnityEngine.Random.Range(.9f,1.1f):1.0f);
				c.v = randomizeV ? UnityEngine.Random.value : 0;
				// With offset turned off in the config, items sit on the tube's centre line
				// instead of its wall.
				c.r = mCenter ? 0 : Jack.Inst.spline.GetRadiusAt(c.u);
				ParametricTransform pt = SpawnMgr.Inst.SpawnWithConfig<ParametricTransform>(prefabToSpawn, Jack.Inst.spline, c);
				pt.AutoDespawnAtDistance(-1);
				mCount--;
			}
		}

		mPrevPos = current;
	}

}

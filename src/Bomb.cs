/*
 * Drives a projectile that slows to a stop, grows a glowing core while paused, then speeds away
 * until the player is killDistance ahead of it along the spline, when it unspawns itself. On first
 * wake it builds a procedural ring mesh with a trailing tail under a "Ring" child and gives it its
 * own material instance, so each bomb can have its own "_Fade" value. OnWake starts DoSequence,
 * and for a non-ghost bomb with a ghost prefab also SpawnGhosts, which drops dimmer copies ahead
 * of the player that take the real bomb's u when they stop. UpdateTube rescales and spins the ring
 * on every sequence frame.
 */
using System;
using System.Collections;
using UnityEngine;

public class Bomb : MovingBullet
{	
	/// <summary>
	/// Base value for the material's "_Fade"; the distance fade in DoSequence multiplies this value
	/// instead of replacing it.
	/// </summary>
	public float fade = 1.0f;
	
	public Bomb bombGhostPrefab;

	public Material material;

	public int resolution = 32;
	
	public float innerRingWidth = 0.1f;

	public float outerRingWidth = 0.05f;
	
	public float tailLength = 30.0f;

	public float radius = 1.0f;

	public float initialSpeed = 50.0f;

	public float maxSpeed = 300.0f;

	public float acceleration = 600.0f;

	public float deceleration = 200.0f;

	public float fadeDistance = 200.0f;
	
	public float killDistance = 300.0f;

	public float rotationSpeed = 90.0f;

	public int ghostCount = 6;

	public float ghostInterval = 0.1f;

	public float pauseTime = 1.0f;

	public float minFadeTail = 0.4f;

	public float maxFadeTail = 0.6f;
		
	public bool ghost = false;
	
	public MovingBullet childBulletPrefab = null;
	public int numChildBullets = 0;
	
	private Transform mRingRoot;
	private Transform mBombCore;
	private Material mMaterialInst;
	
	/// <summary>
	/// Last ring scale set by UpdateTube; resetting it to 0 on wake makes the first UpdateTube
	/// always rescale.
	/// </summary>
	private float mCurrentRadius;

	/// <summary>
	/// Set on each ghost by the bomb that spawned it; a ghost copies this bomb's u when it stops,
	/// so the two line up during the pause.
	/// </summary>
	[HideInInspector]
	public Bomb mActual;

	private Bomb[] mGhosts;
	private int mGhostCount;

	public Transform RingRoot
	{
		get
		{
			return mRingRoot;
		}
	}

	protected override void OnWake(bool firstTime)
	{
		base.OnWake(firstTime);

		if (firstTime)
		{
			mRingRoot = CreateChild(transform, "Ring");
			GenerateRing(mRingRoot, radius, innerRingWidth, outerRingWidth, resolution, tailLength);

			// Create material instance from material template
			if (material != null)
			{
				mMaterialInst = new Material(material);
				mRingRoot.renderer.sharedMaterial = mMaterialInst;
			}

			mBombCore = transform.Find("BombCore");
		}

		// A resolution of 0 makes GenerateRing build no mesh, so the ring renderer and material
		// are left untouched.
		if (resolution != 0)
		{
			mRingRoot.renderer.enabled = true;
			mMaterialInst.SetFloat("_Fade", fade);
		}

		if (mBombCore != null)
		{
			// The core starts hidden at zero scale and only appears once DoSequence reaches its
			// pause phase.
			mBombCore.localScale = new Vector3(0, 0, 0);
			mBombCore.renderer.enabled = false;
		}

		mCurrentRadius = 0.0f;

		mGhostCount = 0;

		UpdateMgr.Inst.StartSequence(this, DoSequence());

		if (!ghost && bombGhostPrefab)
			UpdateMgr.Inst.StartSequence(this, SpawnGhosts());

		/* spawn child bullets */
		r = 0;

		UpdateTube();

		// A tube radius above 8 adds half again as many bullets: 4 child bullets become 6 (4 + 4
		// >> 1).
		int numBullets = numChildBullets;
		if (GetCurrentTubeRadius() > 8)
			numBullets += numBullets >> 1;

		// From tube radius 12 up, the bullets are spread sideways by velocity instead of by a v
		// offset.
		bool isEven = GetCurrentTubeRadius() >= 12;

		for (int i = 0; i < numBullets; ++i)
		{
			MovingBullet bullet = Bullet.Shoot(childBulletPrefab, 0, mShooter, shootPointOffset, mIsOffsetVNormalized, null) as MovingBullet;

			if (bullet != null)
			{
				bullet.bulletRelative = this;

				// t spreads the bullets evenly over -1..1; with 5 bullets it takes the values -1,
				// -0.5, 0, 0.5 and 1.
				float t = MathUtil.Rescale(i, 0, numBullets - 1, -1, 1);

				// Below radius 12 every bullet gets the same sideways push, rotationSpeed / 9 (10
				// for the default 90), and is spread in v by t / 2 instead.
				if (!isEven)
					bullet.mCurVelocity.x += (1.0f / 9.0f) * rotationSpeed;
				else
				{
					// Sideways velocity grows with t and the tube radius, e.g. 1.5 * 1 * 12 = 18
					// for the last bullet at radius 12; t is then cleared so no v offset is added.
					bullet.mCurVelocity.x += ((3.0f / 2.0f) * t) * GetCurrentTubeRadius();
					t = 0;
				}

				// Moves each bullet by t / 2 in v and 4.4 inward in r, clamped so that r never
				// goes below 0.
				bullet.coords = new ParametricCoords(bullet.coords.u, bullet.coords.v + t*(1.0f/2.0f), MathUtil.Max(0, bullet.coords.r - 4.4f));
			}
		}
	}

	/// <summary>
	/// Needs the material instance made on first wake; ghosts call this right after spawning to set
	/// their dimmer fade.
	/// </summary>
	public void SetFade(float fadeValue)
	{
		fade = fadeValue;
		mMaterialInst.SetFloat("_Fade", fade);
	}
	
	protected override void OnSleep()
	{
		base.OnSleep();

		if (resolution != 0)
		{
			mRingRoot.renderer.enabled = false;
		}
		if (mBombCore != null)
		{
			mBombCore.renderer.enabled = false;
		}
	}

	void UpdateTube()
	{
		// The ring is drawn 10% wider than the tube, so a tube radius of 10 gives a scale of 11.
		float rad = GetCurrentTubeRadius() * 1.1f;
		
		// Scale is set only when the radius changes; the z scale, speed over maxSpeed, stretches
		// the tail, so 150 of 300 gives 0.5.
		if (rad != mCurrentRadius)
		{
			float normSpeed = mCurVelocity.z / maxSpeed;
			mRingRoot.localScale = new Vector3(rad, rad, normSpeed);
			mCurrentRadius = rad;
		}

		// The ring spins about its own axis only for resolutions under 32, at rotationSpeed
		// degrees per second.
		if (resolution < 32)
			mRingRoot.Rotate(new Vector3(0.0f, 0.0f, rotationSpeed * UpdateMgr.Inst.deltaTime));
	}

	private IEnumerator SpawnGhosts()
	{
		mGhosts = new Bomb[ghostCount];
		// Ghosts fade in even steps toward zero: with 6 ghosts the step is 1/7, giving fades from
		// 6/7 down to 1/7.
		float fadeStep = 1.0f / (ghostCount + 1);
		for (int i = 0; i < ghostCount; ++i)
		{
			yield return WaitTimer.Wait(ghostInterval);

			// Each ghost appears ghostInterval after the previous one, 2 u ahead of the player on
			// the tube's centre line (r = 0).
			ParametricCoords spawnPosition = Jack.Inst.ParametricTransform.coords + new ParametricCoords(2, 0, 0);
			spawnPosition.r = 0.0f;
			mGhosts[i] = SpawnMgr.Inst.Spawn<Bomb>(bombGhostPrefab, spline, spawnPosition);
			mGhosts[i].SetFade(1.0f - fadeStep * (i + 1));
			mGhosts[i].mActual = this;
			mGhostCount++;
		}
	}

	private IEnumerator DoSequence()
	{
		// Phase one starts at initialSpeed and decelerates until the speed drops below zero; with
		// 50 and 200 this takes about 0.25 s.
		mCurVelocity.z = initialSpeed;

		while (mCurVelocity.z >= 0)
		{
			mCurVelocity.z -= UpdateMgr.Inst.deltaTime * deceleration;
			UpdateTube();
			yield return null;
		}

		if (ghost)
		{
			// A ghost takes the real bomb's u at this point, so both sit at the same place during
			// the pause.
			u = mActual.u;
		}

		mCurVelocity.z = 0.0f;

		if (mBombCore != null)
		{
			mBombCore.renderer.enabled = true;
			mBombCore.localScale = new Vector3(0, 0, 0);
		}

		float time = 0.0f;
		// Phase two grows the core linearly over pauseTime, from 0 up to the tube radius read
		// here.
		float tubeRadius = GetCurrentTubeRadius();
		while (time < pauseTime)
		{
			UpdateTube();
			yield return null;

			float scale = tubeRadius * (time / pauseTime);
			if (mBombCore != null)
				mBombCore.localScale = new Vector3(scale, scale, scale);
			time += UpdateMgr.Inst.deltaTime;
		}

		time = 0.0f;

		// Phase three accelerates up to maxSpeed while the player is less than killDistance ahead
		// along the spline, measuring again after each yield.
		float distU = mJack.ParametricTransform.GetDiffAlongSplineFrom(coords);
		while (distU < killDistance)
		{
			if (!ghost && time <= 0.2f)
				time += UpdateMgr.Inst.deltaTime;

			if (mCurVelocity.z < maxSpeed)
			{
				mCurVelocity.z += UpdateMgr.Inst.deltaTime * acceleration;
			}

			if (distU > fadeDistance && mMaterialInst != null)
			{
				// Fade falls linearly from full at fadeDistance to zero at killDistance; at 250,
				// with 200 and 300, it is 0.5.
				float distFade = 1.0f - ((distU - fadeDistance) / (killDistance - fadeDistance));
				mMaterialInst.SetFloat("_Fade", fade * distFade);
			}
			UpdateTube();
			yield return null;
			distU = mJack.ParametricTransform.GetDiffAlongSplineFrom(coords);
		}

		SpawnMgr.Inst.Unspawn(this);
	}

	private Transform CreateChild(Transform root, string childName)
	{
		// An identity local transform keeps the ring centred on the bomb and turned the same way.
		GameObject child = new GameObject(childName);
		Transform trans = child.transform;
		trans.parent = root;

		trans.localPosition = Vector3.zero;
		trans.localRotation = Quaternion.identity;
		trans.localScale = Vector3.one;
		return trans;
	}

	/// <summary>
	/// Builds one flat triangle facing +z, with its apex at (0,1,0) and its base running from
	/// (1,0,0) to (-1,0,0).
	/// </summary>
	private void GenerateTriangle(Transform root, float radius, float width, int resolution)
	{
		const int vertCount = 3;
		const int tricount = 3;
		Vector3[] V = new Vector3[vertCount];
		Vector3[] N = new Vector3[vertCount];
		Vector2[] UV = new Vector2[vertCount];
		int[] T = new int[tricount];

		V[0] = new Vector3(0, 1, 0);
		V[1] = new Vector3(1, 0, 0);
		V[2] = new Vector3(-1, 0, 0);

		N[0] = new Vector3(0, 0, 1);
		N[1] = new Vector3(0, 0, 1);
		N[2] = new Vector3(0, 0, 1);

		UV[0] = new Vector2(0.5f, 1);
		UV[1] = new Vector2(0, 0);
		UV[2] = new Vector2(1, 0);

		T[0] = 0;
		T[1] = 1;
		T[2] = 2;

		MeshFilter filter = root.GetComponent<MeshFilter>();
		if (filter == null)
		{
			filter = root.gameObject.AddComponent<MeshFilter>();
		}
		MeshRenderer meshRenderer = root.GetComponent<MeshRenderer>();
		if (meshRenderer == null)
		{
			meshRenderer = root.gameObject.AddComponent<MeshRenderer>();
		}

		Mesh mesh = new Mesh();
		mesh.vertices = V;
		mesh.normals = N;
		mesh.uv = UV;
		mesh.triangles = T;

		filter.sharedMesh = mesh;
		mesh.RecalculateBounds();
	}

	private void GenerateRing(Transform root, float radius, float innerWidth, float outerWidth, int resolution, float tailLength)
	{
		// Resolution 0 means no ring; values below 3 are raised to 3, the fewest segments that
		// close a ring.
		if (resolution == 0)
			return;
		if (resolution < 3)
		{
			Debug.LogWarning("Resolution cannot be less than 4!\n");
			resolution = 3;
		}
		float arcRads = (Mathf.PI * 2) / resolution;

		// Five vertices per segment: outer edge, centre line, inner edge, tail middle and tail
		// end; 32 segments give 160 vertices and 768 indices (8 triangles each).
		int vertCount = resolution * 3 /* outer edge */ +
				   resolution * 2 /* inner edge */;
		int tricount = resolution * 2 * 3 * 2 /* 2 tri per edge */ +
			      resolution * 2 * 3 * 2 /* 2 tri per tail edge, and 2 tri per cap quad */;

		Vector3 tailOffset = new Vector3(0, 0, tailLength * -0.5f);
		Vector3 tailCapOffset = new Vector3(0, 0, -tailLength);

		Vector3[] V = new Vector3[vertCount];
		Color[] C = new Color[vertCount];
		Vector2[] UV = new Vector2[vertCount];
		int[] T = new int[tricount];

		int vert = 0;
		// create circle:
		float theta = 0;
		for (int i = 0; i < resolution; ++i)
		{
			Vector3 mid = new Vector3(Mathf.Cos(theta), Mathf.Sin(theta), 0);

			Vector3 offset = mid * radius;

			// The outer and inner edges sit outerWidth and innerWidth either side of the circle of
			// the given radius.
			Vector3 outer = offset + mid * outerWidth;
			Vector3 inner = offset - mid * innerWidth;

			V[vert] = outer;
			// The red channel carries intensity: 1 at the ring edges, 0 on the centre line and at
			// the tail end, and a random value in minFadeTail..maxFadeTail at the tail middle.
			C[vert] = new Color(1, 0, 0, 0);
			// U alternates between 0 and 1 from one segment to the next, so each segment spans the
			// full texture width, mirrored on every other segment.
			if ((i & 0x1) == 1)
				UV[vert] = new Vector2(1, 0);
			else
				UV[vert] = new Vector2(0, 0);
			vert++;

			V[vert] = offset;
			C[vert] = new Color(0, 0, 0, 0);
			if ((i & 0x1) == 1)
				UV[vert] = new Vector2(1, 0);
			else
				UV[vert] = new Vector2(0, 0);
			vert++;

			V[vert] = inner;
			C[vert] = new Color(1, 0, 0, 0);
			if ((i & 0x1) == 1)
				UV[vert] = new Vector2(1, 1);
			else
				UV[vert] = new Vector2(0, 1);
			vert++;

			// Tail points sit behind the outer edge along -z, half and then the full tailLength
			// back, so scaling z stretches them.
			V[vert] = outer + tailOffset;
			float offAlpha = UnityEngine.Random.Range(minFadeTail, maxFadeTail);
			C[vert] = new Color(offAlpha, 0, 0, 0);
			if ((i & 0x1) == 1)
				UV[vert] = new Vector2(1, 1);
			else
				UV[vert] = new Vector2(0, 1);
			vert++;

			V[vert] = outer + tailCapOffset;
			C[vert] = new Color(0, 0, 0, 0);
			if ((i & 0x1) == 1)
				UV[vert] = new Vector2(0, 0);
			else
				UV[vert] = new Vector2(-1, 0);
			vert++;

			theta += arcRads;
		}

		// create the mesh
		for (int i = 0; i < resolution; ++i)
		{
			// Each segment owns 24 indices starting at i * 24 and 5 vertices starting at i * 5;
			// its triangles join it to the next segment's matching vertices, q + 5 to q + 9.
			int t = i * 3 * 2 * 2 * 2;
			int q = i * (5);

			// The last segment wraps round to vertices 0 to 4 of the first, so the ring closes.
			if (i == resolution - 1)
			{
				T[t + 0] = (q + 0);
				T[t + 1] = (q + 1);
				T[t + 2] = (0);

				T[t + 3] = (q + 1);
				T[t + 4] = (1);
				T[t + 5] = (0);

				T[t + 6] = (q + 1);
				T[t + 7] = (q + 2);
				T[t + 8] = (1);

				T[t + 9] = (q + 2);
				T[t + 10] = (2);
				T[t + 11] = (1);

				T[t + 12] = (q + 0);
				T[t + 13] = (0);
				T[t + 14] = (q + 3);

				T[t + 15] = (q + 3);
				T[t + 16] = (0);
				T[t + 17] = (3); // end cap

				T[t + 18] = (q + 3);
				T[t + 19] = (q + 4);
				T[t + 20] = (3);

				T[t + 21] = (q + 4);
				T[t + 22] = (3);
				T[t + 23] = (4); // end cap
			}
			else
			{
				// Two triangles each form four bands: outer edge to centre line, centre line to
				// inner edge, outer edge to tail middle, and tail middle to tail end.
				T[t + 0] = (q + 0);
				T[t + 1] = (q + 1);
				T[t + 2] = (q + 5);

				T[t + 3] = (q + 1);
				T[t + 4] = (q + 6);
				T[t + 5] = (q + 5);

				T[t + 6] = (q + 1);
				T[t + 7] = (q + 2);
				T[t + 8] = (q + 6);

				T[t + 9] = (q + 2);
				T[t + 10] = (q + 7);
				T[t + 11] = (q + 6);

				T[t + 12] = (q + 0);
				T[t + 13] = (q + 5);
				T[t + 14] = (q + 3);

				T[t + 15] = (q + 3);
				T[t + 16] = (q + 5);
				T[t + 17] = (q + 8);

				T[t + 18] = (q + 3);
				T[t + 19] = (q + 4);
				T[t + 20] = (q + 8);

				T[t + 21] = (q + 4);
				T[t + 22] = (q + 8);
				T[t + 23] = (q + 9); // end cap
			}

		}

		MeshFilter filter = root.GetComponent<MeshFilter>();
		if (filter == null)
		{
			filter = root.gameObject.AddComponent<MeshFilter>();
		}
		MeshRenderer meshRenderer = root.GetComponent<MeshRenderer>();
		if (meshRenderer == null)
		{
			meshRenderer = root.gameObject.AddComponent<MeshRenderer>();
		}

		Mesh mesh = new Mesh();
		mesh.vertices = V;
		mesh.colors = C;
		mesh.uv = UV;
		mesh.triangles = T;

		filter.sharedMesh = mesh;
		mesh.RecalculateBounds();
	}
}

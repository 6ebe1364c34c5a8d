/*
 * Builds a grid mesh that follows the tube surface over this object's u and v range. On the first
 * wake, or when any layout setting differs from the cur_ copies of the last build, wake rebuilds
 * vertices, UVs and triangles; otherwise it only refreshes vertices and mask UVs. Wide floors
 * switch flares off while awake.
 */
using UnityEngine;

[RequireComponent(typeof(MeshRenderer))]
[RequireComponent(typeof(MeshFilter))]
public class UVFloor : ParametricTransform {
	[PerBar] public TextureType textureType = TextureType.Stretch;
	[PerBar] public int ures = 16;
	[PerBar] public int vres = 16;
	[PerBar] public float stretchRepeatU = 1;
	[PerBar] public float stretchRepeatV = 1;
	[PerBar] public float maskMetersPerTile = 1;
	[PerBar] public bool maskCeilOffTile = true;

	private int cur_ures;
	private int cur_vres;
	private float cur_stretchRepeatU;
	private float cur_stretchRepeatV;
	private float cur_maskMetersPerTile;
	private bool cur_maskCeilOffTile;
	private TextureType cur_textureType;
	private Mesh mMesh;
	private Vector2[] mUvs;
	private Vector3[] mVerts;

	public enum TextureType {
		Stretch,
		Mask
	}

	protected override void OnWake(bool firstTime) {
		base.OnWake(firstTime);
		if(firstTime) {
			// create mesh components.
			MeshFilter mf = GetComponent<MeshFilter>();
			mMesh = new Mesh();
			mf.sharedMesh = mMesh;
		}
		// Any change to the texture type, a resolution or tiling setting since the last wake forces
		// a full rebuild, not just a vertex refresh.
		if(cur_textureType != textureType || cur_ures != ures || cur_vres != vres ||
			cur_stretchRepeatU != stretchRepeatU || cur_stretchRepeatV != stretchRepeatV ||
			cur_maskMetersPerTile != maskMetersPerTile || cur_maskCeilOffTile != maskCeilOffTile) {
			firstTime = true;
		}
		if(firstTime) {
			// initialize the mesh data.
			mVerts = new Vector3[ures * vres];
			mUvs = new Vector2[ures * vres];

			ComputeVerts();

			// generate uvs.
			if(textureType == TextureType.Stretch) {
				// Stretch UVs run from 0 to the repeat count: repeat 1 with ures 16 gives steps of
				// 1/15 and puts the last column at 1.
				float tu = 0, tdu = stretchRepeatU/(ures-1.0f), tdv = stretchRepeatV/(vres-1.0f);
				for(int i = 0; i < ures; i++) {
					float tv = 0;
					for(int j = 0; j < vres; j++) {
						mUvs[i + ures*j].x = tu;
						mUvs[i + ures*j].y = tv;
						tv += tdv;
					}
					tu += tdu;
				}
			}


			// build triangle lists
			int[] tris = new int[3 * (ures - 1) * (vres - 1) * 2];
			for(int i = 0; i < ures - 1; i++) {
				for(int j = 0; j < vres - 1; j++) {
					int k = 6 * (i + (ures-1)*j);
					tris[k+0] = (i+0) + ures*(j+0);
					tris[k+1] = (i+1) + ures*(j+0);
					tris[k+2] = (i+1) + ures*(j+1);

					tris[k+3] = (i+0) + ures*(j+0);
					tris[k+4] = (i+1) + ures*(j+1);
					tris[k+5] = (i+0) + ures*(j+1);
				}
			}

			// assign to hardware
			mMesh.triangles = null;
			mMesh.vertices = mVerts;
			mMesh.uv = mUvs;
			mMesh.triangles = tris;
		} else {
			// just update the positions, and the mask's tiling that follows them
			ComputeVerts();
			mMesh.vertices = mVerts;
			mMesh.uv = mUvs;
		}
		mMesh.bounds = new Bounds(Vector3.zero, new Vector3(4.2535293e+37f, 4.2535293e+37f, 4.2535293e+37f));


		cur_ures = ures;
		cur_vres = vres;
		cur_stretchRepeatU = stretchRepeatU;
		cur_stretchRepeatV = stretchRepeatV;
		cur_maskMetersPerTile = maskMetersPerTile;
		cur_maskCeilOffTile = maskCeilOffTile;
		cur_textureType = textureType;

		// A v span above 0.4 disables flares, and OnSleep re-enables them under the same test, so
		// vRange must not change while awake.
		if(vRange > 0.4f) {
			FlareMgr.Inst.Enable(false);
		}

	}

	protected override void OnSleep() {
		base.OnSleep();

		if(vRange > 0.4f) {
			FlareMgr.Inst.Enable(true);
		}
	}

	private void ComputeVerts() {
		ApplyToTransform();

		// With uRange 8 and ures 16, du is 16/15 and the columns run from u-8 to u+8.
		float du = (uRange+uRange)/(ures-1);
		float dv = (vRange+vRange)/(vres-1);
		float u0 = u-uRange, v0 = v-vRange;
		// r0 keeps the offset from the tube wall at the center, so each column sits at that same
		// offset from the radius at its own u.
		float r0 = r - spline.GetRadiusAt(u), rv = r;

		ParametricCoords p = new ParametricCoords(u0,0,0);
		for(int i = 0; i < ures; i++) {
			p.v = v0;
			p.r = r0 + spline.GetRadiusAt(p.u);
			for(int j = 0; j < vres; j++) {
				// Points are converted into target's local space after ApplyToTransform has
				// positioned it.
				mVerts[i + ures*j] = target.InverseTransformPoint(p.GetWorldPosition(spline));
				p.v += dv;
			}
			p.u += du;
		}

		if(textureType == TextureType.Mask) {
			// Tile counts come from metres, with v as a fraction of a turn: vRange 0.25 at r 4.4
			// with 1 m tiles gives about 13.8, ceiled to 14.
			float vmetric = 2 * vRange * rv * Mathf.PI*2 / maskMetersPerTile;
			float umetric = 2 * uRange / maskMetersPerTile;
			if(maskCeilOffTile) {
				vmetric = Mathf.Ceil(vmetric);
				umetric = Mathf.Ceil(umetric);
			}
			float tu = 0, tv, tdu = umetric/(ures-1.0f), tdv = vmetric/(vres-1.0f);
			for(int i = 0; i < ures; i++) {
				tv = 0;
				for(int j = 0; j < vres; j++) {
					mUvs[i + ures*j].x = tu;
					mUvs[i + ures*j].y = tv;
					tv += tdv;
				}
				tu += tdu;
			}
		}
	}

}

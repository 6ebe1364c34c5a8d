/*
 * Draws a flat ring between innerRadius and outerRadius in the XY plane and shares one mesh among
 * all rings with matching radii. Find returns a cached mesh or builds and caches a new one. OnWake
 * assigns that mesh to the MeshFilter and scales the ring by 1 + rTracker every time the object
 * wakes.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
public class Ring : ParametricTransform
{
    // instance methods and variables
    private Transform mRoot;
    private MeshFilter mFilter;

    [PerBar]
    public float innerRadius = 5;
    [PerBar]
    public float outerRadius = 6;
    [PerBar]
    public int resolutionAround = 64;

    // static variables and methods
    private struct Flyweight
    {
        public float inner;
        public float outer;
        public Mesh mesh;
    }

    /// <summary>
    /// Static cache shared by all rings; ResetFlyweight empties it.
    /// </summary>
    private static List<Flyweight> sFlyweight = new List<Flyweight>();

    public static void ResetFlyweight()
    {
        if (sFlyweight == null)
        {
            sFlyweight = new List<Flyweight>();
        }
        else
        {
            sFlyweight.Clear();
        }
    }

    /// <summary>
    /// Radii match within 0.0001, and a hit is swapped to the front so repeated lookups stop early.
    /// resolutionAround is not part of the key, so a ring with another resolution gets whatever
    /// mesh was cached first for its radii. The mesh is built from the innerRadius and outerRadius
    /// fields, which are what OnWake passes.
    /// </summary>
    public Mesh Find(float inner, float outer)
    {
        for (int i = 0; i < sFlyweight.Count; ++i)
        {
            Flyweight f = sFlyweight[i];
            if (MathUtil.NearEqual(f.inner, inner, 0.0001f) && MathUtil.NearEqual(f.outer, outer, 0.0001f))
            {
                if (i != 0)
                {
                    sFlyweight[i] = sFlyweight[0];
                    sFlyweight[0] = f;
                }
                return f.mesh;
            }
        }

        // Vertices come in inner and outer pairs; with 64 steps that gives 128 vertices and 63
        // quads of two triangles each, 378 indices.
        Vector3[] verts = new Vector3[resolutionAround * 2];
        Vector2[] uvs = new Vector2[verts.Length];
        int[] tris = new int[6 * (resolutionAround - 1)];

        Complex dir = Complex.One;
        // The circle is split into resolutionAround - 1 steps, so the last pair lands on the first
        // and the seam gets its own texture coordinates: the second coordinate runs 0 to 1 around,
        // and the first is 0 on the inner edge and 1 on the outer.
        Complex around = Complex.Rotation(Mathf.PI * 2 / (resolutionAround - 1));
        verts[0] = new Vector3(innerRadius * dir.x, innerRadius * dir.y);
        verts[1] = new Vector3(outerRadius * dir.x, outerRadius * dir.y);

        float u_per_step = 1.0f / (resolutionAround - 1);
        float u = 0;
        uvs[0] = new Vector2(0, 0);
        uvs[1] = new Vector2(1, 0);

        int tri_index = 0;
        for (int i = 1; i < resolutionAround; ++i)
        {
            dir = around * dir;
            u += u_per_step;
            verts[2 * i] = new Vector3(innerRadius * dir.x, innerRadius * dir.y);
            verts[2 * i + 1] = new Vector3(outerRadius * dir.x, outerRadius * dir.y);
            uvs[2 * i] = new Vector2(0, u);
            uvs[2 * i + 1] = new Vector2(1, u);

            tris[tri_index++] = 2 * (i - 1);
            tris[tri_index++] = 2 * i;
            tris[tri_index++] = 2 * i + 1;

            tris[tri_index++] = 2 * (i - 1);
            tris[tri_index++] = 2 * i + 1;
            tris[tri_index++] = 2 * (i - 1) + 1;
        }

        Mesh m = new Mesh();
        m.name = "Ring" + outerRadius + "x" + innerRadius;
        m.vertices = verts;
        m.uv = uvs;
        m.triangles = tris;
        m.Optimize();
        sFlyweight.Add(new Flyweight { inner = inner, outer = outer, mesh = m });
        return m;
    }

    protected override void OnWake(bool firstTime)
    {
        if (firstTime)
        {
            mFilter = GetComponent<MeshFilter>();
            mRoot = transform;
        }
        // Looked up on every wake, so radii changed between uses take effect when the ring is
        // reused.
        mFilter.sharedMesh = Find(innerRadius, outerRadius);
        float scale = 1 + rTracker;
        mRoot.localScale = new Vector3(scale, scale, scale);
    }
    
}

// A plain stand-in for the Unity engine, written from the game's calls; no drawing or sound.
// Renderers, materials, meshes, cameras and particle emitters: state only.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Renderer : Component
    {
        private bool mEnabled = true;
        private Material[] mMaterials = new Material[0];

        public bool enabled
        {
            get { return mEnabled; }
            set { mEnabled = value; }
        }

        // True while enabled on an active scene object (nothing is drawn, so nothing is culled).
        public bool isVisible
        {
            get { return mEnabled && !mGameObject.mIsAsset && mGameObject.activeInHierarchy; }
        }

        public Material sharedMaterial
        {
            get { return mMaterials.Length > 0 ? mMaterials[0] : null; }
            set
            {
                if (mMaterials.Length == 0)
                {
                    mMaterials = new Material[1];
                }
                mMaterials[0] = value;
            }
        }

        public Material[] sharedMaterials
        {
            get { return (Material[])mMaterials.Clone(); }
            set { mMaterials = value == null ? new Material[0] : (Material[])value.Clone(); }
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SkinnedMeshRenderer : Renderer
    {
    }

    public class TrailRenderer : Renderer
    {
    }

    // Named properties are kept as set; every material has a colour ("_Color", white at first).
    public class Material : Object
    {
        private readonly Dictionary<string, Color> mColors = new Dictionary<string, Color>();
        private readonly Dictionary<string, float> mFloats = new Dictionary<string, float>();
        private readonly Dictionary<string, Vector4> mVectors = new Dictionary<string, Vector4>();

        public Material()
        {
            mColors["_Color"] = Color.white;
        }

        public Material(Material source)
        {
            name = source.name;
            mColors = new Dictionary<string, Color>(source.mColors);
            mFloats = new Dictionary<string, float>(source.mFloats);
            mVectors = new Dictionary<string, Vector4>(source.mVectors);
        }

        public Color color
        {
            get { return mColors["_Color"]; }
            set { mColors["_Color"] = value; }
        }

        /// <summary>
        /// True here only for names set on this material, plus "_Color", which every material
        /// starts with. Unity answers from the properties the material's shader declares, whether
        /// or not they were set.
        /// </summary>
        public bool HasProperty(string propertyName)
        {
            return mColors.ContainsKey(propertyName) || mFloats.ContainsKey(propertyName) || mVectors.ContainsKey(propertyName);
        }

        public void SetFloat(string propertyName, float value)
        {
            mFloats[propertyName] = value;
        }

        public void SetVector(string propertyName, Vector4 vector)
        {
            mVectors[propertyName] = vector;
        }
    }

    // The arrays are copied in and out, as Unity's are.
    public sealed class Mesh : Object
    {
        private Vector3[] mVertices = new Vector3[0];
        private Vector3[] mNormals = new Vector3[0];
        private Vector2[] mUv = new Vector2[0];
        private Color[] mColors = new Color[0];
        private int[] mTriangles = new int[0];

        public Bounds bounds;

        public Vector3[] vertices
        {
            get { return (Vector3[])mVertices.Clone(); }
            set { mVertices = (Vector3[])value.Clone(); }
        }

        public Vector3[] normals
        {
            get { return (Vector3[])mNormals.Clone(); }
            set { mNormals = (Vector3[])value.Clone(); }
        }

        public Vector2[] uv
        {
            get { return (Vector2[])mUv.Clone(); }
            set { mUv = (Vector2[])value.Clone(); }
        }

        public Color[] colors
        {
            get { return (Color[])mColors.Clone(); }
            set { mColors = (Color[])value.Clone(); }
        }

        // Assigning triangles recalculates the bounds, as in Unity; null clears them.
        public int[] triangles
        {
            get { return (int[])mTriangles.Clone(); }
            set
            {
                // Indices are not checked against the vertex count here. Unity rejects triangles
                // that refer to vertices out of range.
                mTriangles = value == null ? new int[0] : (int[])value.Clone();
                RecalculateBounds();
            }
        }

        public void RecalculateBounds()
        {
            if (mVertices.Length == 0)
            {
                bounds = new Bounds(Vector3.zero, Vector3.zero);
                return;
            }
            Vector3 min = mVertices[0];
            Vector3 max = mVertices[0];
            foreach (Vector3 v in mVertices)
            {
                min = new Vector3(Mathf.Min(min.x, v.x), Mathf.Min(min.y, v.y), Mathf.Min(min.z, v.z));
                max = new Vector3(Mathf.Max(max.x, v.x), Mathf.Max(max.y, v.y), Mathf.Max(max.z, v.z));
            }
            bounds = new Bounds((min + max) * 0.5f, max - min);
        }

        /// <summary>
        /// Leaves the mesh untouched here. Unity may reorder its vertices and triangles.
        /// </summary>
        public void Optimize()
        {
        }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
    }

    public enum CameraClearFlags
    {
        Skybox = 1,
        Nothing = 4
    }

    public class Camera : Behaviour
    {
        internal static readonly List<Camera> sCameras = new List<Camera>();

        public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
        public float nearClipPlane = 0.3f;
        public float farClipPlane = 1000f;
        public float fieldOfView = 60f;
        public int cullingMask = -1;

        // The first enabled camera on an active scene object.
        public static Camera main
        {
            get
            {
                // No tag is looked at here. Unity's Camera.main returns only an enabled camera
                // tagged "MainCamera", so an untagged camera here can still be main.
                foreach (Camera c in sCameras)
                {
                    if (c.mEnabled && !c.mGameObject.mIsAsset && c.mGameObject.activeInHierarchy)
                    {
                        return c;
                    }
                }
                return null;
            }
        }

        internal override void OnAttached()
        {
            sCameras.Add(this);
        }

        internal override void OnDetached()
        {
            sCameras.Remove(this);
        }

        // A perspective projection: pixels from the bottom left, z the distance along the view.
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 p = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float h = Mathf.Sin(fieldOfView * 0.5f * Mathf.Deg2Rad) / Mathf.Cos(fieldOfView * 0.5f * Mathf.Deg2Rad);
            float aspect = (float)Screen.width / Screen.height;
            float z = Mathf.Abs(p.z) < 1E-06f ? 1E-06f : p.z;
            float nx = p.x / (z * h * aspect);
            float ny = p.y / (z * h);
            return new Vector3((nx + 1f) * 0.5f * Screen.width, (ny + 1f) * 0.5f * Screen.height, p.z);
        }
    }

    // Nothing is emitted or simulated.
    public class ParticleEmitter : Component
    {
        public bool emit = true;
        public float minSize = 0.1f;
        public float maxSize = 0.1f;
        public Vector3 localVelocity;

        public void Emit()
        {
        }

        public void Emit(int count)
        {
        }

        public void ClearParticles()
        {
        }

        public void Simulate(float deltaTime)
        {
        }
    }

    // The host sets length.
    public class AnimationClip : Object
    {
        /// <summary>
        /// Settable here so the host can give it a value. In Unity, AnimationClip.length is
        /// read-only and comes from the clip's keys.
        /// </summary>
        public float length { get; set; }
    }
}

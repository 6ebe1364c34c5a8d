// A plain stand-in for the Unity engine, written from the game's calls; no drawing or sound.
// Transform: the hierarchy and local/world position, rotation and scale.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Read-only in this stub, while Unity's forward can also be set, which turns the transform to
    /// face that direction.
    /// </summary>
    public class Transform : Component, IEnumerable
    {
        internal Vector3 mLocalPosition = Vector3.zero;
        internal Quaternion mLocalRotation = Quaternion.identity;
        internal Vector3 mLocalScale = Vector3.one;
        internal Transform mParent;
        internal readonly List<Transform> mChildren = new List<Transform>();

        internal Transform()
        {
        }

        public Vector3 localPosition
        {
            get { return mLocalPosition; }
            set { mLocalPosition = value; }
        }

        public Quaternion localRotation
        {
            get { return mLocalRotation; }
            set { mLocalRotation = value; }
        }

        public Vector3 localScale
        {
            get { return mLocalScale; }
            set { mLocalScale = value; }
        }

        public Vector3 position
        {
            get { return mParent == null ? mLocalPosition : mParent.TransformPoint(mLocalPosition); }
            set { mLocalPosition = mParent == null ? value : mParent.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return mParent == null ? mLocalRotation : mParent.rotation * mLocalRotation; }
            set { mLocalRotation = mParent == null ? value : Quaternion.Inverse(mParent.rotation) * value; }
        }

        /// <summary>
        /// Internal in this stub, while Unity exposes lossyScale as a public read-only property.
        /// </summary>
        internal Vector3 lossyScale
        {
            get
            {
                Vector3 s = mLocalScale;
                for (Transform p = mParent; p != null; p = p.mParent)
                {
                    s = Vector3.Scale(s, p.mLocalScale);
                }
                return s;
            }
        }

        public Vector3 forward
        {
            get { return rotation * Vector3.forward; }
        }

        // Setting the parent keeps the world position, rotation and scale, as Unity's does.
        public Transform parent
        {
            get { return mParent; }
            set { SetParent(value); }
        }

        private void SetParent(Transform newParent)
        {
            if (newParent == mParent)
            {
                return;
            }
            EngineLoop.ChangeActive(mGameObject, () =>
            {
                Vector3 pos = position;
                Quaternion rot = rotation;
                Vector3 scale = lossyScale;
                Attach(newParent);
                position = pos;
                rotation = rot;
                Vector3 parentScale = mParent == null ? Vector3.one : mParent.lossyScale;
                mLocalScale = new Vector3(Divide(scale.x, parentScale.x), Divide(scale.y, parentScale.y), Divide(scale.z, parentScale.z));
            });
        }

        internal void Attach(Transform newParent)
        {
            if (mParent != null)
            {
                mParent.mChildren.Remove(this);
            }
            mParent = newParent;
            if (newParent != null)
            {
                newParent.mChildren.Add(this);
            }
        }

        /// <summary>
        /// An index out of range throws the list's ArgumentOutOfRangeException here, while Unity
        /// throws its own UnityException for a child out of bounds.
        /// </summary>
        public Transform GetChild(int index)
        {
            return mChildren[index];
        }

        // A child by name, or a path of names separated by '/'.
        public Transform Find(string name)
        {
            Transform t = this;
            foreach (string part in name.Split('/'))
            {
                if (part.Length == 0)
                {
                    continue;
                }
                Transform next = null;
                foreach (Transform child in t.mChildren)
                {
                    if (child.name == part)
                    {
                        next = child;
                        break;
                    }
                }
                if (next == null)
                {
                    return null;
                }
                t = next;
            }
            return t;
        }

        public IEnumerator GetEnumerator()
        {
            return mChildren.ToArray().GetEnumerator();
        }

        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 v = mLocalPosition + mLocalRotation * Vector3.Scale(mLocalScale, p);
            return mParent == null ? v : mParent.TransformPoint(v);
        }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 v = mParent == null ? p : mParent.InverseTransformPoint(p);
            v = Quaternion.Inverse(mLocalRotation) * (v - mLocalPosition);
            return new Vector3(Divide(v.x, mLocalScale.x), Divide(v.y, mLocalScale.y), Divide(v.z, mLocalScale.z));
        }

        public Vector3 TransformDirection(Vector3 d)
        {
            return rotation * d;
        }

        public void Rotate(Vector3 eulerAngles)
        {
            mLocalRotation = mLocalRotation * Quaternion.Euler(eulerAngles);
        }

        // About an axis in local space.
        public void Rotate(Vector3 axis, float angle)
        {
            mLocalRotation = mLocalRotation * Quaternion.AngleAxis(angle, axis);
        }

        private static float Divide(float a, float b)
        {
            return b == 0 ? 0 : a / b;
        }
    }
}

/*
 * Scatters a model's mesh pieces once it breaks, and can put them back. Initialize must run first:
 * it can build the part list from every child MeshRenderer, and it records each part's parent and
 * local pose. Break detaches every part, but only from Idle. LateUpdate then moves and spins the
 * parts each frame until none is visible, and the state becomes Dead. Reset reattaches everything
 * and returns to Idle.
 */
using UnityEngine;
using System;

public class PartsFX : MonoBehaviour
{
    // break parts all over the screen
    enum State
    {
        Idle,
        Break,
        Dead
    }

    [Serializable]
    public class Part
    {
        public MeshRenderer renderer;
        public Vector3 heading;
        public Transform particle;

        private Transform mRoot;
        private Transform mSavedParent;
        private Vector3 mSavedLocalPosition;
        private Quaternion mSavedLocalRotation;
        private Vector3 mCurrentPosition;
        private Vector3 mCurrentRotation;
        private Vector3 mRotSpeed;

        /// <summary>
        /// Gives a spin rate between 50 and 90 with a random sign, about half the time each;
        /// Quaternion.Euler later reads it as degrees per second.
        /// </summary>
        private float RandRot()
        {
            if (UnityEngine.Random.Range(0.0f, 1.0f) > 0.5f)
            {
                return UnityEngine.Random.Range(-50.0f, -90.0f);
            }

            return UnityEngine.Random.Range(50.0f, 90.0f);
        }

        public void Initialize()
        {
            mRoot = renderer.GetComponent<Transform>();
            // Adds up to 0.3 of random vertical drift; normalizing then keeps the move rate equal
            // to speed, e.g. (1,0.2,1) becomes about (0.70,0.14,0.70).
            heading.y += UnityEngine.Random.Range(-0.3f, 0.3f);

            heading.Normalize();
            mRotSpeed = new Vector3(RandRot(), RandRot(), RandRot());
            mSavedParent = mRoot.parent;
            mSavedLocalPosition = mRoot.localPosition;
            mSavedLocalRotation = mRoot.localRotation;
        }

        public void Break()
        {
            // The world pose is captured before detaching, so the piece starts its flight where it
            // was seen.
            mCurrentPosition = mRoot.position;
            mCurrentRotation = mRoot.rotation.eulerAngles;

            // particle control
            if( particle != null)
            {
                GameObject.Instantiate(particle, mRoot.position, Jack.Inst.transform.rotation);
            }

            mRoot.parent = null;
        }

        public void Reset()
        {
            renderer.enabled = true;

            mRoot.parent = mSavedParent;
            mRoot.localPosition = mSavedLocalPosition;
            mRoot.localRotation = mSavedLocalRotation;
        }

        /// <summary>
        /// Moves a detached piece one frame and reports whether it is still on screen; once it is
        /// invisible its renderer is switched off and it returns false.
        /// </summary>
        public bool Update(Vector3 rootForward, float speed)
        {
            Vector3 dir = mRoot.TransformDirection(heading);
            // Removing the part along rootForward keeps the flight perpendicular to it, e.g. dir
            // (0.6,0,0.8) with forward (0,0,1) becomes (0.6,0,0). The heading is read through the
            // piece's own spinning transform, so the path turns as the piece spins.
            dir -= Vector3.Dot(dir, rootForward) * rootForward;

            mCurrentPosition += dir * (speed * UpdateMgr.Inst.deltaTime);
            mCurrentRotation += mRotSpeed * UpdateMgr.Inst.deltaTime;

            mRoot.position = mCurrentPosition;
            mRoot.rotation = Quaternion.Euler(mCurrentRotation.x, mCurrentRotation.y, mCurrentRotation.z);

            if (!renderer.isVisible)
            {
                renderer.enabled = false;
                return false;
            }
            return true;
        }
    }

    public Part[] parts;
    public bool auto;

    private State mState;
    private Transform mRoot;
    public float speed = 3f;

    public void Initialize()
    {
        if( auto )
        {
            MeshRenderer[] renderers = GetComponentsInChildren<MeshRenderer>();
            parts = new PartsFX.Part[renderers.Length];
            for( int i = 0; i < parts.Length; ++i)
            {
                parts[i] = new PartsFX.Part();
                parts[i].renderer = renderers[i];
                // Each auto part heads diagonally left or right in x, with equal chance, plus
                // forward in z.
                if( UnityEngine.Random.Range(0.0f, 1.0f) > 0.5f)
                {
                    parts[i].heading = new Vector3(-1.0f, 0, 1.0f);
                }
                else
                {
                    parts[i].heading = new Vector3(1.0f, 0, 1.0f);
                }
            }
        }
        mState = State.Idle;
        mRoot = transform;
        for( int i = 0; i < parts.Length; ++i)
        {
            parts[i].Initialize();
        }
    }

    public void Reset()
    {
        mState = State.Idle;
        for (int i = 0; i < parts.Length; ++i)
        {
            parts[i].Reset();
        }
    }

    public void Break()
    {
        if (mState == State.Idle)
        {
            mState = State.Break;
            for (int i = 0; i < parts.Length; ++i)
            {
                parts[i].Break();
            }
        }
    }

    private void LateUpdate()
    {
        if (mState != State.Break)
        {
            return;
        }

        bool active = false;
        for (int i = 0; i < parts.Length; ++i)
        {
            // The bitwise |= still calls Update on every part, so no part stops early; active
            // stays true while any part is visible.
            active |= parts[i].Update(mRoot.forward, speed);
        }

        if (!active)
        {
            mState = State.Dead;
        }
    }
}

// A plain stand-in for the Unity engine, written from the game's calls; no drawing or sound.
// Audio: a source's clip, play state and time; nothing is heard.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    // The host sets length.
    public class AudioClip : Object
    {
        public float length { get; set; }
    }

    // A playing source's time runs with real time times pitch; a clip that is not looped stops
    // at its end.
    public class AudioSource : Behaviour
    {
        internal static readonly List<AudioSource> sPlaying = new List<AudioSource>();

        public AudioClip clip;
        public float pitch = 1f;
        public float volume = 1f;
        public bool loop;

        [NonSerialized]
        private bool mPlaying;
        [NonSerialized]
        private float mTime;

        public bool isPlaying
        {
            get { return mPlaying; }
        }

        public void Play()
        {
            mTime = 0f;
            mPlaying = clip != null;
            if (mPlaying && !sPlaying.Contains(this))
            {
                sPlaying.Add(this);
            }
        }

        public void Stop()
        {
            mPlaying = false;
            mTime = 0f;
        }

        internal static void Advance(float dt)
        {
            foreach (AudioSource s in sPlaying.ToArray())
            {
                if (s.mDestroyed || !s.mPlaying || s.clip == null)
                {
                    s.mPlaying = false;
                    sPlaying.Remove(s);
                    continue;
                }
                s.mTime += dt * Math.Abs(s.pitch);
                if (s.mTime >= s.clip.length)
                {
                    if (s.loop && s.clip.length > 0)
                    {
                        s.mTime %= s.clip.length;
                    }
                    else
                    {
                        s.mPlaying = false;
                        s.mTime = 0f;
                        sPlaying.Remove(s);
                    }
                }
            }
        }
    }
}

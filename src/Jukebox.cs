using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plays the music tracks and sound effects by id (state only: what plays, not sound). An id is
/// the name of a clip in music or sfx; an unknown id warns once and plays nothing.
/// </summary>
public class Jukebox : MonoBehaviour
{
    public static Jukebox Inst;

    public AudioClip[] music;
    public AudioClip[] sfx;

    /// <summary>
    /// The last sound effect started and how many have started.
    /// </summary>
    [System.NonSerialized]
    public string lastSfxId;
    [System.NonSerialized]
    public int sfxCount;

    private List<AudioSource> mSources = new List<AudioSource>();
    private Dictionary<string, AudioSource> mLoops = new Dictionary<string, AudioSource>();
    private Dictionary<AudioSource, float> mFades = new Dictionary<AudioSource, float>();
    private HashSet<string> mWarned = new HashSet<string>();
    private AudioSource mMusic;

    void Awake()
    {
        Inst = this;
    }

    void Update()
    {
        foreach (AudioSource source in new List<AudioSource>(mFades.Keys))
        {
            source.volume -= mFades[source] * Time.deltaTime;
            if (source.volume <= 0.0f || !source.isPlaying)
            {
                mFades.Remove(source);
                source.Stop();
            }
        }
    }

    public void PlaySFX(string id, float pitch = 1f)
    {
        StartSFX(id, pitch, 1f);
    }

    /// <summary>
    /// Keeps the id's own source going: asked while it plays, only its volume changes (and a fade
    /// ends); asked after its clip ended, it starts again, so asking every frame loops it.
    /// </summary>
    public void PlaySFXLoop(string id, float volume = 1f)
    {
        AudioSource source;
        if (mLoops.TryGetValue(id, out source) && source.isPlaying && source.clip.name == id)
        {
            mFades.Remove(source);
            source.volume = volume;
            return;
        }
        source = StartSFX(id, 1f, volume);
        if (source != null)
        {
            mLoops[id] = source;
        }
    }

    public void FadeOutSFX(string id, float duration)
    {
        AudioClip clip = FindClip(sfx, id);
        for (int i = 0; i < mSources.Count; ++i)
        {
            if (clip != null && mSources[i] != mMusic && mSources[i].isPlaying && mSources[i].clip == clip)
            {
                FadeOut(mSources[i], duration);
            }
        }
    }

    /// <summary>
    /// The track playing fades out over fadeTime while the new one starts at full volume; asking
    /// for the track already playing changes nothing.
    /// </summary>
    public void PlayMusic(string id, float fadeTime)
    {
        AudioClip clip = FindClip(music, id);
        if (clip == null || (IsMusicPlaying() && mMusic.clip == clip))
        {
            return;
        }
        PlayNoMusic(fadeTime);
        mMusic = Take(clip);
        mMusic.loop = true;
        mMusic.Play();
    }

    public void PlayNoMusic(float fadeTime = 1f)
    {
        if (mMusic != null)
        {
            FadeOut(mMusic, fadeTime);
            mMusic = null;
        }
    }

    public bool IsMusicPlaying()
    {
        return mMusic != null && mMusic.isPlaying;
    }

    public AudioSource GetCurrentMusic()
    {
        return mMusic;
    }

    private AudioSource StartSFX(string id, float pitch, float volume)
    {
        AudioClip clip = FindClip(sfx, id);
        if (clip == null)
        {
            return null;
        }
        AudioSource source = Take(clip);
        source.pitch = pitch;
        source.volume = volume;
        source.Play();
        lastSfxId = id;
        ++sfxCount;
        return source;
    }

    /// <summary>
    /// A source that is not playing, or a new one, set up for the clip.
    /// </summary>
    private AudioSource Take(AudioClip clip)
    {
        AudioSource source = null;
        for (int i = 0; i < mSources.Count && source == null; ++i)
        {
            if (!mSources[i].isPlaying && mSources[i] != mMusic)
            {
                source = mSources[i];
            }
        }
        if (source == null)
        {
            source = gameObject.AddComponent<AudioSource>();
            mSources.Add(source);
        }
        mFades.Remove(source);
        source.clip = clip;
        source.loop = false;
        source.pitch = 1f;
        source.volume = 1f;
        return source;
    }

    private void FadeOut(AudioSource source, float duration)
    {
        if (duration <= 0.0f)
        {
            mFades.Remove(source);
            source.Stop();
        }
        else
        {
            mFades[source] = source.volume / duration;
        }
    }

    private AudioClip FindClip(AudioClip[] clips, string id)
    {
        if (string.IsNullOrEmpty(id))
        {
            return null;
        }
        if (clips != null)
        {
            for (int i = 0; i < clips.Length; ++i)
            {
                if (clips[i] != null && clips[i].name == id)
                {
                    return clips[i];
                }
            }
        }
        if (mWarned.Add(id))
        {
            Debug.LogWarning("Jukebox: no clip for id " + id);
        }
        return null;
    }
}

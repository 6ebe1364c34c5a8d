using UnityEngine;

/// <summary>
/// Plays the music tracks and sound effects by id (state only: what plays, not sound).
/// </summary>
public class Jukebox : MonoBehaviour
{
    public static Jukebox Inst;

    void Awake()
    {
        Inst = this;
    }

    public void PlaySFX(string id, float pitch = 1f)
    {
        throw new System.NotImplementedException();
    }

    public void PlaySFXLoop(string id, float volume = 1f)
    {
        throw new System.NotImplementedException();
    }

    public void FadeOutSFX(string id, float duration)
    {
        throw new System.NotImplementedException();
    }

    public void PlayMusic(string id, float fadeTime)
    {
        throw new System.NotImplementedException();
    }

    public void PlayNoMusic(float fadeTime = 1f)
    {
        throw new System.NotImplementedException();
    }

    public bool IsMusicPlaying()
    {
        throw new System.NotImplementedException();
    }

    public AudioSource GetCurrentMusic()
    {
        throw new System.NotImplementedException();
    }
}

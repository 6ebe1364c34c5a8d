using UnityEngine;

/// <summary>
/// Drives the small squid boss animations.
/// </summary>
public class SquidMiniFX : MonoBehaviour
{
    public enum Name
    {
        Intro,
        Foreshadow,
        Taunt,
        Idle,
        Chorus,
        Suit
    }

    public void Initialize(bool firstTime)
    {
        throw new System.NotImplementedException();
    }

    public void Uninitialize()
    {
        throw new System.NotImplementedException();
    }

    public void Play(Name name)
    {
        throw new System.NotImplementedException();
    }

    public void PlayHitReaction()
    {
        throw new System.NotImplementedException();
    }

    public void PlayShoot()
    {
        throw new System.NotImplementedException();
    }

    public void Pause(bool pause)
    {
        throw new System.NotImplementedException();
    }
}

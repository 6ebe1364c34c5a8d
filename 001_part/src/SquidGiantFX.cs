using UnityEngine;
using System.Collections;

/// <summary>
/// Drives the giant squid boss animations, its boxing arms, spin and weak points.
/// </summary>
public class SquidGiantFX : MonoBehaviour
{
    public enum Name
    {
        Intro,
        SuitUp,
        Idle,
        Ink,
        Recover1,
        Recover2,
        FinalDeath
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

    public void PlayBoxing(bool isLeft)
    {
        throw new System.NotImplementedException();
    }

    public void SlomoBoxing(bool isLeft, float scale)
    {
        throw new System.NotImplementedException();
    }

    public void ShowWeakPoints(bool show)
    {
        throw new System.NotImplementedException();
    }

    public IEnumerator DoSpin(float degrees)
    {
        throw new System.NotImplementedException();
    }
}

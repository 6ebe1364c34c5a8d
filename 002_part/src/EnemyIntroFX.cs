using UnityEngine;
using System.Collections;

/// <summary>
/// The effect shown when an enemy makes its entrance.
/// </summary>
public class EnemyIntroFX : MonoBehaviour
{
    public Transform target;

    public void Initialize(bool firstTime)
    {
        throw new System.NotImplementedException();
    }

    public void Uninitialize()
    {
        throw new System.NotImplementedException();
    }

    public IEnumerator DoIntro()
    {
        throw new System.NotImplementedException();
    }
}

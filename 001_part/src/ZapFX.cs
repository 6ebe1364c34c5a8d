using UnityEngine;

/// <summary>
/// An electric zap effect on a boss part.
/// </summary>
public class ZapFX : MonoBehaviour
{
    public void Zap()
    {
        throw new System.NotImplementedException();
    }
}

using UnityEngine;

/// <summary>
/// A chargeable shot that fires several rockets at once.
/// </summary>
public class ChargeRocket : Bullet
{
    [System.NonSerialized]
    public int numBulletsShot;
}

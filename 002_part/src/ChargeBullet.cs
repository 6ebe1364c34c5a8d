using UnityEngine;

/// <summary>
/// A chargeable shot that fires several bullets at once.
/// </summary>
public class ChargeBullet : Bullet
{
    [System.NonSerialized]
    public int numBulletsShot;
}

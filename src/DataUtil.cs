/*
 * AttackPattern keeps a spline, a speed and a progress window (prev, cur) that IsAt tests against.
 * BulletParam wraps a bullet prefab and keeps the most recent instance fired from it. It passes
 * OnEnd as the end callback to Bullet.Shoot and Bullet.ShootInWorld, so the tracked instance can
 * be cleared.
 */
using UnityEngine;
using System;

[Serializable]
public class AttackPattern
{
    public string name;
    public CubicSpline spline;

    [HideInInspector]
    public bool lockVToJack = false;
    [HideInInspector]
    public float startRelativeU;
    [HideInInspector]
    public float startV;

    [HideInInspector]
    public float cur = 0;
    [HideInInspector]
    public float prev = 0;

    public float speed = 0.3f;
    [HideInInspector]
    public Vector3 deriv = new Vector3();

    public bool IsAt(float val)
    {
        // True only when val falls in the half-open window [prev, cur); for example, with prev 0.4
        // and cur 0.5, 0.4 matches but 0.5 does not.
        if (prev <= val && val < cur)
            return true;

        return false;
    }

    public void DBG_Draw(Enemy enemy)
    {
    }
}
[Serializable]
public class BulletParam
{
    public string name;
    public ParametricTransform bullet;

    private Bullet mInst;
    public Bullet GetBullet()
    {
        return mInst;
    }

    private void OnEnd()
    {
        // Passed as the callback to Bullet.Shoot and ShootInWorld; dropping the reference makes
        // GetBullet return null and SetOffset do nothing.
        mInst = null;
    }

    public void SetOffset(ref ParametricCoords offset)
    {
        if (mInst != null)
        {
            mInst.shootPointOffset = offset;
        }
    }
    public void Shoot(ParametricTransform ptrans, ref ParametricCoords offset, bool isOffsetVNormalized)
    {
        // A running Laser is stopped and released before the new shot replaces the tracked
        // instance.
        if (mInst != null && bullet is Laser)
        {
            mInst.Stop();
            mInst = null;
        }

        mInst = Bullet.Shoot((Bullet)bullet, 0, ptrans, offset, isOffsetVNormalized, OnEnd);
    }

    public void ShootInWorld(ParametricTransform ptrans, ref ParametricCoords startPosition)
    {
        if (mInst != null && bullet is Laser)
        {
            Debug.LogError("no laser please...");
        }

        mInst = Bullet.ShootInWorld((Bullet)bullet, 0, ptrans, startPosition, OnEnd);
    }
}

/*
 * A pickup that grants Jack a mech, a shield or a weapon with a set amount of ammo, either on
 * contact with the player or after being magnetized toward him. OnCollision and the end of
 * DoMagnetize both set mCollected and start DoCollect. DoCollect calls GetWeapon, plays a sound
 * and shrinks the rings while easing to the player's target joint, then unspawns. Magnetize can be
 * called from outside and also runs on every wake when autoMagnetize is set. OnSleep grants the
 * weapon if the pickup was magnetized but never collected, then resets flags and ring scales.
 */
using UnityEngine;
using System.Collections;

[RequireComponent(typeof(CollisionBody))]
public class WeaponCollectible : ParametricTransform
{
    public string weaponName;
    public WeaponMgr.Slot weaponSlot;

    /// <summary>
    /// Passed to whichever grant GetWeapon chooses.
    /// </summary>
    public int ammo = 100;

    public bool autoMagnetize;

    public MechSuit mechPrefab;
    public Transform shieldPrefab;

    public bool Collected
    {
        get { return mCollected; }
    }

    private bool mCollected;
    private bool mMagnetized;

    private Transform mOuterRing;
    private Transform mInnerRing;

    private Vector3 mInitialOuterScale;
    private Vector3 mInitialInnerScale;

    protected override void OnWake(bool firstTime)
    {
        base.OnWake(firstTime);

        if (firstTime)
        {
            Transform root = transform;
            mOuterRing = root.Find("joint1");
            mInnerRing = root.Find("joint2");

            mInitialOuterScale = mOuterRing.localScale;
            mInitialInnerScale = mInnerRing.localScale;

            CollisionBody.SetupCallbacks(this, OnCollision, null);
        }

        // Cleared before Magnetize runs, since its guard checks mMagnetized.
        mCollected = false;
        mMagnetized = false;

        if (autoMagnetize)
        {
            Magnetize();
        }
    }

    private void OnCollision(CollisionBody other, CollisionBody self)
    {
        if (mCollected)
            return;

        if (other.tag == CollisionTag.Player)
        {
            Jack.Inst.appDropParticles.Emit();
            // Set here so DoMagnetize's pull loop stops and does not start a second DoCollect.
            mCollected = true;
            UpdateMgr.Inst.StartSequence(this, DoCollect(Jack.Inst.ParametricTransform.target));
        }
    }

    public void Magnetize()
    {
        // Repeated calls are ignored until OnSleep clears mMagnetized.
        if (mMagnetized)
            return;
                
        mMagnetized = true;

        UpdateMgr.Inst.StartSequence(this, DoMagnetize(Jack.Inst.ParametricTransform));
    }

    private IEnumerator DoMagnetize(ParametricTransform dest)
    {
        // Positive when the pickup is ahead of Jack along u.
        float uDistFromJack = u - Jack.Inst.ParametricTransform.u;

        float initialWaitTime = 1.5f;

        // While more than 15 units ahead, wait up to 1.5 s for Jack to close in.
        while (uDistFromJack > 15f && initialWaitTime > 0f)
        {
            yield return null;
            uDistFromJack = u - Jack.Inst.ParametricTransform.u;
            initialWaitTime -= UpdateMgr.Inst.deltaTime;
        }

        // Pickups still more than 5 ahead first jitter randomly for 0.5 s, or 0.25 s if within 15
        // units; 10 units ahead gives 0.25 s.
        if (uDistFromJack > 5f)
        {
            Transform root = transform;

            float delay = 0.5f;

            if (uDistFromJack < 15f)
            {
                delay *= 0.5f;
            }

            for (float t = 0f; t < delay; t += UpdateMgr.Inst.deltaTime)
            {
                root.position += Random.onUnitSphere * 7f * UpdateMgr.Inst.deltaTime;
                yield return null;
            }
        }

        // Pulls for at most 1 s; a player contact meanwhile sets mCollected and ends the loop.
        float timeout = 1f;

        while (mCollected == false && timeout > 0f)
        {
            uDistFromJack = u - Jack.Inst.ParametricTransform.u;

            float rate;

            // Behind Jack uses 0.999999; ahead, RescaleClamped maps distance 5 to 0.9999 and 20 to
            // 0.9, clamped outside that range.
            if (uDistFromJack < 0f)
                rate = 0.999999f;
            else
                rate = MathUtil.RescaleClamped(uDistFromJack, 5f, 20f, 0.9999f, 0.9f);

            ParametricCoords newCoords = ParametricCoords.EaseTowards(coords, Jack.Inst.ParametricTransform.coords, rate, UpdateMgr.Inst.deltaTime * 2f);
            v = newCoords.v;
            r = newCoords.r;

            // v and r take the eased values directly, but u moves only halfway to the eased u each
            // frame.
            u = MathUtil.Lerp(u, newCoords.u, 0.5f);

            ApplyToTransform();

            timeout -= UpdateMgr.Inst.deltaTime;

            yield return null;
        }

        // If the timeout ran out first, collect anyway.
        if (mCollected == false)
        {
            mCollected = true;
            UpdateMgr.Inst.StartSequence(this, DoCollect(Jack.Inst.ParametricTransform.target));
        }
    }
    
    private IEnumerator DoCollect(Transform playerJoint)
    {
        GetWeapon();

        Jukebox.Inst.PlaySFX("JackWeaponChange", 1.0f);
        
        Jack.Inst.ResetXTap();
        DisablePlacementStreamDespawn();
        DisableAutoDespawnAtDistance();
        
        Transform root = transform;
        
        StartManualRender();
                
        float duration = 0.16f;
        
        for (float t = 0f; t < duration; t += UpdateMgr.Inst.deltaTime)
        {
            float progress = t / duration;

            mInnerRing.localScale = (1f - progress) * mInitialInnerScale;
            mOuterRing.localScale = (1f - progress * progress) * mInitialOuterScale;

            // Offset by WorldDiff, then eased toward the joint with factor 0.999985.
            transform.position = Ease.Towards(root.position + Jack.Inst.WorldDiff, playerJoint.position, 0.999985f);

            yield return null;
        }

        StopManualRender();
        // One more frame passes after manual rendering stops, before unspawning.
        yield return null;

        SpawnMgr.Inst.Unspawn(this);
    }

    /// <summary>
    /// Priority is mechPrefab, then shieldPrefab, then a WeaponMgr pickup; only a successful weapon
    /// pickup calls OnZComboComplete and raises GotWeapon.
    /// </summary>
    private void GetWeapon()
    {
        if (mechPrefab != null)
        {
            Jack.Inst.GetMech(mechPrefab, ammo);
        }

        else if (shieldPrefab)
        {
            Jack.Inst.GetShield(shieldPrefab, ammo);
        }

        else
        {
            if (WeaponMgr.Inst.PickupWeapon(weaponSlot, weaponName, ammo))
            {
                Jack.Inst.OnZComboComplete();
                GameEventMgr.Inst.TriggerEvent(this, GameEventType.GotWeapon, weaponName);
            }
        }
    }

    protected override void OnSleep()
    {
        base.OnSleep();

        // A magnetized pickup put to sleep before collection still grants its weapon.
        if (mMagnetized && mCollected == false)
        {
            mCollected = true;
            GetWeapon();
        }

        mCollected = false;
        mMagnetized = false;

        mInnerRing.localScale = mInitialInnerScale;
        mOuterRing.localScale = mInitialOuterScale;
    }
}

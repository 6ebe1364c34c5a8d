/*
 * Holds Jack's weapon and bomb inventory in one slot array and turns button input into shots and
 * bombs each frame. Primary and Secondary hold the selected entries, and Weapon1..Weapon3 and
 * Bomb1..Bomb3 hold the carried ones; all are references to the shared WeaponEntry objects of the
 * editor array, found by name on pickup. HandleInput applies the selection buttons first, then tap
 * fire and hold-to-charge for the primary, then bombs, then the charge visuals, and returns
 * whether the shooting animation should play. Running out of ammo compacts the inventory slots and
 * reselects. Shooting is allowed only while the SuppressShooting counter is zero, and all weapon
 * timing uses the blended GetTime clock.
 */
using UnityEngine;
using System.Collections.Generic;

public class WeaponMgr : MonoBehaviour
{
    /// <summary>
    /// Max doubles as "no slot": the lookups return it when nothing matches. mCurrent is sized Max
    /// + 1, so indexing with it is valid and reads null, because this class only ever stores null
    /// there.
    /// </summary>
    public enum Slot
    {
        Primary,
        Secondary,
        Weapon1,
        Weapon2,
        Weapon3,
        Weapon4,
        Bomb1,
        Bomb2,
        Bomb3,
        Max
    } ;

    /// <summary>
    /// Set in Awake, so the last WeaponMgr to wake becomes Inst.
    /// </summary>
    static WeaponMgr sInst = null;
    public static WeaponMgr Inst
    {
        get { return sInst; }
    }
    public event Delegates.Action<Slot, WeaponEntry> onSwitchedWeapon;

    // settings
    public const float timeBeforeChargeStart = 0.5f;
    /// <summary>
    /// Together with timeBeforeChargeStart, charge time starts at -0.5 s on each press. Charging
    /// therefore begins after 0.5 s of holding, and full charge needs 1.4 s more, 1.9 s in all on
    /// the GetTime clock.
    /// </summary>
    public const float timeForCharge1 = 0.0f;
    public const float timeForChargeMax = 1.4f;
    public const float slomoImmunity = 0.3f;
    /// <summary>
    /// HandleInput keeps reporting a shot for this long after the last FireBullet.
    /// </summary>
    public const float shootingAnimCooldownTime = 0.25f;
    public float bombCooldownTime = 1.0f;

    // initialize in editor
    public WeaponEntry[] weapons;
    public Transform gunSpawnTransform;
    public ParticleEmitter rayParticles;
    public ParticleEmitter chargeParticles;
    public Transform chargeBall;
    public MechSuit mechPrefab;

    Material chargeMat;

    // state
    bool mChargeWasOn = true;
    /// <summary>
    /// Negative infinity keeps the animation cooldown from applying before the first shot.
    /// </summary>
    float mLastShotTime = float.NegativeInfinity;
    WeaponEntry[] mCurrent = new WeaponEntry[(int)Slot.Max + 1];
    Dictionary<string, WeaponEntry> mNameToWeapon = new Dictionary<string, WeaponEntry>();
    float mNextBulletFireTime = 0.0f;
    float mNextBulletNewPressFireTime = 0.0f;
    /// <summary>
    /// Seconds of shoot-button hold on the GetTime clock. It is negative during the pre-charge
    /// window and is reset to -timeBeforeChargeStart on each press and release.
    /// </summary>
    float mBulletChargeTime = 0.0f;
    float mNextBombFireTime = 0.0f;
    /// <summary>
    /// Nesting count kept by SuppressShooting; shooting is allowed only at zero.
    /// </summary>
    int mSuppressShootingCount = 0;
    [System.NonSerialized]
    public bool disableBonusMech = false;
    /// <summary>
    /// The Jack on the same GameObject, fetched in Awake.
    /// </summary>
    Jack mJack;

    //##########################################################################

    public WeaponEntry Primary
    {
        get { return mCurrent[(int)Slot.Primary]; }
    }
    public WeaponEntry Secondary
    {
        get { return mCurrent[(int)Slot.Secondary]; }
    }
    public WeaponEntry GetAtSlot(Slot slot) { return mCurrent[(int)slot]; }

    /// <summary>
    /// Returns the first empty slot of Weapon1..Weapon3 in order, or Max when all three are full;
    /// Weapon4 is not considered.
    /// </summary>
    public Slot GetFreeWeaponSlot()
    {
        if (mCurrent[(int)Slot.Weapon1] == null) return Slot.Weapon1;
        if (mCurrent[(int)Slot.Weapon2] == null) return Slot.Weapon2;
        if (mCurrent[(int)Slot.Weapon3] == null) return Slot.Weapon3;
        return Slot.Max;
    }

    public Slot GetFreeBombSlot()
    {
        if (mCurrent[(int)Slot.Bomb1] == null) return Slot.Bomb1;
        if (mCurrent[(int)Slot.Bomb2] == null) return Slot.Bomb2;
        if (mCurrent[(int)Slot.Bomb3] == null) return Slot.Bomb3;
        return Slot.Max;
    }

    /// <summary>
    /// Returns the highest occupied of the three slots, or Max when none is. Depletion shifts later
    /// slots down, so this is the last one carried.
    /// </summary>
    public Slot GetLastFullWeaponSlot()
    {
        if (mCurrent[(int)Slot.Weapon3] != null) return Slot.Weapon3;
        if (mCurrent[(int)Slot.Weapon2] != null) return Slot.Weapon2;
        if (mCurrent[(int)Slot.Weapon1] != null) return Slot.Weapon1;
        return Slot.Max;
    }

    public Slot GetLastFullBombSlot()
    {
        if (mCurrent[(int)Slot.Bomb3] != null) return Slot.Bomb3;
        if (mCurrent[(int)Slot.Bomb2] != null) return Slot.Bomb2;
        if (mCurrent[(int)Slot.Bomb1] != null) return Slot.Bomb1;
        return Slot.Max;
    }

    /// <summary>
    /// Matches by name among Weapon1..Weapon3 and returns the first hit, or Max.
    /// </summary>
    public Slot FindEquippedWeapon(string name)
    {
        for (int i = (int)Slot.Weapon1; i <= (int)Slot.Weapon3; ++i)
        {
            WeaponEntry entry = mCurrent[i];
            if (entry != null && entry.name == name)
            {
                return (Slot)i;
            }
        }
        return Slot.Max;
    }

    public Slot FindEquippedBomb(string name)
    {
        for (int i = (int)Slot.Bomb1; i <= (int)Slot.Bomb3; ++i)
        {
            WeaponEntry entry = mCurrent[i];
            if (entry != null && entry.name == name)
            {
                return (Slot)i;
            }
        }
        return Slot.Max;
    }

    /// <summary>
    /// Matches by reference over Weapon1 through Bomb3. Primary and Secondary lie outside that
    /// range, so passing mCurrent[Primary] yields the inventory slot it came from. A null entry
    /// returns Max.
    /// </summary>
    public Slot FindEquippableWeaponOrBomb(WeaponEntry selected)
    {
        if (selected != null)
        {
            for (int i = (int)Slot.Weapon1; i <= (int)Slot.Bomb3; ++i)
            {
                WeaponEntry entry = mCurrent[i];
                if (entry == selected)
                {
                    return (Slot)i;
                }
            }
        }
        return Slot.Max;
    }
    /// <summary>
    /// Mirrors the gate in HandleInput: false while any suppression is held.
    /// </summary>
    public bool CanShoot() { return mSuppressShootingCount == 0; }

    //##########################################################################

    public bool PickupWeapon(Slot slot, string name, int ammo)
    {
        bool unlockBonusMech = false;

        // slot picks the category, Primary for weapons and Secondary for bombs; any other value
        // leaves Max and returns false. A name already carried reuses its slot so ammo stacks;
        // otherwise the first free slot is used.
        Slot newWeaponSlot = Slot.Max;
        if (slot == Slot.Primary)
        {
            newWeaponSlot = FindEquippedWeapon(name);
            if (newWeaponSlot == Slot.Max)
            {
                newWeaponSlot = GetFreeWeaponSlot();
            }

            // The bonus mech is granted only when the first weapon goes into an empty Weapon1
            // while LevelStats reports the mech unlocked. The recursive call adds a MechSuit bomb
            // with 1 ammo.
            if (newWeaponSlot == Slot.Weapon1 && mCurrent[(int)Slot.Weapon1] == null &&
                LevelStats.Inst.mechUnlocked)
            {
                unlockBonusMech = true;
            }
        }
        if (slot == Slot.Secondary)
        {
            newWeaponSlot = FindEquippedBomb(name);
            if (newWeaponSlot == Slot.Max)
            {
                newWeaponSlot = GetFreeBombSlot();
            }
        }

        if (newWeaponSlot != Slot.Max)
        {
            if (unlockBonusMech && !disableBonusMech)
            {
                // always unlock mech secondary with primary
                PickupWeapon(Slot.Secondary, "MechSuit", 1);
            }

            // Auto-equips into Primary/Secondary only while that inventory (weapons or bombs) is
            // not full. ChangeWeapon(Slot,string) fires no SwitchWeapon event.
            if (mCurrent[(int)(slot == Slot.Primary ? Slot.Weapon3 : Slot.Bomb3)] == null)
            {
                ChangeWeapon(slot, name);
            }
            // The fullness check above runs before this call fills the inventory slot, so a third
            // distinct weapon still auto-equips.
            ChangeWeapon(newWeaponSlot, name);

            // Ammo goes onto the shared entry, so Primary, which holds the same reference, sees
            // the new count. When all slots are full and the name isn't carried, false is returned
            // and nothing is added.
            mCurrent[(int)newWeaponSlot].ammoCount += ammo;
            return true;
        }

        return false;
    }

    //##########################################################################

    public bool ChangeWeapon(Slot slot, string name)
    {
        if (slot == Slot.Max)
        {
            return false;
        }

        // A null or empty name clears the slot, and the name checks come first so the dictionary
        // lookup never sees null. An unknown name leaves the slot unchanged and returns false.
        WeaponEntry newEntry = null;
        if ((name == null) || (name == string.Empty) ||
            (mNameToWeapon.TryGetValue(name, out newEntry)))
        {
            if (mCurrent[(int)slot] != newEntry)
            {
                // Only a Primary change between empty and non-empty touches the counter: losing
                // the weapon suppresses once and gaining one releases once, which balances the
                // suppression taken in Start.
                if (slot == Slot.Primary && ((mCurrent[(int)slot] == null) != (newEntry == null)))
                {
                    SuppressShooting(newEntry == null);
                }

                mCurrent[(int)slot] = newEntry;
                return true;
            }
        }

        return false;
    }

    public bool ChangeWeapon(Slot slot, WeaponEntry next)
    {
        if (slot == Slot.Max)
        {
            return false;
        }

        // Follows the same rules as the name overload, but also raises SwitchWeapon with the new
        // name, or an empty string when cleared. Returns true only if the slot's entry changed.
        if (mCurrent[(int)slot] != next)
        {
            if (slot == Slot.Primary && ((mCurrent[(int)slot] == null) != (next == null)))
            {
                SuppressShooting(next == null);
            }

            mCurrent[(int)slot] = next;

            GameEventMgr.Inst.TriggerEvent(this, GameEventType.SwitchWeapon,
                next == null ? string.Empty : next.name);
            
            return true;
        }

        return false;
    }

    public bool ChangeWeapon(Slot slot, Slot equipSlot)
    {
        if (equipSlot == Slot.Max)
        {
            return false;
        }
        // The sound plays even when the slot already holds that entry. An empty equipSlot passes
        // null and empties the target slot.
        Jukebox.Inst.PlaySFX("JackWeaponChange", 1.0f);
        return ChangeWeapon(slot, mCurrent[(int)equipSlot]);
    }

    //##########################################################################

    public bool SelectNextWeaponOrBomb(Slot type)
    {
        // Steps forward through the occupied slots of the current entry's category and wraps to
        // slot 1. With Weapon1 and Weapon2 filled and Primary on Weapon2, Weapon3 is empty, so it
        // wraps to Weapon1. If the current entry is in no inventory slot, curType stays Max and
        // the target is set to the null read from mCurrent[Max].
        Slot curType = FindEquippableWeaponOrBomb(mCurrent[(int)type]);
        if (curType == Slot.Weapon1)
        {
            curType = (mCurrent[(int)Slot.Weapon2] != null) ? Slot.Weapon2 : Slot.Weapon1;
        }
        else if (curType == Slot.Weapon2)
        {
            curType = (mCurrent[(int)Slot.Weapon3] != null) ? Slot.Weapon3 : Slot.Weapon1;
        }
        else if (curType == Slot.Weapon3)
        {
            curType = Slot.Weapon1;
        }
        else if (curType == Slot.Bomb1)
        {
            curType = (mCurrent[(int)Slot.Bomb2] != null) ? Slot.Bomb2 : Slot.Bomb1;
        }
        else if (curType == Slot.Bomb2)
        {
            curType = (mCurrent[(int)Slot.Bomb3] != null) ? Slot.Bomb3 : Slot.Bomb1;
        }
        else if (curType == Slot.Bomb3)
        {
            curType = Slot.Bomb1;
        }

        return ChangeWeapon(type, mCurrent[(int)curType]);
    }

    public bool SelectPreviousWeaponOrBomb(Slot type)
    {
        // Mirror of the forward step: slot 1 wraps to the last occupied slot, falling back to slot
        // 1 when none is carried. Slot 3 steps to slot 2 only if slot 2 is occupied.
        Slot curType = FindEquippableWeaponOrBomb(mCurrent[(int)type]);
        if (curType == Slot.Weapon1)
        {
            curType = GetLastFullWeaponSlot();
            if (curType == Slot.Max) curType = Slot.Weapon1;
        }
        else if (curType == Slot.Weapon2)
        {
            curType = Slot.Weapon1;
        }
        else if (curType == Slot.Weapon3)
        {
            curType = (mCurrent[(int)Slot.Weapon2] != null) ? Slot.Weapon2 : Slot.Weapon1;
        }
        else if (curType == Slot.Bomb1)
        {
            curType = GetLastFullBombSlot();
            if (curType == Slot.Max) curType = Slot.Bomb1;
        }
        else if (curType == Slot.Bomb2)
        {
            curType = Slot.Bomb1;
        }
        else if (curType == Slot.Bomb3)
        {
            curType = (mCurrent[(int)Slot.Bomb2] != null) ? Slot.Bomb2 : Slot.Bomb1;
        }

        return ChangeWeapon(type, mCurrent[(int)curType]);
    }

    //##########################################################################

    public float GetCurrentChargeAmount()
    {
        // Maps timeForCharge1..timeForChargeMax seconds of charge to 0..1; negative (pre-charge) time
        // reads as 0.
        return MathUtil.RescaleClamped(mBulletChargeTime, timeForCharge1, timeForChargeMax, 0.0f, 1.0f);
    }

    //##########################################################################

    void Awake()
    {
        sInst = this;
        mJack = GetComponent<Jack>();
        // Each entry gets its array index, and this map serves ChangeWeapon(Slot,string);
        // Dictionary.Add throws if two entries share a name.
        for (int i = 0; i < weapons.Length; ++i)
        {
            weapons[i].index = i;
            mNameToWeapon.Add(weapons[i].name, weapons[i]);
        }

        if (chargeBall != null)
        {
            MeshRenderer mr = chargeBall.GetComponentInChildren<MeshRenderer>();
            if (mr != null)
            {
                // The charge ball gets its own material copy so the per-frame SetVector and colour
                // changes stay on this instance. It is hidden only when a renderer was found.
                chargeMat = new Material(mr.sharedMaterial);
                mr.sharedMaterial = chargeMat;

                chargeBall.gameObject.active = false;
            }
        }
    }

    void Start()
    {
        // Starting without a primary suppresses once; the first ChangeWeapon that gives Primary an
        // entry releases it.
        if (mCurrent[(int)Slot.Primary] == null)
        {
            SuppressShooting(true);
        }
    }

    //##########################################################################

    public bool HandleInput()
    {
        bool shot = false;
        bool chargeSoundTrigger = false;

        // Selection runs before firing so a shot this frame already uses the new choice.
        if (ButtonMgr.Inst.switchWeaponButton.IsJustPressed)
        {
            SelectNextWeaponOrBomb(Slot.Primary);
        }
        if (ButtonMgr.Inst.switchBombButton.IsJustPressed)
        {
            SelectNextWeaponOrBomb(Slot.Secondary);
        }
      
        if (ButtonMgr.Inst.selectWeapon1Button.IsJustPressed)
        {
            ChangeWeapon(Slot.Primary, Slot.Weapon1);
        }
        if (ButtonMgr.Inst.selectWeapon2Button.IsJustPressed)
        {
            ChangeWeapon(Slot.Primary, Slot.Weapon2);
        }
        if (ButtonMgr.Inst.selectWeapon3Button.IsJustPressed)
        {
            ChangeWeapon(Slot.Primary, Slot.Weapon3);
        }
        if (ButtonMgr.Inst.selectBomb1Button.IsJustPressed)
        {
            ChangeWeapon(Slot.Secondary, Slot.Bomb1);
        }
        if (ButtonMgr.Inst.selectBomb2Button.IsJustPressed)
        {
            ChangeWeapon(Slot.Secondary, Slot.Bomb2);
        }
        if (ButtonMgr.Inst.selectBomb3Button.IsJustPressed)
        {
            ChangeWeapon(Slot.Secondary, Slot.Bomb3);
        }
        
        bool isChargeBallOn = false;

        // Boosting or any suppression skips the whole primary block, which leaves the charge ball
        // off this frame.
        if (!mJack.IsBoosting && mSuppressShootingCount == 0)
        {
            WeaponEntry weapon = mCurrent[(int)Slot.Primary];
            if (ButtonMgr.Inst.shootButton.IsPressed)
            {
                float time = GetTime();
                float deltaTime = GetDeltaTime();
                bool newPress = ButtonMgr.Inst.shootButton.IsJustPressed;

                // A press rewinds charge time to -0.5 s. While it is negative the weapon
                // tap-fires: a fresh press waits on newPressCoolDownTime and a held button on
                // coolDownTime. Once it passes zero no more tap shots come and the charge builds
                // instead.
                if (newPress)
                {
                    mBulletChargeTime = -timeBeforeChargeStart;
                }
                else if (mBulletChargeTime > 0.0f)
                {
                    // Set while the button is held past the start of charging, which makes the
                    // method return false.
                    chargeSoundTrigger = true;
                }

                if (mBulletChargeTime < 0.0f)
                {
                    // do firing

                    if (time >= (newPress ? mNextBulletNewPressFireTime : mNextBulletFireTime))
                    {
                        FireBullet(0.0f, newPress);
                    }
                }

                mBulletChargeTime += deltaTime;

                // Negative ammo passes the != 0 test, so it counts as unlimited here and in the
                // decrement checks, which subtract only from ammo of zero or more.
                if (weapon != null && weapon.ammoCount != 0 && weapon.isChargeable && mBulletChargeTime > 0.0f)
                {
                    isChargeBallOn = true;

                    float chargeAmt = GetCurrentChargeAmount();
                    bool maxCharge = chargeAmt >= 1.0f;

                    if (chargeParticles != null)
                    {
                        chargeParticles.transform.rotation = mJack.Root.rotation;
                        // At full charge the particles grow to three times their size.
                        float size = maxCharge ? 3.0f : 1.0f;
                        chargeParticles.minSize = size;
                        chargeParticles.maxSize = size;
                    }

                    if (chargeBall != null)
                    {
                        float scaleAmt = chargeAmt;
                        chargeBall.localScale = Vector3.one * scaleAmt;
                        if (chargeMat != null)
                        {
                            // In the rim vector, x and y grow with charge and z falls as
                            // 0.75/(scale+0.01), about 0.74 at full charge. At full charge z jumps
                            // to 1 on about half the frames at random.
                            Vector4 vec = new Vector4(0.75f * chargeAmt, 3.0f * chargeAmt,
                                0.75f / (scaleAmt + 0.01f), 0);
                            if (maxCharge && Random.value < 0.5f)
                            {
                                vec.z = 1.0f;
                            }
                            chargeMat.SetVector("_RimFillFactor", vec);
                            chargeMat.color = MathUtil.Lerp(weapon.chargeBallColorInitial,
                                weapon.chargeBallColorFinal, chargeAmt);
                        }

                        // The ball jitters within 5% of its scale and is pushed forward along x by
                        // 0.275 times the scale, so at full charge x lands in 0.225..0.325.
                        Vector3 offset = Random.onUnitSphere * (0.05f * scaleAmt);
                        offset.x += scaleAmt * 0.25f + 0.025f * scaleAmt;
                        chargeBall.localPosition = offset;
                    }
                }
                shot = true;
            }
            else
            {
                // On release, a chargeable weapon with ammo fires one loud shot at the current
                // charge level when charge time is above zero. A release still in the pre-charge
                // window fires nothing extra, since the press already fired. The timer then
                // rewinds.
                if (weapon != null && weapon.ammoCount != 0 && weapon.isChargeable && mBulletChargeTime > 0.0f)
                {
                    if (mBulletChargeTime < 0.0f)
                    {
                        FireBullet(0.0f, true);
                    }
                    else
                    {
                        FireBullet(GetCurrentChargeAmount(), true);
                    }

                    shot = true;
                }

                mBulletChargeTime = -timeBeforeChargeStart;
            }
        }

        // Any bomb select button also fires, right after the selection above. With Secondary
        // empty, Bomb1 is equipped first.
        if (ButtonMgr.Inst.bombButton.IsJustPressed ||
            ButtonMgr.Inst.selectBomb1Button.IsJustPressed ||
            ButtonMgr.Inst.selectBomb2Button.IsJustPressed ||
            ButtonMgr.Inst.selectBomb3Button.IsJustPressed)
        {
            WeaponEntry weapon = mCurrent[(int)Slot.Secondary];
            if (weapon == null && mCurrent[(int)Slot.Bomb1] != null)
            {
                ChangeWeapon(Slot.Secondary, Slot.Bomb1);
                weapon = mCurrent[(int)Slot.Bomb1];
            }
            if (weapon != null && weapon.ammoCount != 0)
            {
                float time = GetTime();
                if (time >= mNextBombFireTime)
                {
                    // For MechSuit, coolDownTime is also passed to GetMech, but the next bomb is
                    // capped at 3 s away; with coolDownTime 10, another bomb is allowed 3 s later.
                    mNextBombFireTime = time + weapon.coolDownTime;

                    ParametricCoords startingCoords = new ParametricCoords(2.0f, 0.0f, 0.0f);
                    if (weapon.name == "MechSuit")
                    {
                        Jack.Inst.GetMech(mechPrefab, weapon.coolDownTime);
                        mNextBombFireTime = MathUtil.Min(mNextBombFireTime, time + 3.0f);
                    }
                    else
                    {
                        Bullet.Shoot(weapon.prefab, 0f, mJack.ParametricTransform, startingCoords, false, null);
                        UpdateMgr.Inst.Slomo(0.1f, 1.0f, 0.9999995f, false);
                    }
					
                    // An emptied bomb's slot is cleared and later slots shift down: emptying Bomb1
                    // with all three full moves Bomb2 to Bomb1 and Bomb3 to Bomb2, then clears
                    // Bomb3. Secondary is then set straight to the last occupied bomb, or to null
                    // via mCurrent[Max], without a SwitchWeapon event.
                    if (weapon.ammoCount >= 0)
                    {
                        weapon.ammoCount--;
                        if (weapon.ammoCount <= 0)
                        {
                            weapon.ammoCount = 0;

                            Slot curType = FindEquippableWeaponOrBomb(weapon);
                            mCurrent[(int)curType] = null;

                            if (curType == Slot.Bomb1)
                            {
                                mCurrent[(int)Slot.Bomb1] = mCurrent[(int)Slot.Bomb2];
                            }
                            if (curType == Slot.Bomb1 || curType == Slot.Bomb2)
                            {
                                mCurrent[(int)Slot.Bomb2] = mCurrent[(int)Slot.Bomb3];
                            }
                            if (curType == Slot.Bomb1 || curType == Slot.Bomb2 || curType == Slot.Bomb3)
                            {
                                mCurrent[(int)Slot.Bomb3] = null;
                            }

                            mCurrent[(int)Slot.Secondary] = mCurrent[(int)GetLastFullBombSlot()];
                        }
                    }

                    GameEventMgr.Inst.TriggerEvent(this, GameEventType.FireWeapon, weapon.name);
                }
            }
        }

        // Visibility and emission are touched only when the charge state changes.
        if (mChargeWasOn != isChargeBallOn)
        {
            if (chargeBall != null)
            {
                chargeBall.gameObject.active = isChargeBallOn;
            }
            if (chargeParticles != null)
            {
                chargeParticles.emit = isChargeBallOn;
            }
        }
        mChargeWasOn = isChargeBallOn;

        // The shooting animation stays on for shootingAnimCooldownTime after the last shot, even
        // when nothing fires this frame.
        if (!shot)
        {
            if (GetTime() < mLastShotTime + shootingAnimCooldownTime)
            {
                shot = true;
            }
        }

        return shot && !chargeSoundTrigger;
    }

    //##########################################################################

    public void SuppressShooting(bool suppress)
    {
        // A nested counter: the gun hides and a clank effect plays on 0 to 1, and the gun shows
        // again with another clank on 1 to 0. A release at zero is ignored, so the count never
        // goes negative.
        if (suppress)
        {
            ++mSuppressShootingCount;

            if (mSuppressShootingCount == 1)
            {
                gunSpawnTransform.renderer.enabled = false;

                if (EnemyMgr.Inst != null)
                {
                    ExplosionHelper.Show(EnemyMgr.Inst.clankPrefab, gunSpawnTransform.position,
                        mJack.Root.rotation, string.Empty);
                }
            }
        }
        else if (mSuppressShootingCount > 0)
        {
            --mSuppressShootingCount;

            if (mSuppressShootingCount == 0)
            {
                gunSpawnTransform.renderer.enabled = true;

                if (EnemyMgr.Inst != null)
                {
                    ExplosionHelper.Show(EnemyMgr.Inst.clankPrefab, gunSpawnTransform.position,
                        mJack.Root.rotation, string.Empty);
                }
            }
        }
    }

    //##########################################################################

    void FireBullet(float chargeLevel, bool loud)
    {
        // Falls back to Weapon1 when Primary is empty; with no weapons at all, nothing fires.
        WeaponEntry entry = mCurrent[(int)Slot.Primary];
        if (entry == null && mCurrent[(int)Slot.Weapon1] != null)
        {
            ChangeWeapon(Slot.Primary, Slot.Weapon1);
            entry = mCurrent[(int)Slot.Weapon1];
        }

        if (entry == null) return;

        FireBullet(entry, chargeLevel, loud);
    }

    public void FireBullet(WeaponEntry entry, float chargeLevel, bool loud)
    {
        float time = GetTime();
        // Both cooldowns restart from this shot, whichever kind it was.
        mNextBulletFireTime = time + entry.coolDownTime;
        mNextBulletNewPressFireTime = time + entry.newPressCoolDownTime;

        // Shots start two units ahead in u. fireAtGunPosition shifts v by the sideways offset of
        // the charge ball, or of the gun transform, in Jack's local space. A customFireJoint's
        // local offset is converted to a parametric offset, and its v is multiplied by the tube
        // circumference 2πr.
        ParametricCoords startingCoords = new ParametricCoords(2.0f, 0.0f, 0.0f);
        if (entry.fireAtGunPosition)
        {
            Transform xform = chargeBall;
            if (xform == null)
            {
                xform = gunSpawnTransform;
            }
            if (xform != null)
            {
                startingCoords.v += mJack.Root.InverseTransformPoint(xform.position).x;
            }
        }
        else if (entry.customFireJoint != null)
        {
            Vector3 offset = mJack.Root.InverseTransformPoint(entry.customFireJoint.position);
            ParametricCoords dp = mJack.ParametricTransform.GetParametricOffsetFromEuclidOffset(offset);
            dp.v *= mJack.ParametricTransform.GetCurrentTubeRadius() * Mathf.PI * 2.0f;
            startingCoords += dp;
        }

        Bullet newBullet = null;

        // MechSuit as primary spawns no bullet, so the ammo step below takes one.
        if (entry.name == "MechSuit")
        {
            Jack.Inst.GetMech(mechPrefab, entry.coolDownTime);
        }
        else
        {
            newBullet = Bullet.Shoot(entry.prefab, chargeLevel, mJack.ParametricTransform, startingCoords, false, null);
        }

        if (entry.ammoCount >= 0)
        {
            // Multi-shot bullet types spend numBulletsShot instead of one.
            if (newBullet is ChargeBullet)
            {
                entry.ammoCount -= ((ChargeBullet)newBullet).numBulletsShot;
            }
            else if (newBullet is ChargeRocket)
            {
                entry.ammoCount -= ((ChargeRocket)newBullet).numBulletsShot;
            }
            else if (newBullet is Laser)
            {
                entry.ammoCount -= ((Laser)newBullet).numBulletsShot;
            }
            else
            {
                entry.ammoCount -= 1;
            }
            if (entry.ammoCount <= 0)
            {
                entry.ammoCount = 0;

                // Primary lies outside FindEquippableWeaponOrBomb's range, so it still holds the
                // emptied entry after compaction. ChangeWeapon then moves it to the last occupied
                // weapon, raising SwitchWeapon, or to null, which suppresses shooting.
                Slot curType = FindEquippableWeaponOrBomb(entry);
                mCurrent[(int)curType] = null;

                if (curType == Slot.Weapon1)
                {
                    mCurrent[(int)Slot.Weapon1] = mCurrent[(int)Slot.Weapon2];
                }
                if (curType == Slot.Weapon1 || curType == Slot.Weapon2)
                {
                    mCurrent[(int)Slot.Weapon2] = mCurrent[(int)Slot.Weapon3];
                }
                if (curType == Slot.Weapon1 || curType == Slot.Weapon2 || curType == Slot.Weapon3)
                {
                    mCurrent[(int)Slot.Weapon3] = null;
                }

                ChangeWeapon(Slot.Primary, mCurrent[(int)GetLastFullWeaponSlot()]);
            }
        }

        // Loud shots, which are new presses and charged releases, play soundFxLoud with a full
        // emit; held repeats use soundFx and 6 particles.
        if (loud)
        {
            if (entry.soundFxLoud != null && entry.soundFxLoud != string.Empty)
            {
                Jukebox.Inst.PlaySFX(entry.soundFxLoud, 1.0f);
            }

            if (rayParticles != null)
            {
                rayParticles.transform.rotation = mJack.Root.rotation;
                rayParticles.Emit();
            }
        }
        else
        {
            if (entry.soundFx != null && entry.soundFx != string.Empty)
            {
                Jukebox.Inst.PlaySFX(entry.soundFx, 1.0f);
            }

            if (rayParticles != null)
            {
                rayParticles.transform.rotation = mJack.Root.rotation;
                rayParticles.Emit(6);
            }
        }

        mLastShotTime = GetTime();

        GameEventMgr.Inst.TriggerEvent(this, GameEventType.FireWeapon, entry.name);
        // Above 0.75 charge, about 1.05 s into charging, an extra FireChargedShot event follows.
        if (chargeLevel > 0.75f)
        {
            GameEventMgr.Inst.TriggerEvent(this, GameEventType.FireChargedShot, entry.name);
        }
    }

    //##########################################################################

    public void OnTakeDamage(float amount)
    {
        // Damage knocks accumulated charge back to zero, so after 1.2 s of charging a hit leaves
        // charge amount 0 and the charge must build again; the pre-charge window is left alone.
        // Zero or negative amounts are ignored.
        if (amount <= 0.0f) return;

        if (mBulletChargeTime > 0.0f)
        {
            mBulletChargeTime = 0.0f;
        }
    }

    //##########################################################################

    float GetTime()
    {
        // The weapon clock blends 70% of UpdateMgr.time with 30% of unscaledCappedTime. If game
        // time runs at a tenth of the unscaled rate, this clock runs at 0.07 + 0.3 = 0.37 of it,
        // so cooldowns and charging slow less than the world during slomo.
        return UpdateMgr.Inst.time * 0.7f + UpdateMgr.Inst.unscaledCappedTime * slomoImmunity;
    }

    float GetDeltaTime()
    {
        // The per-frame counterpart of GetTime with the same weights, used to accumulate charge
        // time.
        return UpdateMgr.Inst.deltaTime * 0.7f + UpdateMgr.Inst.unscaledCappedDeltaTime * slomoImmunity;
    }
}

/*
 * Runs a small flying enemy whose dropped item is pulled toward the player. OnWake fills in any
 * behavior delegate not already set. On the first wake it hooks collisions and saves the wings'
 * rest rotations and the default drop prefab. Each wake picks the drop prefab, places the enemy
 * near Jack's v, and starts two endless sequences for wing flapping and body bobbing. Any attack
 * begun more than 20 seconds after waking becomes the exit pattern and unspawns the enemy.
 */
using System.Collections;
using UnityEngine;

public class weaponBarrel : Enemy
{
    public float spinTime = 0.25f;
    public float bounceTime = 0.25f;
    private float mAngleSpeed;
    public Transform wingleft;
    public Transform wingright;
    public Transform body;
    public Vector3 GunOffset;
    private ParametricTransform defaultDropItemPrefab;


    private float mSpawnTime;

    private Quaternion mOriginalRotationLeft;
    private Quaternion mOriginalRotationRight;

    string defaultWeaponName;
    override protected void OnWake(bool firstTime)
    {
        // Only empty delegates are filled, so any assigned before waking are kept.
        if (mDefault == null)
        {
            mDefault = DoDefaultSequence;
        }
        if (mRetreat == null)
        {
            mRetreat = RetreatLogic;
        }
        if (mCustom == null)
        {
            mCustom = DoCustomIntroSequence;
        }
        if (mIdle == null)
        {
            mIdle = IdleLogic;
        }
        if (mAttack == null)
        {
            mAttack = AttackLogic;
        }
        base.OnWake(firstTime);
        if (firstTime)
        {
            CollisionBody.SetupCallbacks(this, OnCollisionShared, null);
            mOriginalRotationLeft = wingleft.localRotation;
            mOriginalRotationRight = wingright.localRotation;

            defaultDropItemPrefab = this.dropItemPrefab;
            onDroppedItem += OnDroppedItem;
        }

        // A customReference replaces the drop item for this wake; otherwise the prefab saved on
        // the first wake is restored.
        if (customReference == null)
        {
            dropItemPrefab = defaultDropItemPrefab;
        }
        else
        {
            dropItemPrefab = customReference;
        }

        mAngleSpeed = Random.Range(-0.4f, 0.4f);
        // Starts at Jack's v, offset by half the random value, e.g. 0.3 gives Jack's v minus 0.15,
        // so the spread is ±0.2.
        v = -mAngleSpeed * 0.5f + mJack.ParametricTransform.v;

        SnapToGround();
        ApplyToTransform();

        // Stays invulnerable until OpenUpLogic first runs and sets mVulnerable.
        mVulnerable = false;

        UpdateMgr.Inst.StartSequence(this, OpenUpLogic());
        UpdateMgr.Inst.StartSequence(this, HeadbobLogic());
        mSpawnTime = UpdateMgr.Inst.time;
    }

    protected IEnumerator DoCustomIntroSequence()
    {
        AttackPattern pattern = GetAttackPattern("Intro");

        StartAttackPattern(pattern, true, true);

        while (true)
        {
            float cur = MoveAttackPattern(pattern);

            // When the intro pattern is at 0.3, StartEnemyIntro is called.
            if (pattern.IsAt(0.3f))
            {
                StartEnemyIntro();
            }

            // A negative result from MoveAttackPattern ends the pattern.
            if (cur < 0)
            {
                break;
            }

            pattern.DBG_Draw(this);
            yield return null;
        }

        EndAttackPattern(pattern);

        EndCustomIntro();

        SpawnMgr.Inst.Unspawn(this);
    }

    private IEnumerator OpenUpLogic()
    {
        mVulnerable = true;
        float randomPhase = Random.Range(0.0f, 2.0f * Mathf.PI);
        float wingSpeed = Random.Range(9f, 11f);
        while (true)
        {
            // The wings swing opposite ways by up to 30 degrees about local z, with a random phase
            // and a speed of 9 to 11 radians per second. The rest rotation is restored first, so
            // the turns do not pile up.
            float osc = Mathf.Sin(UpdateMgr.Inst.time * wingSpeed + randomPhase);
            wingleft.localRotation = mOriginalRotationLeft;
            wingleft.Rotate(new Vector3(0, 0, 1), -osc * 30);

            wingright.localRotation = mOriginalRotationRight;
            wingright.Rotate(new Vector3(0, 0, 1), +osc * 30);

            yield return null;
        }
    }

    private IEnumerator HeadbobLogic()
    {
        while (true)
        {
            // Bobs ±0.15 at 7 radians per second; the y scale pulses between 0.875 and 1.125 at 8,
            // except on the Low graphics setting.
            body.localPosition = new Vector3(0, Mathf.Sin(UpdateMgr.Inst.time * 7) * 0.15f, 0);
            if (Options.Inst.graphicSetting != GraphicSetting.Low)
            {
                body.localScale = new Vector3(1, Mathf.Sin(UpdateMgr.Inst.time * 8) * 0.125f + 1, 1);
            }
            yield return null;
        }
    }

    /// <summary>
    /// Waits a random 0.5 to 2 seconds of UpdateMgr time, then ends.
    /// </summary>
    protected IEnumerator IdleLogic()
    {
        float time = 0;
        float randomWait = 0f;
        time = 0;
        randomWait = UnityEngine.Random.Range(0.5f, 2.0f);
        while (time < randomWait)
        {
            time += UpdateMgr.Inst.deltaTime;
            yield return null;
        }
    }

    protected IEnumerator AttackLogic(string attackPattern)
    {
        // With no exit pattern the enemy unspawns at once.
        if ((UpdateMgr.Inst.time - mSpawnTime) > 20)
        {
            AttackPattern pattern = GetAttackPattern("exit");
            if (pattern == null)
            {
                SpawnMgr.Inst.Unspawn(this);
                yield break;
            }

            StartAttackPattern(pattern, false, true);
            while (true)
            {
                float cur = MoveAttackPattern(pattern);

                if (cur < 0)
                {
                    break;
                }

                pattern.DBG_Draw(this);
                yield return null;
            }
            EndAttackPattern(pattern);

            SpawnMgr.Inst.Unspawn(this);

            yield break;
        }

        AttackPattern attack = GetAttackPattern(attackPattern);

        // An unknown name falls back to a random pattern; with none at all, the attack ends
        // immediately.
        if (attack == null)
        {
            attack = GetRandomAttackPattern();
        }
        if (attack == null)
        {
            EndAttack();
            yield break;
        }

        StartAttackPattern(attack);

        while (true)
        {
            float cur = MoveAttackPattern(attack);

            if (cur < 0)
            {
                break;
            }

            attack.DBG_Draw(this);
            yield return null;
        }

        EndAttackPattern(attack);

        EndAttack();
    }

    private void OnDroppedItem(ParametricTransform dropped)
    {
        WeaponCollectible item = dropped.GetComponentInChildren<WeaponCollectible>();
        if (item != null)
        {
            // Any WeaponCollectible inside the dropped item is magnetized.
            item.Magnetize();
        }
    }
}

/*
 * A stationary, pooled three-turret enemy that aims its head at Jack, bobs in place and fires from
 * each turret on its own timer. OnWake restores the turret poses, HP and freeze count, then starts
 * HeadbobLogic as an endless sequence and keeps its handle. Stasis hits start DoFreeze coroutines,
 * which pause that handle and count overlapping freezes so the last one to end resumes it.
 * Damaging hits lower mHP, show an effect and spawn a drop item; the enemy unspawns at zero HP.
 */
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(CollisionBody))]
public class StationaryEnemy : ParametricTransform
{
    /// <summary>
    /// When false, plain bullets bounce off while bombs, damaging explosions and sleep-stream
    /// attacks still deal damage; each wake sets it to true.
    /// </summary>
    private bool mVulnerable = false;

    public Transform body;
    public Transform carriage;
    public Transform turret1;
    public Transform turret2;
    public Transform turret3;

    public Transform upper; //head

    public ParametricTransform dropItemPrefab;
    public Bullet bullet;

    /// <summary>
    /// The configured maximum; hits reduce the mHP copy, which is restored from this value on each
    /// wake.
    /// </summary>
    public int HP = 3;
    public float bounceTime = 0.25f;
    public float spinTime = 0.5f;	// Per full spin

    /// <summary>
    /// HeadbobLogic clears this once Jack comes within 30 units along the spline, so the intro
    /// starts only once until this is set again.
    /// </summary>
    [PerBar]
    public bool enemyIntro = false;

    /// <summary>
    /// Captured on the first wake and reapplied before every Rotate, so the turret swing stays
    /// relative to the authored pose instead of accumulating.
    /// </summary>
    private Quaternion mOriginalRotationTurret1;
    private Quaternion mOriginalRotationTurret2;
    private Quaternion mOriginalRotationTurret3;

    private CoroutineHandle mMainSequence;
    private int mHP;
    /// <summary>
    /// Counts running DoFreeze coroutines; the main sequence resumes only when this drops back to
    /// zero.
    /// </summary>
    private int mFreezeCount;

    private EnemyIntroFX mEnemyIntro;

    protected override void OnWake(bool firstTime)
    {
        base.OnWake(firstTime);

        if (firstTime)
        {
            mEnemyIntro = GetComponent<EnemyIntroFX>();
            CollisionBody.SetupCallbacks(this, OnCollision);

            mOriginalRotationTurret1 = turret1.localRotation;
            mOriginalRotationTurret2 = turret2.localRotation;
            mOriginalRotationTurret3 = turret3.localRotation;
        }
        else
        {
            // Pooled reuse can leave turrets mid-swing from the previous life, so later wakes put
            // them back to the captured pose.
            turret1.localRotation = mOriginalRotationTurret1;
            turret2.localRotation = mOriginalRotationTurret2;
            turret3.localRotation = mOriginalRotationTurret3;
        }

        if (mEnemyIntro != null)
        {
            mEnemyIntro.Initialize(firstTime);
        }

        mVulnerable = true;
        mFreezeCount = 0;
        // Stored so DoFreeze can pause and resume this sequence.
        mMainSequence = UpdateMgr.Inst.StartSequence(this, HeadbobLogic());
        mHP = HP;
    }

    protected override void OnSleep()
    {
        base.OnSleep();

        if (mEnemyIntro != null)
        {
            mEnemyIntro.Uninitialize();
        }
    }

    protected IEnumerator DoFreeze(float duration = 8f)
    {
        // The head-bob and firing sequence is paused so a frozen enemy stops moving and shooting,
        // until the last of overlapping freezes ends.
        mFreezeCount++;
        mMainSequence.Pause(true);
        // Holds last frame's jitter so each frame swaps it for a new one instead of drifting.
        Vector3 prevExtra = Vector3.zero;

        yield return null;

        Transform root = target;

        for (float time = 0; time < duration;)
        {
            // Vibrate
            Vector3 extra = UnityEngine.Random.onUnitSphere * 0.05f;
            // For example, going from jitter (0.05,0,0) to (0,0.05,0) shifts by (-0.05,0.05,0), so
            // the net offset never exceeds one 0.05 jitter.
            root.localPosition += extra - prevExtra;

            yield return null;
            prevExtra = extra;

            time += UpdateMgr.Inst.deltaTime;
        }

        // Remove the last jitter offset
        root.localPosition -= prevExtra;
        // With two overlapping freezes the count goes 2 to 1 when the first ends and stays paused;
        // only the second ending resumes.
        if (--mFreezeCount == 0)
        {
            mMainSequence.Pause(false);
        }
    }

    private IEnumerator HeadbobLogic()
    {
        // random phase + speed
        float randomPhase = UnityEngine.Random.Range(0f, 2f * Mathf.PI);
        // Each turret gets its own phase and speed so the three swings drift out of step.
        float wingSpeed = UnityEngine.Random.Range(9f, 11f);
        float randomPhase2 = UnityEngine.Random.Range(0f, 2f * Mathf.PI);
        float wingSpeed2 = UnityEngine.Random.Range(9f, 11f);
        float randomPhase3 = UnityEngine.Random.Range(0f, 2f * Mathf.PI);
        float wingSpeed3 = UnityEngine.Random.Range(9f, 11f);

        // Attack timer
        float attackTimer = 0;
        // Staggered starts mean turret 3 first fires after about 0.5 s, turret 2 after 0.8 s and
        // turret 1 after 1 s, then each fires once per second.
        float attackTimer2 = 0.2f;
        float attackTimer3 = 0.5f;
        while (true)
        {
            //Turret 1
            if (upper != null)
            {
                Jack jack = Jack.Inst;
                if (jack != null)
                {
                    float uDist = Mathf.Abs(jack.ParametricTransform.GetDiffAlongSplineFrom(coords));
                    // Converts the wrapped v difference, a fraction of the circumference, into arc
                    // length; for example, 0.25 on radius 2 gives about 3.14 units.
                    float vDist = -MathUtil.DiffWrappedPlusMinusHalf(jack.ParametricTransform.v, v) * GetCurrentTubeRadius() * (2f * Mathf.PI);

                    // There is no radial component, so the head turns only across the tube
                    // surface, toward Jack's u and v.
                    Vector3 dirToJack = new Vector3(vDist, 0f, uDist);
                    dirToJack.Normalize();

                    upper.localRotation = Quaternion.LookRotation(dirToJack);

                    if (enemyIntro && uDist < 30)
                    {
                        if (mEnemyIntro != null)
                            UpdateMgr.Inst.StartSequence(this, mEnemyIntro.DoIntro(), SequenceType.RealTime);
                        enemyIntro = false;
                    }
                }
            }

            // Body and carriage use the same bob and squash curves, so they move together; squash
            // is skipped on the low graphics setting.
            body.localPosition = new Vector3(
                0f,
                Mathf.Sin(UpdateMgr.Inst.time * 7f) * 0.15f,
                0f);

            if (Options.Inst.graphicSetting != GraphicSetting.Low)
            {
                body.localScale = new Vector3(
                    1f,
                    Mathf.Sin(UpdateMgr.Inst.time * 8f) * 0.125f + 1f,
                    1f);
            }
            // Carriage
            carriage.localPosition = new Vector3(
                0f,
               Mathf.Sin(UpdateMgr.Inst.time * 7f) * 0.15f,
                0f);

            if (Options.Inst.graphicSetting != GraphicSetting.Low)
            {
                carriage.localScale = new Vector3(
                    1f,
                    Mathf.Sin(UpdateMgr.Inst.time * 8f) * 0.125f + 1f,
                    1f);
            }
            // Turret
            float osc = Mathf.Sin(UpdateMgr.Inst.time * wingSpeed + randomPhase);
            turret1.localRotation = mOriginalRotationTurret1;
            // An osc range of -1 to 1 maps to 0 to -80 degrees about the local x axis.
            turret1.Rotate(Vector3.right, -40f - osc * 40f);

            //increase time 
            attackTimer += UpdateMgr.Inst.deltaTime;

            if (attackTimer > 1)
            {
                //Bullets
                ParametricCoords offset = ParametricCoords.FromVRU(1f, 2f, 0f);
                // The three turrets' shots differ only in the first FromVRU argument: 1, 0 and -1.
                Bullet.Shoot(bullet, 0f, this, offset, false, null);

                Jukebox.Inst.PlaySFX("Laser");

                // Subtracting 1 keeps the overshoot, for example 1.03 becomes 0.03, so frame
                // length does not slow the average rate of one shot per second.
                attackTimer--;
            }

            float osc2 = Mathf.Sin(UpdateMgr.Inst.time * wingSpeed2 + randomPhase2);
            turret2.localRotation = mOriginalRotationTurret2;
            turret2.Rotate(Vector3.right, -40f - osc2 * 40f);

            //increase time 
            attackTimer2 += UpdateMgr.Inst.deltaTime;

            if (attackTimer2 > 1)
            {
                //Bullets
                ParametricCoords offset = ParametricCoords.FromVRU(0f, 2f, 0f);
                Bullet.Shoot(bullet, 0f, this, offset, false, null);
                Jukebox.Inst.PlaySFX("Laser");

                attackTimer2--;
            }

            float osc3 = Mathf.Sin(UpdateMgr.Inst.time * wingSpeed3 + randomPhase3);
            turret3.localRotation = mOriginalRotationTurret3;
            turret3.Rotate(Vector3.right, -40f - osc3 * 40f);

            //increase time 
            attackTimer3 += UpdateMgr.Inst.deltaTime;

            if (attackTimer3 > 1)
            {
                //Bullets
                ParametricCoords offset = ParametricCoords.FromVRU(-1f, 2f, 0f);
                Bullet.Shoot(bullet, 0f, this, offset, false, null);
                Jukebox.Inst.PlaySFX("Laser");

                attackTimer3--;
            }


            yield return null;
        }
    }

    private void OnCollision(CollisionBody other, CollisionBody self)
    {
        if (other.tag == CollisionTag.Stasis)
        {
            // Every stasis hit starts another DoFreeze, and mFreezeCount keeps overlapping freezes
            // paused together.
            UpdateMgr.Inst.StartSequence(this, DoFreeze(8f));
            ExplosionHelper.Show(EnemyMgr.Inst.stasisImpactPrefab, other.root.position, target.rotation, "Freeze");
        }

        if (other.tag == CollisionTag.Bullet || other.tag == CollisionTag.Bomb || other.tag == CollisionTag.DamagingExplosion || other.tag == CollisionTag.SleepStreamAttack)
        {
            Bullet hitBullet = other.parametricTransform as Bullet;
            if (mVulnerable || other.tag != CollisionTag.Bullet)
            {
                // Hit
                mHP -= Bullet.GetDamage(other, hitBullet);
                // Unspawning does not stop the method; the death effect and drop item below still
                // follow.
                if (mHP <= 0)
                {
                    SpawnMgr.Inst.Unspawn(this);
                }

                ExplosionHelper.Show((mHP <= 0 ? EnemyMgr.Inst.enemyDeathEffectPrefab : EnemyMgr.Inst.simpleExplosionPoofPrefab), target.position, target.rotation, "EnemyExplode1");

                // A drop item is spawned on every damaging hit, not only on the killing one.
                ParametricTransform instanceTransform = SpawnMgr.Inst.Spawn(dropItemPrefab, spline, coords);
                instanceTransform.AutoDespawnAtDistance();
            }
            else if (hitBullet)
            {
                // Bounce off
                if (!hitBullet.piercing)
                {
                    // Non-piercing bullets are consumed; piercing ones keep going, and in both
                    // cases the clank plays at the bullet's position.
                    SpawnMgr.Inst.Unspawn(hitBullet);
                }

                ExplosionHelper.Show(EnemyMgr.Inst.clankPrefab, other.root.position, target.rotation, "Hit");
            }
        }
    }
}

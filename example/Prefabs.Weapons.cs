/*
 * Builds the weapon prefabs in two passes. JackWeapons makes the player's bullets, beams and
 * bombs, and fills the given WeaponMgr's entry list, charge ball and particle emitters. Weapons
 * then makes the enemy bullets, the SquidSeeker and the mech suit, and gives the mech to Jack's
 * WeaponMgr. Weapons looks up Blaster, PlayerRocket and LaserSegment by name, so JackWeapons must
 * run first. Shot, Beam and BombPrefab share the body and mesh setup.
 */
using UnityEngine;

namespace Example
{
    /// <summary>
    /// Jack's weapons (shots, charge shots, rockets, lasers, bombs, the mech suit) and the enemies'
    /// bullets, by name.
    /// </summary>
    public partial class Prefabs
    {
        static readonly Vector3 kShotExtent = new Vector3(0.4f, 0.4f, 0.8f);

        /// <summary>
        /// Runs from Jack(), before Weapons(): the player's shots are built here with his entries.
        /// </summary>
        partial void JackWeapons(WeaponMgr weapons)
        {
            var blaster = Shot<MovingBullet>("Blaster", CollisionLayer.PlayerBullet);
            // Moves forward at 40 and lives 1.5, relative to the player.
            blaster.velocity = new Vector3(0f, 0f, 40f);
            blaster.lifetime = 1.5f;
            blaster.playerRelative = true;

            var spread = Prefab("Spread").AddComponent<ChargeBullet>();
            // Spread and Rockets are charge weapons that fire the Blaster and the PlayerRocket.
            spread.bulletPrefab = blaster;

            var rocket = Shot<PlayerRocket>("PlayerRocket", CollisionLayer.PlayerBullet);
            Child<ParticleEmitter>("Trail", rocket.gameObject);
            var rockets = Prefab("Rockets").AddComponent<ChargeRocket>();
            rockets.rocketPrefab = rocket;

            // LaserSegment and LaserDissipate come before the Beam calls, which look them up by
            // name.
            var segment = Prefab("LaserSegment");
            segment.AddComponent<ParametricTransform>();
            Child<ParticleEmitter>("Sparks", segment);
            Prefab("LaserDissipate").AddComponent<ParametricTransform>();
            var subLaser = Beam("SubLaser", CollisionLayer.PlayerBullet, true);
            var laser = Beam("Laser", CollisionLayer.PlayerBullet, true);
            // The main laser keeps the sub-laser as its charge prefab; both are player beams.
            laser.chargeSubLaserPrefab = subLaser;

            // One ghost on the Disabled layer serves both Bomb and StasisBomb.
            var ghost = BombPrefab("BombGhost", CollisionLayer.Disabled, CollisionTag.Bomb);
            ghost.ghost = true;
            var bomb = BombPrefab("Bomb", CollisionLayer.EraserPlayerBullet, CollisionTag.Bomb);
            bomb.bombGhostPrefab = ghost;
            // A prefab of its own: the bomb marks its child shots bullet-relative for good.
            var bombShot = Shot<MovingBullet>("BombShot", CollisionLayer.PlayerBullet);
            bombShot.velocity = blaster.velocity;
            bombShot.lifetime = blaster.lifetime;
            bomb.childBulletPrefab = bombShot;
            // Each Bomb carries three BombShot children.
            bomb.numChildBullets = 3;
            // The stasis bomb differs from Bomb only in its Stasis tag and in having no child
            // shots.
            var stasis = BombPrefab("StasisBomb", CollisionLayer.EraserPlayerBullet, CollisionTag.Stasis);
            stasis.bombGhostPrefab = ghost;

            // Order matters: index 3 must stay Laser for the sound line below. The arguments are
            // cool-down, new-press cool-down and chargeable, e.g. Blaster 0.2, 0.08, not
            // chargeable. MechSuit has no bullet prefab and 8 for both cool-downs.
            weapons.weapons = new[]
            {
                Entry("Blaster", blaster, 0.2f, 0.08f, false),
                Entry("Spread", spread, 0.3f, 0.15f, true),
                Entry("Rockets", rockets, 0.4f, 0.2f, true),
                Entry("Laser", laser, 0.6f, 0.3f, true),
                Entry("Bomb", bomb, 1f, 1f, false),
                Entry("StasisBomb", stasis, 1f, 1f, false),
                Entry("MechSuit", null, 8f, 8f, false),
            };
            // Both the normal and the loud sound of the Laser entry become "Laser".
            weapons.weapons[3].soundFx = weapons.weapons[3].soundFxLoud = "Laser";
            var chargeBall = Obj("ChargeBall", weapons.gameObject);
            // Child of the WeaponMgr's object, offset (0.3, 0.5, 0.5) from it.
            chargeBall.transform.localPosition = new Vector3(0.3f, 0.5f, 0.5f);
            Mesh("mesh", chargeBall);
            weapons.chargeBall = chargeBall.transform;
            weapons.rayParticles = Child<ParticleEmitter>("Rays", weapons.gameObject);
            weapons.chargeParticles = Child<ParticleEmitter>("Charge", weapons.gameObject);
        }

        partial void Weapons()
        {
            var enemyShot = Shot<MovingBullet>("EnemyShot", CollisionLayer.EnemyBullet);
            enemyShot.velocity = new Vector3(0f, 0f, -10f);
            enemyShot.aimAtJack = true;
            enemyShot.killWhenBehindOfJack = true;
            Beam("EnemyLaser", CollisionLayer.EnemyBullet, false).duration = 0.4f;
            var rocket = Shot<Rocket>("EnemyRocket", CollisionLayer.EnemyBullet);
            rocket.velocity = new Vector3(0f, 0f, -15f);
            rocket.sidewindTime = 0.2f;
            var seeker = Prefab("SquidSeeker");
            // The seeker's rotor mesh is its child; it is a shootable bullet with the intro
            // effect.
            seeker.AddComponent<SquidSeeker>().rotor = Mesh("rotor", seeker).transform;
            seeker.AddComponent<EnemyIntroFX>();
            Body(seeker, CollisionLayer.ShootableEnemyBullet, CollisionTag.Bullet, kShotExtent);

            var mech = Prefab("MechSuit").AddComponent<MechSuit>();
            mech.playerMain = Player("Main", mech.gameObject, "transform");
            mech.playerShootBack = Player("Back", mech.gameObject, "backFireL", "backFireR");
            mech.playerShootHands = Player("Hands", mech.gameObject, "handFireL", "handFireR");
            // Looked up by name, so JackWeapons must already have built Blaster and PlayerRocket.
            var blaster = this["Blaster"].GetComponent<Bullet>();
            var back = this["PlayerRocket"].GetComponent<Bullet>();
            // The hands fire Blasters and the back fires player rockets, each entry with zero
            // cool-downs.
            mech.handShotL = Entry("HandL", blaster, 0f, 0f, false);
            mech.handShotR = Entry("HandR", blaster, 0f, 0f, false);
            mech.backShotL = Entry("BackL", back, 0f, 0f, false);
            mech.backShotR = Entry("BackR", back, 0f, 0f, false);
            // Jack's WeaponMgr is found by name, so Jack must exist before Weapons runs.
            this["Jack"].GetComponent<WeaponMgr>().mechPrefab = mech;
        }

        static WeaponEntry Entry(string name, Bullet prefab, float coolDown, float newPressCoolDown, bool chargeable)
        {
            return new WeaponEntry
            {
                name = name,
                prefab = prefab,
                coolDownTime = coolDown,
                newPressCoolDownTime = newPressCoolDown,
                isChargeable = chargeable
            };
        }

        /// <summary>
        /// A shot (a moving bullet, bomb or rocket) with its body, tagged Bullet.
        /// </summary>
        T Shot<T>(string name, CollisionLayer layer) where T : Bullet
        {
            var go = Prefab(name);
            var shot = go.AddComponent<T>();
            Body(go, layer, CollisionTag.Bullet, kShotExtent);
            Mesh("mesh", go);
            // Only MovingBullet kinds get the empty spawn and hide arrays; as yields null for the
            // rest.
            var moving = shot as MovingBullet;
            if (moving != null)
            {
                moving.spawnOnWake = new Transform[0];
                moving.hideList = new GameObject[0];
            }
            return shot;
        }

        /// <summary>
        /// A beam of segments laid forward (player) or back (enemy) from its shooter, its body over
        /// the whole length.
        /// </summary>
        Laser Beam(string name, CollisionLayer layer, bool player)
        {
            var go = Prefab(name);
            var laser = go.AddComponent<Laser>();
            laser.isPlayer = player;
            laser.segmentLength = 10f;
            // Extent z is half the total length, and the offset pushes the box by that half,
            // forward for the player or back for the enemy. The box then covers shooter to tip: a
            // total of 30 gives extent 15 and offset ±15.
            var body = Body(go, layer, CollisionTag.Bullet, new Vector3(0.5f, 1f, laser.totalLength * 0.5f));
            body.offset.z = player ? body.extent.z : -body.extent.z;
            laser.effect = this["LaserSegment"].GetComponent<ParametricTransform>();
            laser.dissipatePrefab = this["LaserDissipate"].GetComponent<ParametricTransform>();
            return laser;
        }

        /// <summary>
        /// A bomb riding ahead of Jack: it sweeps the whole tube section, erasing enemy bullets.
        /// </summary>
        Bomb BombPrefab(string name, CollisionLayer layer, CollisionTag tag)
        {
            // Shot's Bullet tag and extent are replaced below with the given tag, the whole
            // cross-section and a depth of 2.
            var bomb = Shot<Bomb>(name, layer);
            var body = bomb.GetComponent<CollisionBody>();
            body.tag = tag;
            body.shape = CollisionShapeType.ParametricCrossSection;
            body.extent = new Vector3(0f, 0f, 2f);
            bomb.material = new Material();
            bomb.resolution = 8;
            bomb.playerRelative = true;
            bomb.dieOnCollision = false;
            bomb.piercing = true;
            bomb.damage = 3;
            Mesh("BombCore", bomb.gameObject);
            return bomb;
        }
    }
}

/*
 * Builds the enemy effect prefabs, the RocketsDrop pickup, three enemy kinds with their groups,
 * the stationary turret and the spawner. Kind gives each enemy its body, intro effect, bullet and
 * drop. Swoops and Pattern turn point lists into CubicSpline children on the enemy. Group makes a
 * prefab whose children all point at one kind. Bullets and the ZCollectible are looked up by name,
 * so the prefabs built by Weapons and the one named ZCollectible have to exist before Enemies
 * runs.
 */
using UnityEngine;

namespace Example
{
    /// <summary>
    /// The enemies a level spawns (three of the enemy kinds, each with its group, and the stationary
    /// turret), the spawner that brings them in and the effects EnemyMgr shows.
    /// </summary>
    public partial class Prefabs
    {
        static readonly Vector3 kEnemyExtent = new Vector3(1f, 1f, 1f);

        partial void Enemies()
        {
            // Effects get only a ParametricTransform, with no body or mesh.
            foreach (string fx in new[] { "EnemyDeath", "EnemyDeathDistortion", "Poof", "HugeExplosion", "BossKaboom", "BossKaboom2", "Impact", "Clank", "StasisImpact" })
                Prefab(fx).AddComponent<ParametricTransform>();
            // The ZCollectible's ParametricTransform is the default drop for every kind in this
            // method.
            var z = this["ZCollectible"].GetComponent<ParametricTransform>();
            // Token is the pickup builder from the collectibles; this one is a weapon pickup for
            // 20 Rockets in the primary slot.
            var rocketsDrop = Token<WeaponCollectible>("RocketsDrop");
            rocketsDrop.weaponName = "Rockets";
            rocketsDrop.weaponSlot = WeaponMgr.Slot.Primary;
            rocketsDrop.ammo = 20;
            rocketsDrop.autoMagnetize = true;

            var gal = Kind<Galaxianoid>("Galaxianoid", "EnemyRocket", z);
            var head = Obj("head", gal.gameObject);
            var lod = head.AddComponent<LodFX>();
            lod.levels = new Renderer[] { Mesh("high", head), Mesh("low", head) };
            gal.headjoint = head.transform;
            gal.shield = Mesh("shield", gal.gameObject).transform;
            gal.body = Mesh("body", gal.gameObject).transform;
            gal.GunOffset = new Vector3(0f, 0f, -1f);
            gal.sparkParticles = Child<ParticleEmitter>("Sparks", gal.gameObject);
            gal.SfxJukeboxId = "EnemyShot";
            Swoops(gal, "swoopLeft", "swoopRight");
            // Three Galaxianoids at v -3, 3 and 0, named Galaxianoid0 to Galaxianoid2. The group
            // carries the rockets drop, while each kind keeps z.
            var galaxianoids = Group<GalaxianoidGroup>("GalaxianoidGroup", gal, -3f, 3f, 0f);
            galaxianoids.dropItemPrefab = rocketsDrop;
            galaxianoids.dropItemChanceOnHit = 0f;

            var gunner = Kind<LaserGunner>("LaserGunner", "EnemyLaser", z);
            gunner.headjoint = Mesh("head", gunner.gameObject).transform;
            gunner.body = Mesh("body", gunner.gameObject).transform;
            gunner.GunOffset = new Vector3(0f, 0f, -1f);
            Swoops(gunner, "dive");
            Group<LaserGunnerGroup>("LaserGunnerGroup", gunner, -4f, 4f);

            var bat = Kind<Bat>("Bat", "SquidSeeker", z);
            bat.body = Mesh("body", bat.gameObject).transform;
            bat.wingleft = Mesh("wingL", bat.body.gameObject).transform;
            bat.wingright = Mesh("wingR", bat.body.gameObject).transform;
            bat.GunOffset = new Vector3(0f, 1f, 0f);
            Swoops(bat, "swoop");
            // Swoops left one path, so index 0 is "swoop". The second path is an exit straight
            // back, like the one AddExit builds for other kinds.
            bat.attackPatterns = new[] { bat.attackPatterns[0], Pattern(bat, "exit", new Vector3(0f, 0f, 0f), new Vector3(0f, 0f, -15f), new Vector3(0f, 0f, -30f)) };
            Group<BatGroup>("BatGroup", bat, -6f, -3f, 0f, 3f, 6f);

            // Built by hand, not through Kind: it takes a single bullet field rather than the
            // bullets list, and its dropItemChanceOnHit is left as it is.
            var turret = Prefab("StationaryEnemy").AddComponent<StationaryEnemy>();
            turret.gameObject.AddComponent<EnemyIntroFX>();
            Body(turret.gameObject, CollisionLayer.Enemy, CollisionTag.None, kEnemyExtent);
            turret.body = Mesh("body", turret.gameObject).transform;
            turret.carriage = Mesh("carriage", turret.gameObject).transform;
            turret.upper = Mesh("upper", turret.carriage.gameObject).transform;
            turret.turret1 = Mesh("turret1", turret.upper.gameObject).transform;
            turret.turret2 = Mesh("turret2", turret.upper.gameObject).transform;
            turret.turret3 = Mesh("turret3", turret.upper.gameObject).transform;
            turret.bullet = this["EnemyShot"].GetComponent<Bullet>();
            turret.dropItemPrefab = z;

            var spawner = Prefab("EnemySpawner").AddComponent<EnemySpawner>();
            // Like the level events: a cross-section trigger one unit deep on the PlayerTrigger
            // layer.
            Body(spawner.gameObject, CollisionLayer.PlayerTrigger, CollisionTag.None, new Vector3(0f, 0f, 1f)).shape = CollisionShapeType.ParametricCrossSection;
        }

        /// <summary>
        /// An enemy kind: its body on the Enemy layer, its intro effect, its one bullet slot and
        /// the item it drops when killed.
        /// </summary>
        T Kind<T>(string name, string bullet, ParametricTransform drop) where T : Enemy
        {
            var enemy = Prefab(name).AddComponent<T>();
            enemy.gameObject.AddComponent<EnemyIntroFX>();
            Body(enemy.gameObject, CollisionLayer.Enemy, CollisionTag.None, kEnemyExtent);
            // One bullet slot named after its prefab, e.g. "EnemyRocket" for the Galaxianoid.
            enemy.bullets = new[] { new BulletParam { name = bullet, bullet = this[bullet].GetComponent<Bullet>() } };
            enemy.dropItemPrefab = drop;
            enemy.dropItemChanceOnHit = 0f;
            return enemy;
        }

        /// <summary>
        /// Attack paths that come at Jack and back, one to each side in turn (x metres round the
        /// tube, z along it from where the attack starts).
        /// </summary>
        static void Swoops(Enemy enemy, params string[] names)
        {
            // Replaces any paths the enemy had, so AddExit must come after this.
            enemy.attackPatterns = new AttackPattern[names.Length];
            for (int i = 0; i < names.Length; i++)
            {
                // Even paths go to +4 first and odd ones to -4. For "swoopLeft", "swoopRight", the
                // first runs (0,0,0), (4,0,-4), (0,0,-7), (-4,0,-4), (0,0,0) and the second
                // mirrors it.
                float side = i % 2 == 0 ? 4f : -4f;
                enemy.attackPatterns[i] = Pattern(enemy, names[i], Vector3.zero, new Vector3(side, 0f, -4f), new Vector3(0f, 0f, -7f), new Vector3(-side, 0f, -4f), Vector3.zero);
            }
        }

        static AttackPattern Pattern(Enemy enemy, string name, params Vector3[] points)
        {
            // Each call adds a new child named after the path, even if one of that name already
            // exists.
            var spline = Child<CubicSpline>(name, enemy.gameObject);
            spline.points = points;
            return new AttackPattern { name = name, spline = spline };
        }

        /// <summary>
        /// A group of one kind, its children at the given v offsets (metres) side by side.
        /// </summary>
        T Group<T>(string name, Enemy kind, params float[] offsetsV) where T : EnemyGroup
        {
            var group = Prefab(name).AddComponent<T>();
            // Groups start with no paths or bullets of their own; callers may set paths
            // afterwards.
            group.attackPatterns = new AttackPattern[0];
            group.bullets = new BulletParam[0];
            group.children = new EnemyGroup.ChildEnemy[offsetsV.Length];
            for (int i = 0; i < offsetsV.Length; i++)
                group.children[i] = new EnemyGroup.ChildEnemy { name = kind.name + i, enemy = kind, offsetV = offsetsV[i] };
            return group;
        }
    }
}

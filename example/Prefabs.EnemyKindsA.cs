/*
 * Builds the BombDrop pickup and eight more enemy prefabs through Kind. Each gets its meshes,
 * swooping paths from Swoops, an exit path appended by AddExit for most, and a KindALog. Every
 * frame, KindALog composes one status line and logs it only when it differs from the last. The
 * line covers the enemy's state, a private vulnerability flag read by reflection, disabled
 * renderers, height, animation state and rotor heading. A SpawnMgr handler also logs each bullet
 * whose private shooter is this enemy.
 */
using System.Reflection;
using UnityEngine;

namespace Example
{
    /// <summary>
    /// Enemy kinds: the angler, the propeller dragons, the jelly, the vultures, the
    /// screeching vultures with their flock (their rotor turned by DirectionFX) and the weapon
    /// barrel; each with a log of its state, pose and shots.
    /// </summary>
    public partial class Prefabs
    {
        partial void EnemyKindsA()
        {
            var z = this["ZCollectible"].GetComponent<ParametricTransform>();
            // A Bomb pickup with 3 ammo for the secondary slot, used later as the dragon's death
            // drop and the flock's drop.
            var bombDrop = Token<WeaponCollectible>("BombDrop");
            bombDrop.weaponName = "Bomb";
            bombDrop.weaponSlot = WeaponMgr.Slot.Secondary;
            bombDrop.ammo = 3;
            bombDrop.autoMagnetize = true;

            var angler = Kind<AngryAngler>("AngryAngler", "EnemyShot", z);
            angler.body = Mesh("body", angler.gameObject).transform;
            angler.tailwag = Mesh("tail", angler.body.gameObject).transform;
            angler.jawopen = Mesh("jaw", angler.body.gameObject).transform;
            angler.shield = Mesh("shield", angler.gameObject).transform;
            angler.GunOffset = new Vector3(0f, 0f, -1f);
            Swoops(angler, "swoopLeft", "swoopRight");
            LogKindA(angler);

            var dragon = Kind<BeardedDragon>("BeardedDragon", "EnemyShot", z);
            // Fills the dragon's own body and headjoint fields through the out parameters, with
            // the head parented under the body.
            DragonParts(dragon, out dragon.body, out dragon.headjoint);
            dragon.GunOffset = new Vector3(0f, 0f, -1f);
            dragon.leftGunOffset = new Vector3(-1f, 0f, -1f);
            dragon.rightGunOffset = new Vector3(1f, 0f, -1f);
            // Only the big dragon gets a separate death drop; its dropItemPrefab stays z from
            // Kind.
            dragon.dropItemDeathPrefab = bombDrop;
            Swoops(dragon, "swoopLeft", "swoopRight");
            LogKindA(dragon);

            var mini = Kind<BeardedDragonMini>("BeardedDragonMini", "EnemyShot", z);
            DragonParts(mini, out mini.body, out mini.headjoint);
            mini.GunOffset = new Vector3(0f, 0f, -1f);
            Swoops(mini, "swoop");
            LogKindA(mini);

            var jelly = Kind<Jelly>("Jelly", "EnemyShot", z);
            jelly.body = Mesh("body", jelly.gameObject).transform;
            jelly.mouth = Mesh("mouth", jelly.gameObject).transform;
            jelly.tentacle1 = Mesh("tentacle1", jelly.body.gameObject).transform;
            jelly.tentacle2 = Mesh("tentacle2", jelly.body.gameObject).transform;
            jelly.tentacle3 = Mesh("tentacle3", jelly.body.gameObject).transform;
            jelly.shield = Mesh("shield", jelly.gameObject).transform;
            Swoops(jelly, "swoop");
            // After Swoops, the jelly's paths are swoop then exit.
            AddExit(jelly);
            LogKindA(jelly);

            var vulture = Kind<Vulture>("Vulture", "EnemyShot", z);
            vulture.body = Mesh("body", vulture.gameObject).transform;
            vulture.wingleft = Mesh("wingL", vulture.body.gameObject).transform;
            vulture.wingright = Mesh("wingR", vulture.body.gameObject).transform;
            vulture.beakup = Mesh("beakUp", vulture.body.gameObject).transform;
            vulture.beakdown = Mesh("beakDown", vulture.body.gameObject).transform;
            vulture.GunOffset = new Vector3(0f, 0f, -1f);
            Swoops(vulture, "swoopLeft", "swoopRight");
            AddExit(vulture);
            LogKindA(vulture);

            var screecher = Kind<VultureScreechers>("VultureScreechers", "EnemyShot", z);
            var rotor = Obj("rotor", screecher.gameObject);
            // DirectionFX turns the rotor, and the body, beaks and gun all hang from the rotor so
            // they turn with it.
            screecher.gameObject.AddComponent<DirectionFX>().rotor = rotor.transform;
            Mesh("body", rotor);
            screecher.beakup = Mesh("beakUp", rotor).transform;
            screecher.beakdown = Mesh("beakDown", rotor).transform;
            // Here the gun is a Transform one unit back, not a GunOffset vector.
            screecher.gunOffset = Obj("gun", rotor).transform;
            screecher.gunOffset.localPosition = new Vector3(0f, 0f, -1f);
            // Every ClipState found on the object Player returns is set to loop.
            foreach (var clip in Player("Anim", rotor, "fly", "flyDash").GetComponents<ClipState>())
                clip.wrapMode = ClipWrapMode.Loop;
            Swoops(screecher, "dragon1", "dragon2");
            AddExit(screecher);
            LogKindA(screecher);
            // Group names its children VultureScreechers0 to 2. They are renamed left, right and
            // back, matching v -4, 4 and 0, and back is moved 3 along u.
            var flock = Group<VultureScreechersGroup>("VultureScreechersGroup", screecher, -4f, 4f, 0f);
            flock.children[0].name = "left";
            flock.children[1].name = "right";
            flock.children[2].name = "back";
            flock.children[2].offsetU = 3f;
            // Replaces the empty path list Group gave the flock with one intro path that swings to
            // +6 and -6 and ends 20 ahead at the centre.
            flock.attackPatterns = new[] { Pattern(flock, "Intro2", Vector3.zero, new Vector3(6f, 0f, 8f), new Vector3(0f, 0f, 16f), new Vector3(-6f, 0f, 20f), new Vector3(0f, 0f, 20f)) };
            flock.dropItemPrefab = bombDrop;
            flock.dropItemChanceOnHit = 0f;
            LogKindA(flock);

            var spreadDrop = Token<WeaponCollectible>("SpreadDrop");
            spreadDrop.weaponName = "Spread";
            spreadDrop.weaponSlot = WeaponMgr.Slot.Primary;
            spreadDrop.ammo = 30;
            // The barrel drops the 30-ammo Spread pickup, not z.
            var barrel = Kind<weaponBarrel>("weaponBarrel", "EnemyShot", spreadDrop);
            barrel.body = Mesh("body", barrel.gameObject).transform;
            barrel.wingleft = Mesh("wingL", barrel.body.gameObject).transform;
            barrel.wingright = Mesh("wingR", barrel.body.gameObject).transform;
            // The fly-by: from behind Jack to 15 ahead of him, across his path and off to one side.
            barrel.attackPatterns = new[] { Pattern(barrel, "Intro", Vector3.zero, new Vector3(0f, 0f, 20f), new Vector3(0f, 0f, 25f), new Vector3(5f, 0f, 25f), new Vector3(5f, 0f, 15f), new Vector3(5f, 0f, 0f)) };
            barrel.attackPatterns[0].speed = 0.15f;
            // AddExit sees the single fly-by path and makes the exit the second path.
            AddExit(barrel);
            LogKindA(barrel);
        }

        static void DragonParts(Enemy dragon, out Transform body, out Transform head)
        {
            body = Mesh("body", dragon.gameObject).transform;
            // The head hangs under the body mesh, so it follows the body's motion.
            head = Mesh("head", body.gameObject).transform;
        }

        /// <summary>
        /// Adds the path by which a kind leaves: back past Jack.
        /// </summary>
        static void AddExit(Enemy enemy)
        {
            // Copies the paths into an array one longer and puts exit last: a vulture's
            // [swoopLeft, swoopRight] becomes [swoopLeft, swoopRight, exit].
            var patterns = new AttackPattern[enemy.attackPatterns.Length + 1];
            enemy.attackPatterns.CopyTo(patterns, 0);
            patterns[patterns.Length - 1] = Pattern(enemy, "exit", Vector3.zero, new Vector3(0f, 0f, -15f), new Vector3(0f, 0f, -30f));
            enemy.attackPatterns = patterns;
        }

        static void LogKindA(Enemy enemy)
        {
            enemy.gameObject.AddComponent<KindALog>();
        }

        /// <summary>
        /// Prints a kind's life as it changes: its state (intro, coming in, idle, attack with the
        /// path), whether hits hurt it (open) or clank (shielded), its intro blink, hovering up, the
        /// animation state and rotor heading, and each shot with where it was fired from.
        /// </summary>
        class KindALog : MonoBehaviour
        {
            /// <summary>
            /// Private fields are read by name and looked up once for all instances.
            /// </summary>
            static readonly FieldInfo sVulnerable = typeof(Enemy).GetField("mVulnerable", BindingFlags.NonPublic | BindingFlags.Instance);
            static readonly FieldInfo sShooter = typeof(Bullet).GetField("mShooter", BindingFlags.NonPublic | BindingFlags.Instance);
            Enemy mEnemy;
            string mShown;

            void Start()
            {
                mEnemy = GetComponent<Enemy>();
                // Sees every spawn, but keeps only bullets whose mShooter is this enemy, compared
                // as Unity objects, and only while the enemy is alive.
                SpawnMgr.Inst.onWillSpawn += item =>
                {
                    if (item is Bullet && (Object)sShooter.GetValue(item) == mEnemy && mEnemy.IsAlive)
                        Log("fires " + item.name + " from u=" + Host.F(mEnemy.u) + " v=" + Host.F(mEnemy.v));
                };
            }

            void LateUpdate()
            {
                if (!mEnemy.IsAlive)
                {
                    // Cleared on death so that the first line after a respawn is always logged.
                    mShown = null;
                    return;
                }
                string line;
                switch (mEnemy.CurrentState)
                {
                    case Enemy.State.CustomIntro: line = "intro"; break;
                    case Enemy.State.Intro: line = "coming in"; break;
                    // Attack lines carry the path's name, e.g. "attack exit".
                    case Enemy.State.Attack: line = "attack" + (mEnemy.currentAttackPattern != null ? " " + mEnemy.currentAttackPattern.name : ""); break;
                    default: line = "idle"; break;
                }
                line += (bool)sVulnerable.GetValue(mEnemy) ? ", open" : ", shielded";
                // Any one disabled renderer among the children marks the intro blink; the break
                // keeps it to one mention.
                foreach (Renderer renderer in GetComponentsInChildren<Renderer>())
                {
                    if (!renderer.enabled)
                    {
                        line += ", blink";
                        break;
                    }
                }
                // Groups never report up; other enemies do when more than 0.5 above the floor.
                line += !(mEnemy is EnemyGroup) && mEnemy.GetRDistFromFloor() > 0.5f ? ", up" : "";
                var player = GetComponentInChildren<AnimationPlayer>();
                if (player != null && player.CurrentState != null)
                    line += ", anim " + player.CurrentState.stateName;
                var direction = GetComponent<DirectionFX>();
                if (direction != null)
                {
                    Vector3 facing = direction.rotor.localRotation * Vector3.forward;
                    // The heading is snapped to the nearest 90 degrees: facing (1,0,0) gives 90
                    // and (0,0,-1) gives 180. Adding 0f turns -0 into 0, so a straight-ahead rotor
                    // prints 0.
                    line += ", rotor " + (Mathf.Round(Mathf.Atan2(facing.x, facing.z) * Mathf.Rad2Deg / 90f) * 90 + 0f);
                }
                // u and v go only into the logged text, not into mShown, so moving alone logs
                // nothing.
                if (line != mShown)
                    Log(line + " (u=" + Host.F(mEnemy.u) + " v=" + Host.F(mEnemy.v) + ")");
                mShown = line;
            }

            void Log(string text)
            {
                // Each line carries real time since startup and the enemy object's name.
                Debug.Log("[" + Host.F(Time.realtimeSinceStartup) + "s] " + mEnemy.name + " " + text);
            }
        }
    }
}

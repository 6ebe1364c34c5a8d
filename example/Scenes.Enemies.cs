/*
 * EnemyObjects takes the EnemyMgr already on the level and fills its effect fields from named
 * prefabs. It then adds a CombatLog and makes a copy of the ink-splash prefab. CombatLog
 * subscribes to weapon events and to SpawnMgr in Start, so GameEventMgr.Inst and SpawnMgr.Inst
 * must already be set by then. In LateUpdate it writes a line only when an enemy's status text or
 * the mech flag changes, so a steady fight stays quiet in the log.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Example
{
    /// <summary>
    /// The enemies' part of a level scene: EnemyMgr's effects, and a log of the fight beside the
    /// events' own: each shot and pickup with the ammo left, the mech on and off, and each enemy's
    /// health and attacks.
    /// </summary>
    public partial class Scenes
    {
        partial void EnemyObjects(GameObject level)
        {
            var enemies = level.GetComponent<EnemyMgr>();
            enemies.enemyDeathEffectPrefab = Fx("EnemyDeath");
            enemies.enemyDeathEffectDistortionPrefab = Fx("EnemyDeathDistortion");
            enemies.simpleExplosionPoofPrefab = Fx("Poof");
            enemies.hugeExplosionEffectPrefab = Fx("HugeExplosion");
            enemies.bossKaboomPrefab = Fx("BossKaboom");
            enemies.bossKaboom2Prefab = Fx("BossKaboom2");
            enemies.impactPrefab = Fx("Impact");
            enemies.clankPrefab = Fx("Clank");
            enemies.stasisImpactPrefab = Fx("StasisImpact");
            level.AddComponent<CombatLog>();
            Object.Instantiate(prefabs["InkSplashes"]);
        }

        ParametricTransform Fx(string name)
        {
            // The indexer throws for an unknown prefab name. GetComponent returns null if the
            // prefab has no ParametricTransform.
            return prefabs[name].GetComponent<ParametricTransform>();
        }

        class CombatLog : MonoBehaviour
        {
            /// <summary>
            /// Holds enemies in the order they first spawned, and that position becomes the #n in
            /// each line. Entries are never removed, and the Contains check keeps a respawned enemy
            /// at its first index.
            /// </summary>
            readonly List<Enemy> mEnemies = new List<Enemy>();
            /// <summary>
            /// The last status text per enemy. It is null while the enemy is dead.
            /// </summary>
            readonly Dictionary<Enemy, string> mShown = new Dictionary<Enemy, string>();
            bool mMech;

            void Start()
            {
                GameEventMgr.Inst.ListenForEvent(GameEventType.FireWeapon, (s, t, name) => Log("fire " + name + Ammo(name)));
                GameEventMgr.Inst.ListenForEvent(GameEventType.GotWeapon, (s, t, name) => Log("got " + name + Ammo(name)));
                SpawnMgr.Inst.onWillSpawn += item =>
                {
                    if (item is Enemy && !mEnemies.Contains((Enemy)item))
                        mEnemies.Add((Enemy)item);
                };
            }

            void LateUpdate()
            {
                foreach (Enemy enemy in mEnemies)
                {
                    // A live enemy at 3 display HP that is attacking gives " hp=" plus Host.F of 3
                    // plus " attacks". A dead enemy gives null, which is never logged.
                    string line = enemy.IsAlive ? " hp=" + Host.F(enemy.GetDisplayHP()) : null;
                    if (enemy.IsAlive && enemy.CurrentState == Enemy.State.Attack)
                        line += " attacks";
                    string before;
                    // A new enemy has no entry, so before stays null and its first live frame
                    // always logs.
                    mShown.TryGetValue(enemy, out before);
                    if (line != null && line != before)
                        Log(enemy.name + "#" + mEnemies.IndexOf(enemy) + line);
                    // Storing null on death means that if the enemy comes back alive, its first
                    // status line is logged again.
                    mShown[enemy] = line;
                }
                // mMech starts false, so "mech off" is never logged before a first "mech on".
                if (Jack.Inst.HasMech != mMech)
                {
                    mMech = Jack.Inst.HasMech;
                    Log(mMech ? "mech on" : "mech off");
                }
            }

            static string Ammo(string name)
            {
                WeaponEntry entry = WeaponMgr.Inst.weapons.FirstOrDefault(w => w.name == name);
                // A weapon name with no matching entry adds nothing to the line.
                return entry == null ? "" : " ammo=" + entry.ammoCount;
            }

            static void Log(string line)
            {
                // The timestamp uses realtimeSinceStartup, so it keeps counting while game time is
                // slowed or paused.
                Debug.Log("[" + Host.F(Time.realtimeSinceStartup) + "s] " + line);
            }
        }
    }
}

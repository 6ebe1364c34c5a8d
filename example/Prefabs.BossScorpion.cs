using UnityEngine;

namespace Example
{
    /// <summary>
    /// The Scorpion boss: a rotor holding the shell (clanks), two claws (each a shot slot and a
    /// body that hurts during the charge), the tail with its laser slot, two weak points with their
    /// hit points per round, its animation layers (base, left claw, right claw), its paths and its
    /// break-apart parts; a log of its fight beside the combat log.
    /// </summary>
    public partial class Prefabs
    {
        partial void BossScorpion()
        {
            var boss = Prefab("Scorpion").AddComponent<Scorpion>();
            var go = boss.gameObject;
            go.AddComponent<EnemyIntroFX>();
            go.AddComponent<PartsFX>().auto = true;
            go.AddComponent<ScorpionLog>();
            var rotor = Obj("rotor", go).transform;

            // Bodies sit on plain transforms beside the meshes, so they stay when the meshes fly off.
            var shell = Obj("shell", rotor.gameObject).transform;
            shell.localPosition = new Vector3(0f, 0.6f, 0.5f);
            Mesh("mesh", shell.gameObject);
            boss.invincibleParts = new[] { new Scorpion.InvinciblePart { target = shell, collision = Body(shell.gameObject, CollisionLayer.Enemy, CollisionTag.None, new Vector3(1.5f, 1f, 1.5f)) } };

            boss.leftClawShootPoint = Claw(rotor, -1.2f, out boss.leftClawCollision, out boss.leftClawRenderer);
            boss.rightClawShootPoint = Claw(rotor, 1.2f, out boss.rightClawCollision, out boss.rightClawRenderer);
            var tail = Obj("tail", rotor.gameObject).transform;
            tail.localPosition = new Vector3(0f, 1.5f, 1f);
            Mesh("mesh", tail.gameObject);
            boss.tailShootPoint = Obj("stinger", tail.gameObject).transform;
            boss.tailShootPoint.localPosition = new Vector3(0f, 1f, -2.5f);
            boss.tailCollision = Body(boss.tailShootPoint.gameObject, CollisionLayer.EnemyBullet, CollisionTag.None, new Vector3(0.5f, 0.5f, 0.5f));

            boss.parts = new WeakPoint[2];
            for (int i = 0; i < boss.parts.Length; i++)
            {
                var target = Obj("weakPoint" + i, rotor.gameObject).transform;
                target.localPosition = new Vector3(i == 0 ? -0.6f : 0.6f, 0.5f, -1.5f);
                boss.parts[i] = new WeakPoint
                {
                    target = target,
                    collision = Body(target.gameObject, CollisionLayer.Disabled, CollisionTag.None, new Vector3(0.8f, 1f, 0.8f)),
                    renderer = Mesh("piece", target.gameObject),
                    HPs = new[] { 4, 6, 8 }
                };
            }

            var fx = go.AddComponent<ScorpionFX>();
            fx.rotor = rotor;
            var moving = Player("Base", go, "breakIntoTube", "ramAttack", "retreat", "hitReaction1", "hitReaction2", "LaserL", "LaserR",
                "showTime", "recover1", "recover2", "finalDeath");
            moving.gameObject.AddComponent<ParametricState>().stateName = "Move";
            fx.player = new[] { moving, Player("Left", go, "clawBlasterShootL"), Player("Right", go, "clawBlasterShootR") };

            var clawShot = this["EnemyShot"].GetComponent<Bullet>();
            var laser = Beam("ScorpionLaser", CollisionLayer.EnemyBullet, false);
            laser.duration = 1.6f;
            boss.bullets = new[]
            {
                new BulletParam { name = "ClawL", bullet = clawShot },
                new BulletParam { name = "ClawR", bullet = clawShot },
                new BulletParam { name = "Laser", bullet = laser },
            };
            // Paths: x metres round the tube, z metres along it from where each starts.
            boss.attackPatterns = new[]
            {
                Pattern(boss, "RamAttack", Vector3.zero, new Vector3(0f, 0f, 4f), Vector3.zero),
                Pattern(boss, "Foreshadow", Vector3.zero, new Vector3(0f, 0f, 30f), new Vector3(0f, 0f, 60f), new Vector3(0f, 0f, 90f)),
                Pattern(boss, "Intro", Vector3.zero, new Vector3(4f, 0f, 15f), new Vector3(0f, 0f, 30f), new Vector3(-4f, 0f, 40f)),
                Pattern(boss, "Retreat", Vector3.zero, new Vector3(0f, 0f, 6f), new Vector3(0f, 0f, 12f)),
                Pattern(boss, "RetreatUnder", Vector3.zero, new Vector3(0f, 0f, 12f), new Vector3(0f, 0f, 22f)),
                Pattern(boss, "AttackLeft", Vector3.zero, new Vector3(-6f, 0f, 6f), new Vector3(0f, 0f, 12f), new Vector3(6f, 0f, 6f), Vector3.zero),
                Pattern(boss, "AttackRight", Vector3.zero, new Vector3(6f, 0f, 6f), new Vector3(0f, 0f, 12f), new Vector3(-6f, 0f, 6f), Vector3.zero),
            };
            boss.dropItemDeathPrefab = this["ZCollectible"].GetComponent<ParametricTransform>();
        }

        /// <summary>
        /// A claw at x metres to the side: its mesh, and its shoot point before it with the body
        /// that hurts Jack during the charge (off until then).
        /// </summary>
        static Transform Claw(Transform rotor, float x, out CollisionBody body, out MeshRenderer mesh)
        {
            var claw = Obj(x < 0f ? "clawL" : "clawR", rotor.gameObject);
            claw.transform.localPosition = new Vector3(x, 0.3f, -2f);
            mesh = Mesh("mesh", claw);
            var point = Obj("shootPoint", claw);
            point.transform.localPosition = new Vector3(0f, 0f, -0.5f);
            body = Body(point, CollisionLayer.Disabled, CollisionTag.None, new Vector3(0.8f, 0.8f, 0.8f));
            return point.transform;
        }

        /// <summary>
        /// Prints the Scorpion's fight as it changes: its base animation, turning over under the
        /// tube and back, its weak points exposed and broken, the claws' charge, its break-up, the
        /// HUD's boss bar, and its going.
        /// </summary>
        class ScorpionLog : MonoBehaviour
        {
            string mShown;

            void LateUpdate()
            {
                var boss = GetComponent<Scorpion>();
                var fx = GetComponent<ScorpionFX>();
                RegisteredState state = fx.player[0].CurrentState;
                string line = "anim " + (state != null ? state.stateName : "none");
                line += fx.rotor.localPosition.y < 0f ? ", under the tube" : "";
                line += boss.leftClawCollision.layer == CollisionLayer.EnemyBullet ? ", claws charge" : "";
                for (int i = 0; i < boss.parts.Length; i++)
                {
                    if (boss.parts[i].IsDead())
                        line += ", weak point " + i + " broken";
                    else if (boss.parts[i].collision.layer == CollisionLayer.Enemy)
                        line += ", weak point " + i + " exposed";
                }
                line += boss.invincibleParts[0].target.GetComponentInChildren<MeshRenderer>() == null ? ", in pieces" : "";
                line += HudUI.Inst.IsWatching ? ", boss bar on" : "";
                if (line != mShown)
                    Log(line);
                mShown = line;
            }

            void OnDisable()
            {
                Log("gone");
                mShown = null;
            }

            static void Log(string line)
            {
                Debug.Log("[" + Host.F(Time.realtimeSinceStartup) + "s] Scorpion " + line);
            }
        }
    }
}

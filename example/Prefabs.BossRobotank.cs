using UnityEngine;

namespace Example
{
    /// <summary>
    /// The Robotank boss: a rotor holding its body, the leg rig with two leg balls (each a weak
    /// point body, zap and break-apart parts), hips, shield and the core weak point; its animation
    /// layers (base, left arm, right arm), bullet slots (gun, both guns, rockets left and right),
    /// paths and minions; a log of its fight beside the combat log.
    /// </summary>
    public partial class Prefabs
    {
        partial void BossRobotank()
        {
            var boss = Prefab("Robotank").AddComponent<Robotank>();
            var go = boss.gameObject;
            go.AddComponent<EnemyIntroFX>();
            go.AddComponent<RobotankLog>();
            boss.rotor = Obj("rotor", go).transform;
            Mesh("body", boss.rotor.gameObject);

            var fx = go.AddComponent<RobotankFX>();
            fx.rig = Obj("rig", boss.rotor.gameObject).transform;
            boss.leftLegParts = TankLeg(fx.rig, -1.4f, out fx.leftBall, out boss.leftLegZap);
            boss.rightLegParts = TankLeg(fx.rig, 1.4f, out fx.rightBall, out boss.rightLegZap);
            boss.hipParts = TankParts("hips", fx.rig.gameObject);
            boss.shieldParts = TankParts("shield", boss.rotor.gameObject);
            boss.finalParts = TankParts("upper", boss.rotor.gameObject);
            fx.middleWeakPoint = Mesh("core", boss.rotor.gameObject);
            boss.finalZap = TankZap(boss.rotor.gameObject, 0f);

            // The bodies sit on the root; their offsets are turns round the tube (1 m is about 0.036).
            boss.leftWeekPoint = TankBody("weakL", go, -0.05f);
            boss.middleWeekPoint = TankBody("weakM", go, 0f);
            boss.rightWeekPoint = TankBody("weakR", go, 0.05f);

            var main = Player("Base", go, "Intro", "LeftLegHit", "RightLegHit", "Summon", "OnKneeLeft", "OnKneeRight",
                "ExplosionUpper", "Transform", "TransformHit", "FinalExplosion");
            var idle = main.gameObject.AddComponent<ParametricState>();
            idle.stateName = "Base";
            foreach (var clip in main.GetComponents<ClipState>())
                clip.nextState = clip.stateName == "FinalExplosion" ? null : idle;
            main.Find<ClipState>("Transform").clip.length = 2.7f;
            fx.player = new[] { main, Player("LeftArm", go, "LeftGun", "TransformLeftGun"), Player("RightArm", go, "RightGun", "TransformRightGun") };

            // Offsets are (v metres round the tube, r, u metres along it).
            boss.leftGunOffset = new Vector3(-1.5f, 0f, -1f);
            boss.rightGunOffset = new Vector3(1.5f, 0f, -1f);
            boss.round3LeftGunOffset = new Vector3(-1.2f, 0f, -1.5f);
            boss.round3RightGunOffset = new Vector3(1.2f, 0f, -1.5f);
            boss.rocketOffsets = new Vector3[12];
            for (int i = 0; i < 12; i++)
                boss.rocketOffsets[i] = new Vector3((i % 6 - 2.5f) * 0.8f, 0f, -1f);
            var shot = this["EnemyShot"].GetComponent<Bullet>();
            var rocket = this["EnemyRocket"].GetComponent<Bullet>();
            boss.bullets = new[]
            {
                new BulletParam { name = "Gun", bullet = shot },
                new BulletParam { name = "Guns", bullet = shot },
                new BulletParam { name = "RocketL", bullet = rocket },
                new BulletParam { name = "RocketR", bullet = rocket },
            };

            // Paths: x metres round the tube, z metres along it from where each starts; 1 and 2 are
            // Round1's (left and right gun), 3 Round2's, 4 and 5 the tank's guns and rockets.
            boss.attackPatterns = new[]
            {
                Pattern(boss, "intro", Vector3.zero, new Vector3(0f, 0f, -5f), Vector3.zero),
                Pattern(boss, "stompLeft", Vector3.zero, new Vector3(-6f, 0f, -4f), new Vector3(0f, 0f, -8f), new Vector3(6f, 0f, -4f), Vector3.zero),
                Pattern(boss, "stompRight", Vector3.zero, new Vector3(6f, 0f, -4f), new Vector3(0f, 0f, -8f), new Vector3(-6f, 0f, -4f), Vector3.zero),
                Pattern(boss, "charge", Vector3.zero, new Vector3(5f, 0f, -6f), new Vector3(-5f, 0f, -12f), new Vector3(0f, 0f, -6f), Vector3.zero),
                Pattern(boss, "tankGuns", Vector3.zero, new Vector3(-5f, 0f, -3f), new Vector3(5f, 0f, -3f), Vector3.zero),
                Pattern(boss, "tankRockets", Vector3.zero, new Vector3(0f, 0f, 5f), Vector3.zero),
                Pattern(boss, "foreshadow", Vector3.zero, new Vector3(0f, 0f, 20f), new Vector3(0f, 0f, 40f), new Vector3(0f, 0f, 60f)),
                Pattern(boss, "outro", Vector3.zero, new Vector3(0f, 0f, 5f), new Vector3(0f, 0f, 10f), new Vector3(0f, 0f, 15f)),
            };
            boss.minions = this["GalaxianoidGroup"].GetComponent<Enemy>();
            boss.dropItemPrefab = this["ZCollectible"].GetComponent<ParametricTransform>();
            boss.dropItemDeathPrefab = this["RocketsDrop"].GetComponent<ParametricTransform>();
        }

        /// <summary>
        /// A leg x metres to the side under the rig: its mesh and ball breaking off together, and
        /// its zap beside them.
        /// </summary>
        static PartsFX TankLeg(Transform rig, float x, out Transform ball, out ZapFX zap)
        {
            var parts = TankParts(x < 0f ? "legL" : "legR", rig.gameObject);
            parts.transform.localPosition = new Vector3(x, 0f, 0f);
            ball = Mesh("ball", parts.gameObject).transform;
            zap = TankZap(rig.gameObject, x);
            return parts;
        }

        static PartsFX TankParts(string name, GameObject parent)
        {
            var parts = Child<PartsFX>(name, parent);
            parts.auto = true;
            Mesh("mesh", parts.gameObject);
            return parts;
        }

        static ZapFX TankZap(GameObject parent, float x)
        {
            var zap = Child<ZapFX>("zap", parent);
            zap.transform.localPosition = new Vector3(x, 0f, 0f);
            zap.sparks = Child<ParticleEmitter>("sparks", zap.gameObject);
            zap.bolt = Child<MeshRenderer>("bolt", zap.gameObject);
            return zap;
        }

        static CollisionBody TankBody(string name, GameObject parent, float offsetV)
        {
            var body = Body(Obj(name, parent), CollisionLayer.Disabled, CollisionTag.None, new Vector3(0.8f, 2f, 1f));
            body.offset.x = offsetV;
            return body;
        }

        /// <summary>
        /// Prints the Robotank's fight as it changes: its base animation, passing by low, each leg
        /// ball out or tucked, zaps, parts blown off, the tank form and its core (hittable or not),
        /// its explosion, the HUD's boss bar.
        /// </summary>
        class RobotankLog : MonoBehaviour
        {
            string mShown;

            void LateUpdate()
            {
                var boss = GetComponent<Robotank>();
                var fx = GetComponent<RobotankFX>();
                RegisteredState state = fx.player[0].CurrentState;
                string line = "anim " + (state != null ? state.stateName : "none");
                line += boss.rotor.localPosition.y < 0f ? ", passing by" : "";
                line += Ball("left", fx.leftBall) + Ball("right", fx.rightBall);
                line += boss.leftLegZap.bolt.enabled || boss.rightLegZap.bolt.enabled || boss.finalZap.bolt.enabled ? ", zap" : "";
                line += Off("left leg", boss.leftLegParts) + Off("right leg", boss.rightLegParts) + Off("hips", boss.hipParts)
                    + Off("shield", boss.shieldParts) + Off("upper body", boss.finalParts);
                line += fx.rig.localPosition.y < fx.tankOffset * 0.5f ? ", tank form" : "";
                line += fx.middleWeakPoint.enabled ? ", core out" : "";
                line += boss.middleWeekPoint.layer == CollisionLayer.Enemy ? " (hittable)" : "";
                line += transform.Find("BossKaboom2(Clone)") != null ? ", exploding" : "";
                line += HudUI.Inst.IsWatching ? ", boss bar on" : "";
                if (line != mShown)
                    Debug.Log("[" + Host.F(Time.realtimeSinceStartup) + "s] Robotank " + line);
                mShown = line;
            }

            static string Ball(string side, Transform ball)
            {
                if (ball.parent == null)
                    return "";
                Quaternion a = ball.localRotation, b = Quaternion.Euler(0f, 180f, 176.6628f);
                bool shown = Mathf.Abs(a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w) > 0.7071f;
                return shown ? ", " + side + " ball out" : "";
            }

            static string Off(string what, PartsFX parts)
            {
                return parts.parts != null && parts.parts.Length > 0 && parts.parts[0].renderer.transform.parent == null ? ", " + what + " off" : "";
            }
        }
    }
}

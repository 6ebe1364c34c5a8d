using UnityEngine;

namespace Example
{
    /// <summary>
    /// The squid bosses: the small squid (a rotor holding its body, two hands as weak points, an
    /// ink muzzle, its paths and its animation layers) and the giant it suits up as (four weak
    /// points round a spinner that also shoot, two fists, its animation layers, its
    /// seeker, orb and ink slots and its break-apart parts); the ink with the screen splashes it
    /// leaves, and a log of each fight beside the combat log.
    /// </summary>
    public partial class Prefabs
    {
        partial void BossSquids()
        {
            var splat = Prefab("InkSplat").AddComponent<ParametricTransform>();
            var ink = Shot<MovingBullet>("SquidInk", CollisionLayer.EnemyBullet);
            ink.velocity = new Vector3(0f, 0f, -12f);
            ink.aimAtJack = true;
            ink.killWhenBehindOfJack = true;
            ink.spawnOnDeath = splat;
            var orb = Shot<MovingBullet>("SquidOrb", CollisionLayer.EnemyBullet);
            orb.velocity = new Vector3(0f, 0f, -8f);
            orb.killWhenBehindOfJack = true;

            var splashes = Prefab("InkSplashes").AddComponent<InkSplashFX>();
            splashes.splashPrefab = splat;
            splashes.splashes = new Renderer[] { Mesh("splash0", splashes.gameObject), Mesh("splash1", splashes.gameObject), Mesh("splash2", splashes.gameObject) };

            var mini = Prefab("SquidMini").AddComponent<SquidMini>();
            var go = mini.gameObject;
            go.AddComponent<EnemyIntroFX>();
            go.AddComponent<SquidLog>();
            Body(go, CollisionLayer.Enemy, CollisionTag.None, new Vector3(1.2f, 1f, 1.2f));
            mini.offsetTarget = Obj("offset", go).transform;
            mini.rotor = Obj("rotor", mini.offsetTarget.gameObject).transform;
            Mesh("body", mini.rotor.gameObject);
            mini.shootOffset = Obj("muzzle", mini.rotor.gameObject).transform;
            mini.shootOffset.localPosition = new Vector3(0f, 0.5f, -1.5f);
            mini.weakPoints = new[] { SquidPoint("handL", mini.rotor, new Vector3(-1.2f, 0.3f, -1f), 0.8f, 2), SquidPoint("handR", mini.rotor, new Vector3(1.2f, 0.3f, -1f), 0.8f, 2) };
            var fx = go.AddComponent<SquidMiniFX>();
            var swim = Player("Base", go, "Intro", "Foreshadow", "Taunt", "Chorus", "Suit", "HitReaction");
            swim.gameObject.AddComponent<ParametricState>().stateName = "Idle";
            fx.player = new[] { swim, Player("Shoot", go, "Shoot") };
            mini.bullets = new[] { new BulletParam { name = "Ink", bullet = ink } };
            // Paths: x metres round the tube, z metres along it from where each starts (the mini
            // wakes 10 behind Jack and keeps 20 ahead of him between passes).
            mini.attackPatterns = new[]
            {
                Pattern(mini, "Intro", Vector3.zero, new Vector3(5f, 0f, 10f), new Vector3(0f, 0f, 20f), new Vector3(0f, 0f, 30f)),
                Pattern(mini, "foreshadow", Vector3.zero, new Vector3(0f, 0f, 40f), new Vector3(0f, 0f, 80f)),
                Pattern(mini, "left", Vector3.zero, new Vector3(-12f, 0f, -4f), new Vector3(-12f, 0f, -8f), new Vector3(0f, 0f, -4f), Vector3.zero),
                Pattern(mini, "right", Vector3.zero, new Vector3(12f, 0f, -4f), new Vector3(12f, 0f, -8f), new Vector3(0f, 0f, -4f), Vector3.zero),
                Pattern(mini, "panic", Vector3.zero, new Vector3(6f, 0f, 8f), new Vector3(-6f, 0f, 12f), new Vector3(0f, 0f, 4f)),
                Pattern(mini, "exit", Vector3.zero, new Vector3(0f, 0f, 40f), new Vector3(0f, 0f, 80f)),
            };
            mini.squidGiant = Giant(ink, orb);
        }

        SquidGiant Giant(Bullet ink, Bullet orb)
        {
            var giant = Prefab("SquidGiant").AddComponent<SquidGiant>();
            var go = giant.gameObject;
            go.AddComponent<EnemyIntroFX>();
            go.AddComponent<PartsFX>().auto = true;
            go.AddComponent<SquidLog>();
            // Off until the intro ends; then on the Enemy layer, out to the wall, where Jack's shots
            // clank.
            Body(go, CollisionLayer.Disabled, CollisionTag.None, new Vector3(3f, 4.2f, 1f));
            Mesh("suit", go);
            var fx = go.AddComponent<SquidGiantFX>();
            fx.spinner = Obj("spinner", go).transform;
            // It rides the tube's axis: its four weak points ring it near the wall, each covering a
            // quarter of the way round (0 and 1 face each other); its shots leave from 0 and 1.
            giant.weakPoints = new WeakPoint[4];
            for (int i = 0; i < 4; i++)
            {
                float a = (i < 2 ? 2 * i : 2 * i - 3) * Mathf.PI * 0.5f;
                var at = new Vector3(3.8f * Mathf.Sin(a), -3.8f * Mathf.Cos(a), -1.5f);
                giant.weakPoints[i] = SquidPoint("weakPoint" + i, fx.spinner, at, 3.2f, 1, 2, 3);
            }
            giant.shootingPoints = new[] { giant.weakPoints[0].target, giant.weakPoints[1].target };
            giant.boxingTargets = new[] { Fist("fistL", go, -2.5f), Fist("fistR", go, 2.5f) };
            giant.boxingCollisions = System.Array.ConvertAll(giant.boxingTargets, t => t.GetComponent<CollisionBody>());
            giant.explosionPoint = Obj("explosionPoint", go).transform;
            var swim = Player("Base", go, "Intro", "SuitUp", "Ink", "Recover1", "Recover2", "FinalDeath", "HitReaction");
            swim.gameObject.AddComponent<ParametricState>().stateName = "Idle";
            var show = Player("WeakPoints", go, "ShowWeakPoints", "HideWeakPoints");
            fx.player = new[] { swim, Player("ArmL", go, "BoxLeft"), Player("ArmR", go, "BoxRight"), show };
            giant.bullets = new[]
            {
                new BulletParam { name = "Seeker", bullet = this["SquidSeeker"].GetComponent<Bullet>() },
                new BulletParam { name = "Orb", bullet = orb },
                new BulletParam { name = "Ink", bullet = ink },
            };
            giant.attackPatterns = new AttackPattern[0];
            giant.energyBarSpriteName = "SquidGiant";
            giant.dropItemPrefab = giant.dropItemDeathPrefab = this["ZCollectible"].GetComponent<ParametricTransform>();
            giant.dropItemChanceOnHit = 1f;
            return giant;
        }

        /// <summary>
        /// A weak point at a place on its parent: its body (width metres each side, off until
        /// exposed) on a plain transform, and the piece that breaks off; its hit points per round.
        /// </summary>
        static WeakPoint SquidPoint(string name, Transform parent, Vector3 at, float width, params int[] hps)
        {
            var target = Obj(name, parent.gameObject).transform;
            target.localPosition = at;
            return new WeakPoint
            {
                target = target,
                collision = Body(target.gameObject, CollisionLayer.Disabled, CollisionTag.None, new Vector3(width, 1f, 1f)),
                renderer = Mesh("piece", target.gameObject),
                HPs = hps
            };
        }

        /// <summary>
        /// A fist x metres to the side near the wall, its body on the enemy bullets' layer.
        /// </summary>
        static Transform Fist(string name, GameObject parent, float x)
        {
            var fist = Obj(name, parent);
            fist.transform.localPosition = new Vector3(x, -3.8f, -2f);
            Mesh("mesh", fist);
            Body(fist, CollisionLayer.EnemyBullet, CollisionTag.None, new Vector3(0.6f, 0.6f, 0.6f));
            return fist.transform;
        }

        /// <summary>
        /// Prints a squid's fight as it changes: its base animation, its weak points exposed and
        /// broken, shown or hidden, its fists' punches, its spin, whether it is drawn, the screen's
        /// ink splashes and the HUD's boss bar.
        /// </summary>
        class SquidLog : MonoBehaviour
        {
            string mShown;
            Quaternion mSpin;

            void LateUpdate()
            {
                var boss = GetComponent<Enemy>();
                var mini = boss as SquidMini;
                var giant = boss as SquidGiant;
                AnimationPlayer[] players = mini != null ? GetComponent<SquidMiniFX>().player : GetComponent<SquidGiantFX>().player;
                RegisteredState state = players[0].CurrentState;
                string line = "anim " + (state != null ? state.stateName : "none");
                if (giant != null)
                {
                    var suit = GetComponentInChildren<MeshRenderer>();
                    line += suit == null ? ", in pieces" : suit.enabled ? "" : ", hidden";
                    line += ", weak points " + players[3].CurrentState.stateName.Replace("WeakPoints", "").ToLower();
                    for (int i = 1; i <= 2; i++)
                    {
                        var box = (ClipState)players[i].CurrentState;
                        if (box != null && box.GetCurrentTime() < box.clip.length)
                            line += ", " + box.stateName;
                    }
                    Quaternion spin = GetComponent<SquidGiantFX>().spinner.localRotation;
                    line += !spin.Equals(mSpin) ? ", spinning" : "";
                    mSpin = spin;
                }
                WeakPoint[] points = mini != null ? mini.weakPoints : giant.weakPoints;
                for (int i = 0; i < points.Length; i++)
                {
                    if (points[i].IsDead())
                        line += ", " + points[i].target.name + " broken";
                    else if (points[i].collision.layer != CollisionLayer.Disabled)
                        line += ", " + points[i].target.name + " exposed";
                }
                int splashes = System.Array.FindAll(InkSplashFX.Inst.splashes, s => s.enabled).Length;
                line += splashes > 0 ? ", ink splashes " + splashes : "";
                line += HudUI.Inst.IsWatching ? ", boss bar on" : "";
                if (line != mShown)
                    Debug.Log("[" + Host.F(Time.realtimeSinceStartup) + "s] " + boss.GetType().Name + " " + line);
                mShown = line;
            }
        }
    }
}

using UnityEngine;

namespace Example
{
    /// <summary>
    /// Regular enemy kinds (share B): the chameleon snakes and their spinning ring, the galaxianoid
    /// snake, the lone laser enemy, the twins, the galaga formation with its bosses and escorts,
    /// the drifting groups (CasoGroup, SimpleGroupAI) and the mini squid's activator; each kind
    /// here and of the enemy core with a log of its phases beside the combat log.
    /// </summary>
    public partial class Prefabs
    {
        partial void EnemyKindsB()
        {
            var z = this["ZCollectible"].GetComponent<ParametricTransform>();

            var snake = Kind<ChameleonSnake>("ChameleonSnake", "EnemyShot", z);
            Mesh("body", snake.gameObject);
            snake.gunOffset = Obj("gun", snake.gameObject).transform;
            snake.gunOffset.localPosition = new Vector3(0f, 0f, -1f);
            Swoops(snake, "swoop");
            snake.attackPatterns = new[]
            {
                snake.attackPatterns[0],
                Pattern(snake, "dragon1", Vector3.zero, new Vector3(5f, 0f, 10f), new Vector3(5f, 0f, 25f), new Vector3(0f, 0f, 40f)),
                Pattern(snake, "dragon2", Vector3.zero, new Vector3(-5f, 0f, 10f), new Vector3(-5f, 0f, 25f), new Vector3(0f, 0f, 40f)),
                Pattern(snake, "exit", Vector3.zero, new Vector3(0f, 0f, 15f), new Vector3(0f, 0f, 30f))
            };
            var ring = Group<ChameleonSnakeGroup>("ChameleonSnakeGroup", snake, -6f, -2f, 2f, 6f);
            Drops(ring, z);

            var galSnake = Kind<GalaxianoidSnake>("GalaxianoidSnake", "EnemyShot", z);
            galSnake.body = Mesh("body", galSnake.gameObject).transform;
            galSnake.gunOffset = Obj("gun", galSnake.gameObject).transform;
            galSnake.gunOffset.localPosition = new Vector3(0f, 0f, -1f);
            galSnake.SfxJukeboxId = "EnemyShot";
            Swoops(galSnake, "swoop");
            var line = Group<SimpleGroupAI>("SimpleGroupAI", galSnake, 0f, 0f, 0f, 0f);
            for (int i = 0; i < line.children.Length; i++)
                line.children[i].offsetU = 1.5f * i;
            Swoops(line, "weave");
            Drops(line, z);

            var single = Kind<SingleEnemy>("SingleEnemy", "EnemyLaser", z);
            single.body = Mesh("body", single.gameObject).transform;
            Swoops(single, "dive");
            var intro = Pattern(single, "Intro", Vector3.zero, new Vector3(4f, 0f, 15f), new Vector3(0f, 0f, 30f), new Vector3(-4f, 0f, 40f), new Vector3(0f, 0f, 60f));
            single.attackPatterns = new[] { single.attackPatterns[0], intro };
            Drops(Group<CasoGroup>("CasoGroup", single, -6f, -2f, 2f, 6f), z);

            var twin = Kind<TandemTwinAI>("TandemTwinAI", "EnemyShot", z);
            twin.headjoint = Mesh("head", twin.gameObject).transform;
            twin.body = Mesh("body", twin.gameObject).transform;
            twin.leftGunOffset = new Vector3(-0.5f, 0f, -1f);
            twin.rightGunOffset = new Vector3(0.5f, 0f, -1f);
            twin.sparkParticles = Child<ParticleEmitter>("SparksL", twin.gameObject);
            twin.sparkParticles2 = Child<ParticleEmitter>("SparksR", twin.gameObject);
            Swoops(twin, "leftAttack", "rightAttack");
            Drops(Pair<Twin>("Twin", twin), z);
            Drops(Pair<TandemTwins>("TandemTwins", twin), z).gameObject.AddComponent<EnemyIntroFX>();

            var gal = this["Galaxianoid"].GetComponent<Galaxianoid>();
            var boss = Drops(Pair<GalagaBoss>("GalagaBoss", gal), z);
            Swoops(boss, "Left", "Right");
            var galaga = Group<GalagaGroup>("GalagaGroup", boss, -6f, 6f, -2f, 2f);
            galaga.children[2].enemy = galaga.children[3].enemy = gal;
            galaga.children[2].offsetU = galaga.children[3].offsetU = -2.5f;
            Drops(galaga, z);

            Prefab("SquidMiniActivator").AddComponent<SquidMiniActivator>();

            foreach (string kind in new[] { "ChameleonSnake", "ChameleonSnakeGroup", "GalaxianoidSnake", "SimpleGroupAI", "SingleEnemy",
                "CasoGroup", "TandemTwinAI", "Twin", "TandemTwins", "GalagaBoss", "GalagaGroup",
                "Galaxianoid", "GalaxianoidGroup", "LaserGunner", "LaserGunnerGroup", "Bat", "BatGroup" })
                this[kind].AddComponent<KindsBLog>();
        }

        /// <summary>
        /// A group of two, its children named "left" and "right" as the twins and escorts are found.
        /// </summary>
        T Pair<T>(string name, Enemy kind) where T : EnemyGroup
        {
            var group = Group<T>(name, kind, -3f, 3f);
            group.children[0].name = "left";
            group.children[1].name = "right";
            return group;
        }

        /// <summary>
        /// The group's item, dropped when its last member goes.
        /// </summary>
        static T Drops<T>(T group, ParametricTransform item) where T : EnemyGroup
        {
            group.dropItemPrefab = item;
            group.dropItemChanceOnHit = 0f;
            return group;
        }

        /// <summary>
        /// Prints each change of an enemy's phase (custom intro, intro from behind Jack, in its row,
        /// attack on a named path), its hops, its intro effect starting and a group's drift round
        /// the tube (at most every half second).
        /// </summary>
        class KindsBLog : MonoBehaviour
        {
            string mShown;
            float mV;
            float mShownTime;
            bool mIntro;

            void OnEnable()
            {
                mShown = null;
                mIntro = false;
            }

            void LateUpdate()
            {
                var enemy = GetComponent<Enemy>();
                if (!enemy.IsAlive)
                    return;
                if (mIntro && !enemy.enemyIntro)
                    Log(name + " intro effect");
                mIntro = enemy.enemyIntro;
                string phase = enemy.CurrentState == Enemy.State.CustomIntro ? "custom intro"
                    : enemy.CurrentState == Enemy.State.Intro ? "intro"
                    : enemy.CurrentState == Enemy.State.Attack ? "attack" + (enemy.currentAttackPattern != null ? " " + enemy.currentAttackPattern.name : "")
                    : "row";
                if (!(enemy is EnemyGroup) && enemy.GetRDistFromFloor() > 0.75f)
                    phase += ", up";
                bool drifted = enemy is EnemyGroup && Mathf.Abs(MathUtil.DiffWrappedPlusMinusHalf(enemy.v, mV)) > 0.1f && Time.time > mShownTime + 0.5f;
                if (phase != mShown || drifted)
                {
                    Log(name + " " + phase + " v=" + Host.F(MathUtil.Wrap01(enemy.v)) + " du=" + Host.F(enemy.GetUDistFromJack()));
                    mShown = phase;
                    mV = enemy.v;
                    mShownTime = Time.time;
                }
            }

            static void Log(string line)
            {
                Debug.Log("[" + Host.F(Time.realtimeSinceStartup) + "s] " + line);
            }
        }
    }
}

/*
 * Builds every prefab as a plain GameObject tree in code and files each root under its name in one
 * lookup that the indexer reads. The constructor runs the builders in a fixed order, and the
 * helpers Obj, Child, Mesh, Body and Player make the named children and components that the
 * scripts expect. EngineLoop.buildingAssets is on for the whole build. The finally block turns it
 * off again even if a builder throws. Any builder declared as a partial method without a body is
 * dropped together with its call, so its prefabs are simply not in the lookup.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Example
{
    /// <summary>
    /// The prefabs, as blank placeholders built in code: only the children, components and values
    /// that the scripts look up. Built as assets (no messages) and copied by Instantiate.
    /// </summary>
    public partial class Prefabs
    {
        /// <summary>
        /// Maps names to root objects. A name registered twice keeps only the later object.
        /// </summary>
        readonly Dictionary<string, GameObject> mByName = new Dictionary<string, GameObject>();

        public Prefabs()
        {
            // The flag is raised before the first builder runs, so every object made below is
            // built with it on.
            EngineLoop.buildingAssets = true;
            try
            {
                Jack();
                ZCollectible();
                // A prefab with no children, only a MovingParametricTransform on its root.
                Prefab("MovingParametricTransform").AddComponent<MovingParametricTransform>();
                Collectibles();
                Weapons();
                Enemies();
                Menus();
                EnemyKindsA();
                EnemyKindsB();
                BossRobotank();
                BossScorpion();
                BossSquids();
            }
            finally
            {
                EngineLoop.buildingAssets = false;
            }
        }

        /// <summary>
        /// By the C# partial-method rule, any of these without an implementation is removed along
        /// with its call in the constructor and in Jack.
        /// </summary>
        partial void Collectibles();
        partial void Weapons();
        partial void Enemies();
        partial void Menus();
        partial void EnemyKindsA();
        partial void EnemyKindsB();
        partial void BossRobotank();
        partial void BossScorpion();
        partial void BossSquids();
        partial void JackWeapons(WeaponMgr weapons);

        /// <summary>
        /// An unknown name throws a KeyNotFoundException that names the prefab, rather than
        /// returning null.
        /// </summary>
        public GameObject this[string name]
        {
            get
            {
                GameObject go;
                if (!mByName.TryGetValue(name, out go))
                    throw new KeyNotFoundException("no prefab " + name);
                return go;
            }
        }

        /// <summary>
        /// With no parent the object is left at the root.
        /// </summary>
        public static GameObject Obj(string name, GameObject parent = null)
        {
            var go = new GameObject(name);
            if (parent != null)
                go.transform.parent = parent.transform;
            return go;
        }

        /// <summary>
        /// Blank clips named by the ids the scripts play.
        /// </summary>
        public static AudioClip[] Clips(params string[] ids)
        {
            // One clip per id, each one second long. No ids gives an empty array.
            return Array.ConvertAll(ids, id => new AudioClip { name = id, length = 1f });
        }

        /// <summary>
        /// Makes the named child first and then adds T to it, so the returned component's
        /// gameObject is the child, not the parent.
        /// </summary>
        public static T Child<T>(string name, GameObject parent) where T : Component
        {
            return Obj(name, parent).AddComponent<T>();
        }

        /// <summary>
        /// Only objects made through Prefab can be fetched with the indexer. Children made with Obj
        /// stay unnamed in the lookup.
        /// </summary>
        public GameObject Prefab(string name)
        {
            var go = Obj(name);
            mByName[name] = go;
            return go;
        }

        static MeshRenderer Mesh(string name, GameObject parent)
        {
            var mr = Child<MeshRenderer>(name, parent);
            // Each renderer gets its own new Material, not a shared one.
            mr.sharedMaterial = new Material();
            return mr;
        }

        static CollisionBody Body(GameObject go, CollisionLayer layer, CollisionTag tag, Vector3 extent)
        {
            // An existing CollisionBody is reused, so calling Body again on the same object only
            // reconfigures it and never adds a second body.
            var body = go.GetComponent<CollisionBody>() ?? go.AddComponent<CollisionBody>();
            body.layer = layer;
            body.tag = tag;
            body.extent = extent;
            return body;
        }

        /// <summary>
        /// An AnimationPlayer on its own child, with one state component per name (clip states
        /// get a one-second clip unless a length is given).
        /// </summary>
        public static AnimationPlayer Player(string name, GameObject parent, params string[] clips)
        {
            // Every ClipState sits on the same child as the AnimationPlayer, which is added after
            // them.
            var go = Obj(name, parent);
            foreach (string clip in clips)
            {
                var state = go.AddComponent<ClipState>();
                state.stateName = clip;
                state.clip = new AnimationClip { name = clip, length = 1f };
            }
            return go.AddComponent<AnimationPlayer>();
        }

        void Jack()
        {
            var go = Prefab("Jack");
            go.AddComponent<ParametricTransform>();
            var main = Body(go, CollisionLayer.Player, CollisionTag.Player, new Vector3(0.6f, 0.6f, 0.6f));
            // The sleep-stream body sits on its own child, starts on the Disabled layer, and is
            // larger than the main body (4, 4, 6 against 0.6 on each side).
            var sleepStream = Body(Obj("SleepStream", go), CollisionLayer.Disabled, CollisionTag.SleepStreamAttack, new Vector3(4f, 4f, 6f));
            var nav = Player("Nav", go, "spinL", "spinR", "celeration", "opening", "flyToClock1", "flyToClock2", "flyToClock3",
                "turnningMechSuitUp", "openingMusic", "turnningZcombo", "spinMegaRamp", "damage1", "damage2", "spinBack",
                "damageSpinForward", "turnning", "spin1", "spin2");
            var navState = nav.gameObject.AddComponent<Parametric2State>();
            navState.stateName = "Nav";
            // Each ClipState made by Player above gets the Nav state as its nextState.
            foreach (var clip in nav.GetComponents<ClipState>())
                clip.nextState = navState;
            var fx = go.AddComponent<JackFX>();
            fx.playerNav = nav;
            fx.playerShoot = Player("Shoot", go, "StartShooting", "EndShooting");
            var weapons = go.AddComponent<WeaponMgr>();
            // Starts as an empty array before JackWeapons runs, so the list is never null even
            // when JackWeapons has no body.
            weapons.weapons = new WeaponEntry[0];
            JackWeapons(weapons);
            weapons.gunSpawnTransform = Mesh("Gun", go).transform;
            var jack = go.AddComponent<Jack>();
            jack.rGravity = 100f;
            jack.mainCollider = main;
            jack.sleepStreamCollider = sleepStream;
            jack.stasisEffect = Obj("StasisEffect", go);
            jack.jetpack = Mesh("Jetpack", go).gameObject;
            jack.mechRoot = Obj("MechRoot", go).transform;
            jack.appDropParticles = Child<ParticleEmitter>("AppDrop", go);
            jack.zFieldParticles = Child<ParticleEmitter>("ZField", go);
            jack.musicNoteParticlesR = Child<ParticleEmitter>("MusicNotesR", go);
            jack.musicNoteParticlesL = Child<ParticleEmitter>("MusicNotesL", go);
            // Rig and Smoke are sibling children of Jack. The rig's smoke field points at the
            // sibling emitter.
            Child<JackRig>("Rig", go).smoke = Child<ParticleEmitter>("Smoke", go);
            Child<TrailRenderer>("Trail", go);
            var camera = Child<Camera>("Camera", go);
            camera.gameObject.AddComponent<CameraFX>();
        }

        void ZCollectible()
        {
            // A trigger body on the root, an empty joint1, and the mesh under joint2.
            var go = Prefab("ZCollectible");
            go.AddComponent<ZCollectible>();
            Body(go, CollisionLayer.PlayerTrigger, CollisionTag.None, new Vector3(0.8f, 0.8f, 0.8f));
            Obj("joint1", go);
            Mesh("mesh", Obj("joint2", go));
        }
    }
}

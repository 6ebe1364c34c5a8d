/*
 * Builds the pickup, obstacle, level-event and mover prefabs by kind name through the class's
 * Prefab, Obj, Mesh and Body builders, and attaches PlayLog to the already built Jack. Order
 * inside Collectibles matters where one prefab refers to another: the shield exists before the
 * dash ring takes its transform, and the magnet bomb before the magnet token takes it. Every
 * frame, PlayLog keeps the last text shown for each watched value on Jack and prints a line only
 * when one changes. It also prints every game event the manager raises.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Example
{
    /// <summary>
    /// The collectibles, obstacles, level events and movers that level files place, by kind name.
    /// </summary>
    public partial class Prefabs
    {
        static readonly Vector3 kTokenExtent = new Vector3(0.8f, 0.8f, 0.8f);
        static readonly Vector3 kObstacleExtent = new Vector3(1.5f, 1.5f, 0.5f);
        static readonly Vector3 kEventExtent = new Vector3(0f, 0f, 1f);

        partial void Collectibles()
        {
            // Looked up by name, so Jack must be built before Collectibles runs; PlayLog reads
            // Jack's component from the same object.
            this["Jack"].AddComponent<PlayLog>();

            var shield = Prefab("Shield");
            Mesh("mesh", shield);

            // The magnet bomb is built here, not through BombPrefab: it has a Player-layer body
            // tagged PlayerMagnet, six deep over the whole cross-section, and does not die on
            // collision.
            var bomb = Obj("MagnetBomb").AddComponent<Bomb>();
            bomb.material = new Material();
            bomb.resolution = 8;
            bomb.dieOnCollision = false;
            bomb.spawnOnWake = new Transform[0];
            bomb.hideList = new GameObject[0];
            Body(bomb.gameObject, CollisionLayer.Player, CollisionTag.PlayerMagnet, new Vector3(0f, 0f, 6f)).shape = CollisionShapeType.ParametricCrossSection;
            // MagnetCollectible keeps the bomb just built as its magnetBombPrefab.
            Token<MagnetCollectible>("MagnetCollectible").magnetBombPrefab = bomb;
            Token<MusicNote>("MusicNote");
            Token<WeaponCollectible>("WeaponCollectible");

            var ring = Prefab("DashRing").AddComponent<DashRing>();
            Body(ring.gameObject, CollisionLayer.PlayerTrigger, CollisionTag.DashRingBooster, kObstacleExtent);
            Mesh("mesh", ring.gameObject);
            // The shield built above becomes the ring's shieldPrefab, so it must come first.
            ring.shieldPrefab = shield.transform;
            var triangle = Prefab("SloMoTriangle");
            triangle.AddComponent<SloMoTriangle>();
            Body(triangle, CollisionLayer.PlayerTrigger, CollisionTag.Slomo, kObstacleExtent);
            Mesh("mesh", triangle);

            // All six use kObstacleExtent and differ only in layer and tag; DamagingWall alone
            // sits on the Wall layer.
            Obstacle("Ramp", CollisionLayer.PlayerTrigger, CollisionTag.Ramp);
            Obstacle("RampHigh", CollisionLayer.PlayerTrigger, CollisionTag.RampHigh);
            Obstacle("RampMini", CollisionLayer.PlayerTrigger, CollisionTag.RampMini);
            Obstacle("Train", CollisionLayer.PlayerTrigger, CollisionTag.Train);
            Obstacle("DamagingWall", CollisionLayer.Wall, CollisionTag.DamagingWall);
            Obstacle("Stasis", CollisionLayer.PlayerTrigger, CollisionTag.Stasis);

            // Each prefab is named after its type, so GameEvent's prefab is "GameEvent".
            LevelEvent<GameEvent>();
            LevelEvent<CameraEvent>();
            LevelEvent<GravitySectionEvent>();
            LevelEvent<GridDriftEvent>();
            LevelEvent<HackEvent>();
            LevelEvent<SoundEvent>();
            LevelEvent<HudTimeEvent>();
            LevelEvent<CheckpointEvent>();
            LevelEvent<PauseEvent>();
            LevelEvent<UnpauseEvent>();
            // TubeEvent gets no body, unlike the events above.
            Prefab("TubeEvent").AddComponent<TubeEvent>();

            var field = Prefab("SpawnField");
            field.AddComponent<SpawnField>();
            var config = field.AddComponent<SpawnConfig>();
            config.despawnType = PlacementStream.DespawnType.AutoDespawnAtDistUnlessPaused;
            Prefab("UVFloor").AddComponent<UVFloor>().GetComponent<MeshRenderer>().sharedMaterial = new Material();
            Prefab("Ring").AddComponent<Ring>().GetComponent<MeshRenderer>().sharedMaterial = new Material();
            Prefab("SpinningParametricTransform").AddComponent<SpinningParametricTransform>();
            Prefab("PauseDecoration").AddComponent<PauseDecoration>();
            var shipmate = Prefab("Shipmate");
            shipmate.AddComponent<ParametricTransform>();
            shipmate.AddComponent<Shipmate>();
            // The innermost call runs first: BodyRotor goes under Shipmate, Body under BodyRotor,
            // and RigRotor under Body.
            Obj("RigRotor", Obj("Body", Obj("BodyRotor", shipmate)));
        }

        /// <summary>
        /// A pickup: outer ring joint1, inner ring joint2 with its renderer, touched by the player.
        /// </summary>
        T Token<T>(string name) where T : ParametricTransform
        {
            var go = Prefab(name);
            var token = go.AddComponent<T>();
            Body(go, CollisionLayer.PlayerTrigger, CollisionTag.None, kTokenExtent);
            Obj("joint1", go);
            Mesh("mesh", Obj("joint2", go));
            return token;
        }

        /// <summary>
        /// A placed body whose tag Jack reacts to (ramps, trains, walls, stasis).
        /// </summary>
        void Obstacle(string name, CollisionLayer layer, CollisionTag tag)
        {
            var go = Prefab(name);
            go.AddComponent<ParametricTransform>();
            Body(go, layer, tag, kObstacleExtent);
        }

        /// <summary>
        /// An event triggered by the player anywhere round the tube at its u.
        /// </summary>
        void LevelEvent<T>() where T : ParametricTransform
        {
            // typeof(T).Name gives the unqualified class name, e.g. "CheckpointEvent", with no
            // namespace.
            var go = Prefab(typeof(T).Name);
            go.AddComponent<T>();
            Body(go, CollisionLayer.PlayerTrigger, CollisionTag.None, kEventExtent).shape = CollisionShapeType.ParametricCrossSection;
        }

        /// <summary>
        /// Rides on Jack and prints what the placed kinds do to him and the level: the game's
        /// events, and each change of slow motion, the game clock, combos, shield, sleep stream,
        /// jump, stasis, the streams' pause, checkpoint, camera, gravity, lanes, tube radius, bomb
        /// slot, bonus mech and the sound effect played.
        /// </summary>
        class PlayLog : MonoBehaviour
        {
            /// <summary>
            /// Last value shown per key. A key's first value is stored without being logged.
            /// </summary>
            readonly Dictionary<string, string> mShown = new Dictionary<string, string>();
            float mGameTime;

            void Start()
            {
                // Walks the enum from CollectedZ up to, but not including, Max, so it relies on
                // the types sitting between those two; MovedSideways is left out.
                for (var type = GameEventType.CollectedZ; type < GameEventType.Max; type++)
                {
                    if (type != GameEventType.MovedSideways)
                        GameEventMgr.Inst.ListenForEvent(type, (sender, t, data) => Log("event " + t + (data != null ? " " + data : "")));
                }
            }

            void LateUpdate()
            {
                Jack jack = GetComponent<Jack>();
                UpdateMgr update = UpdateMgr.Inst;
                // Both checks are skipped while paused, so a frozen clock during a pause is not
                // reported.
                if (GameFlowMgr.Inst.GetStatus() != GameFlowMgr.Status.Pause)
                {
                    // On when scaled time is under 90% of unscaled: 0.008 against 0.016 reads as
                    // on, 0.015 against 0.016 as off.
                    Show("slow motion", update.deltaTime < 0.9f * update.unscaledCappedDeltaTime ? "on" : "off");
                    // Stopped when time advanced this frame but the HUD clock did not change since
                    // the last frame.
                    Show("game clock", update.deltaTime > 0f && HudUI.Inst.gameTime == mGameTime ? "stopped" : "running");
                }
                // Updated every frame, paused or not, so the first check after a pause compares
                // against the value from the pause.
                mGameTime = HudUI.Inst.gameTime;
                Show("combos", TutorialUI.Inst.ZComboCount.ToString());
                Show("shield", jack.HasShield ? "on" : "off");
                Show("sleep stream", jack.InSleepStream ? "on" : "off");
                // Anything more than 0.1 above the ground counts as up.
                Show("jump", jack.ParametricTransform.GetDistanceAboveGround() > 0.1f ? "up" : "down");
                Show("stasis", jack.stasisEffect.active ? "on" : "off");
                Show("streams", SceneMgr.Inst.StreamsPaused ? "paused" : "running");
                Show("checkpoint", GameFlowMgr.Checkpoint.ToString());
                Show("camera", GetComponentInChildren<CameraFX>().transform.localPosition.ToString());
                Show("gravity", jack.extraGravity.anyOn ? "on" : "off");
                Show("lanes", jack.gridCount.ToString());
                Show("tube radius", Host.F(SceneMgr.Inst.primarySpline.Radius));
                Show("bomb", WeaponMgr.Inst.Secondary != null ? WeaponMgr.Inst.Secondary.name : "none");
                Show("bonus mech", WeaponMgr.Inst.disableBonusMech ? "disabled" : "enabled");
                // Count and id together make the value, so the same effect played twice still
                // changes it.
                Show("sfx", Jukebox.Inst.sfxCount + " " + Jukebox.Inst.lastSfxId);
            }

            void Show(string key, string value)
            {
                string before;
                if (mShown.TryGetValue(key, out before) && before != value)
                    Log(key + " " + (key == "sfx" ? Jukebox.Inst.lastSfxId : value));
                mShown[key] = value;
            }

            static void Log(string line)
            {
                // Lines are stamped with real time since startup, so slow motion does not skew
                // them.
                Debug.Log("[" + Host.F(Time.realtimeSinceStartup) + "s] " + line);
            }
        }
    }
}

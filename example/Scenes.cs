/*
 * Creates all prefabs once in the constructor, then builds scenes by name. A name that has a level
 * file becomes a level, a menu name goes to the menu builder, and any other name is logged as an
 * error. Level first ensures the kept-alive managers exist. It then adds the per-level managers in
 * a fixed order, applies header values to LevelSettings, and gives SceneMgr the tracker data read
 * from the same file. Enemy and menu objects are added after the managers they look up, and Jack
 * is instantiated last.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Example
{
    /// <summary>
    /// Builds each scene by name, as Unity would load it: the kept-alive managers once, and per
    /// level the gameplay objects with SceneMgr.trackerData read from levels/&lt;name&gt;.txt and its
    /// LevelSettings from that file's header lines.
    /// </summary>
    public partial class Scenes
    {
        readonly Host mHost;
        public readonly Prefabs prefabs;

        public Scenes(Host host)
        {
            mHost = host;
            prefabs = new Prefabs();
        }

        public static string LevelPath(string name)
        {
            return Path.Combine(Host.Root, "levels", name + ".txt");
        }

        public void Build(string name)
        {
            // A level file takes precedence, so a levels file named after a menu scene would
            // replace that menu.
            if (File.Exists(LevelPath(name)))
                Level(name);
            else if (!MenuScene(name))
                Debug.LogError("No scene named " + name);
        }

        /// <summary>
        /// Bootstrap and Title; true when name is one of them.
        /// </summary>
        bool MenuScene(string name)
        {
            // Stays false when the partial method has no body or does not recognise the name.
            bool built = false;
            MenuScene(name, ref built);
            return built;
        }

        partial void MenuScene(string name, ref bool built);
        partial void MenuManagers(GameObject managers);
        partial void MenuObjects(GameObject level);
        partial void EnemyObjects(GameObject level);

        /// <summary>
        /// The managers that live across loads (Bootstrap makes them; a level run on its own too).
        /// </summary>
        public void Managers()
        {
            // Options.Inst serves as the marker that the managers already exist, so running a
            // level after Bootstrap does not make a second set.
            if (Options.Inst != null)
                return;
            var go = new GameObject("Managers");
            go.AddComponent<Options>();
            go.AddComponent<LevelLoader>();
            go.AddComponent<ButtonMgr>();
            MenuManagers(go);
            var jukebox = go.AddComponent<Jukebox>();
            jukebox.music = Prefabs.Clips("ingame", "boss", "SpaceTheme");
            jukebox.sfx = Prefabs.Clips("AchievementPop", "Angler", "BarrelRoll", "BatAttack1", "BatStasisBomb", "BossGun", "BossLegExplosion", "BossLoseLeg", "BossPanic", "BossRocket", "BossSummon", "BossTaunt", "BossTransform",
                "BeardedDragonPropeller", "BeardedDragonRoar", "Boost", "ButtonPress1", "ButtonPress2", "ButtonPress3",
                "ButtonPress4", "ChameleonHiss2", "Clock2", "CollectZ", "Combo", "ComboMiss", "EnemyExplode1", "EnemyExplode2", "EnemyShot", "Freeze", "Hit",
                "JackFlight", "JackOuch0", "JackOuch1", "JackOuch2", "JackOuch3", "JackOuch4", "JackWeaponChange", "JackWeee", "JackWhaahoo2", "JackYeah", "Jelly", "Laser", "Magnet",
                "RampHigh", "RampLow", "RampMega", "Ring0", "Ring1", "Ring2", "Ring3", "Ring4", "Ring5", "Ring6",
                "ScorpionAttack", "ScorpionIntro", "ScorpionReform", "ScorpionReformFail", "ScorpionRoar", "ScorpionWalk",
                "SleepStream", "SleepStream2", "SquidBossIdle", "SquidBossIntro", "SquidBossSplat1", "SquidBossSuitUp",
                "SquidBossSuperTwister", "SquidStateChange", "VultureFire", "VultureIntro");
            // Keeps the managers through later scene loads.
            Object.DontDestroyOnLoad(go);
        }

        public void Level(string name)
        {
            Managers();
            var level = new GameObject("Level");
            level.AddComponent<UpdateMgr>();
            level.AddComponent<CollisionManager>();
            level.AddComponent<GameEventMgr>();
            level.AddComponent<BatchManager>();
            level.AddComponent<FlareMgr>();
            level.AddComponent<HudUI>();
            var settings = level.AddComponent<LevelSettings>();
            // The headers are read on their own here, and the file is read again below for the
            // tracker data.
            Dictionary<string, string> header = LevelFile.Headers(LevelPath(name));
            string value;
            // A missing key leaves LevelSettings at its default value.
            if (header.TryGetValue("jackIntroSoundId", out value))
                settings.jackIntroSoundId = value;
            if (header.TryGetValue("underwater", out value))
                settings.underwater = LevelFile.Parse<bool>(value);
            level.AddComponent<EnemyMgr>();
            mHost.Watch(level.AddComponent<SpawnMgr>());
            var tube = new GameObject("Tube");
            tube.AddComponent<DynamicTubePath>();
            // Prefab names in the level file are resolved with the indexer, so an unknown name
            // throws while the level is being built.
            tube.AddComponent<SceneMgr>().trackerData = LevelFile.Read(LevelPath(name), n => prefabs[n]);
            // Must come after EnemyMgr is added, because EnemyObjects fetches it with
            // GetComponent.
            EnemyObjects(level);
            level.AddComponent<GameFlowMgr>();
            MenuObjects(level);
            // Jack is a copy of the prefab, made after every manager and object above exists.
            Object.Instantiate(prefabs["Jack"]);
        }
    }
}

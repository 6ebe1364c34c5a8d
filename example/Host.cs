using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;

namespace Example
{
    /// <summary>
    /// Does what Unity does for the game: builds the named scene's objects (Scenes), runs the frame
    /// loop at a fixed 1/30 s with a seeded Random, feeds the input script and prints a status line
    /// each second beside the game's own Debug.Log lines.
    /// </summary>
    public class Host
    {
        public const float FrameTime = 1f / 30f;

        readonly TextWriter mOut;
        readonly List<ParametricTransform> mSpawned = new List<ParametricTransform>();
        int mFrames;

        public Scenes scenes;

        public Host(TextWriter output)
        {
            mOut = output;
        }

        public float Time { get { return mFrames * FrameTime; } }

        /// <summary>
        /// The project's root: the nearest folder upward that holds levels/.
        /// </summary>
        public static string Root
        {
            get
            {
                foreach (string start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
                {
                    for (var dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
                    {
                        if (Directory.Exists(Path.Combine(dir.FullName, "levels")))
                            return dir.FullName;
                    }
                }
                throw new DirectoryNotFoundException("levels/");
            }
        }

        public void Start(string scene)
        {
            EngineLoop.Reset();
            // A fresh launch: the game's statics that outlive a scene start over.
            GameFlowMgr.Checkpoint = 0;
            GameFlowMgr.Checkpoint_hadWeapon = false;
            GameFlowMgr.Checkpoint_gameTime = 0;
            GameFlowMgr.Checkpoint_zCount = GameFlowMgr.Checkpoint_extraScore = GameFlowMgr.Checkpoint_zComboCount = 0;
            Title.showEndingQueued = Title.finishedEndingQueued = false;
            SquidMini.killedOnce = false;
            UnityEngine.Random.InitState(1);
            mFrames = 0;
            mSpawned.Clear();
            scenes = new Scenes(this);
            Application.sceneBuilder = scenes.Build;
            Application.LoadLevel(scene);
        }

        /// <summary>
        /// Called by the scenes when a SpawnMgr wakes: prints what the streams place and unplace.
        /// </summary>
        public void Watch(SpawnMgr spawnMgr)
        {
            spawnMgr.onWillSpawn += item =>
            {
                Delegates.Action despawned = () => Print("despawn " + item.name + " u=" + F(item.u));
                var enemy = item as Enemy;
                // An enemy's sleep skips the base callbacks; its own onSleep is cleared after each.
                if (enemy != null)
                    enemy.onSleep += despawned;
                if (!mSpawned.Contains(item))
                {
                    mSpawned.Add(item);
                    if (enemy == null)
                        item.onSleepCallbacks += despawned;
                }
                Print("spawn " + item.name + " u=" + F(item.u) + " v=" + F(item.v));
            };
        }

        public void Step()
        {
            EngineLoop.Step(FrameTime);
            mFrames++;
        }

        public void Run(List<InputEvent> events, float seconds)
        {
            int next = 0;
            float nextStatus = Mathf.Floor(Time + 1e-4f) + 1;
            while (Time < seconds - 1e-4f && !Application.quitRequested)
            {
                while (next < events.Count && events[next].time <= Time + 1e-4f)
                    events[next++].Apply();
                Step();
                if (Time >= nextStatus - 1e-4f)
                {
                    mOut.WriteLine(Status());
                    nextStatus += 1;
                }
            }
        }

        public int LiveEnemies()
        {
            mSpawned.RemoveAll(p => p == null);
            return mSpawned.FindAll(p => p is Enemy && p.IsAlive).Count;
        }

        public string Status()
        {
            string line = "[" + F(Time) + "s] scene=" + Application.loadedLevelName;
            if (GameFlowMgr.Inst != null)
                line += " status=" + GameFlowMgr.Inst.GetStatus();
            if (Jack.Inst != null && Jack.Inst.ParametricTransform != null)
                line += " u=" + F(Jack.Inst.u) + " v=" + F(Jack.Inst.v) + " speed=" + F(Jack.Inst.speed);
            if (HudUI.Inst != null)
                line += " energy=" + F(HudUI.Inst.QueryEnergy()) + " z=" + HudUI.Inst.collectedZCount + " score=" + HudUI.Inst.score;
            return line + " enemies=" + LiveEnemies();
        }

        void Print(string text)
        {
            mOut.WriteLine("[" + F(Time) + "s] " + text);
        }

        public static string F(float value)
        {
            return value.ToString("0.00", CultureInfo.InvariantCulture);
        }
    }
}

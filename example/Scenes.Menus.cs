using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace Example
{
    /// <summary>
    /// The menus' part of the scenes: Bootstrap (the kept-alive managers and singletons, then the
    /// title), the menu managers, each level's menus, tutorial overlay and (for a "type Music"
    /// level) MusicLevel, and the title on the "Title" level; and logs of what the menus and the
    /// extras show.
    /// </summary>
    public partial class Scenes
    {
        partial void MenuScene(string name, ref bool built)
        {
            if (name != "Bootstrap")
                return;
            Managers();
            new GameObject("RuntimeStuff").AddComponent<RuntimeStuff>().prefabs = new[] { prefabs["Singletons"] };
            new GameObject("Bootstrap").AddComponent<Bootstrap>();
            built = true;
        }

        partial void MenuManagers(GameObject managers)
        {
            GamePrefs.Load();
            managers.AddComponent<TouchMgr>();
            managers.AddComponent<SelectionUI>();
            var database = managers.AddComponent<LevelDatabase>();
            LevelList(database);
            managers.AddComponent<LevelStats>();
            managers.AddComponent<FlurryHelper>();
            Prefabs.Child<Text>("Text", managers);
            managers.AddComponent<SocialUI>().socialPrefab = prefabs["Social"].GetComponent<Anim>();
            managers.AddComponent<MenuLog>();
            managers.AddComponent<ExtrasLog>();
            // A scene run on its own gets the singletons that Bootstrap's RuntimeStuff makes.
            if (Application.loadedLevelName != "Bootstrap")
                UnityEngine.Object.Instantiate(prefabs["Singletons"]);
        }

        partial void MenuObjects(GameObject level)
        {
            level.GetComponent<GameFlowMgr>().irisPrefab = prefabs["Iris"].GetComponent<Iris>();
            level.AddComponent<MainMenuUI>();
            Prefabs.Child<ControlUI>("Controls", level);
            level.AddComponent<WorldSelectUI>().worldSelectPrefab = prefabs["WorldSelect"].GetComponent<Anim>();
            level.AddComponent<LevelSelectUI>().levelSelectPrefab = prefabs["LevelSelect"].GetComponent<Anim>();
            if (Application.loadedLevelName == "Title")
                level.AddComponent<Title>().titlePrefab = prefabs["Title"].GetComponent<Anim>();
            UnityEngine.Object.Instantiate(prefabs["TutorialUI"]);
            string type;
            if (LevelFile.Headers(LevelPath(Application.loadedLevelName)).TryGetValue("type", out type) && type == "Music")
                level.AddComponent<MusicLevel>();
        }

        /// <summary>
        /// The levels are the files of levels/ with a "box" header, by box and name; each box takes
        /// its starsRequired header (-1, unlocked by progression, when none has one). The world
        /// select's first entry is the achievements (-9001), its last the other games (9002).
        /// </summary>
        static void LevelList(LevelDatabase database)
        {
            var levels = new List<LevelData>();
            var boxes = new SortedDictionary<int, BoxData>
            {
                { -9001, new BoxData { number = -9001, starsRequired = -1, flashLayerName = "dreamboxAchievements" } },
                { 9002, new BoxData { number = 9002, starsRequired = -1, flashLayerName = "dreamboxMore" } }
            };
            foreach (string path in Directory.GetFiles(Path.Combine(Host.Root, "levels"), "*.txt").OrderBy(p => p, StringComparer.Ordinal))
            {
                Dictionary<string, string> header = LevelFile.Headers(path);
                if (!header.ContainsKey("box"))
                    continue;
                var level = new LevelData { levelName = Path.GetFileNameWithoutExtension(path), box = LevelFile.Parse<int>(header["box"]) };
                string value;
                if (header.TryGetValue("zForStar", out value))
                    level.zForStar = LevelFile.Parse<int>(value);
                if (header.TryGetValue("timeForStar", out value))
                    level.timeForStar = LevelFile.Parse<float>(value);
                if (header.TryGetValue("type", out value))
                    level.type = (LevelType)Enum.Parse(typeof(LevelType), value);
                levels.Add(level);
                if (!boxes.ContainsKey(level.box))
                    boxes[level.box] = new BoxData { number = level.box, starsRequired = -1, flashLayerName = "dreambox" + level.box };
                if (header.TryGetValue("starsRequired", out value))
                    boxes[level.box].starsRequired = LevelFile.Parse<int>(value);
            }
            database.data = levels.OrderBy(l => l.box).ToArray();
            for (int i = 0; i < database.data.Length; i++)
                database.data[i].globalLevelNumber = i + 1;
            database.boxData = boxes.Values.ToArray();
        }

        /// <summary>
        /// Prints what the extras do as it changes: a tutorial prompt shown and hidden (with the
        /// buttons it pulses and the time scale), each achievement's state, the screen turned, and
        /// each second of a music level the music's pitch and the beat box's state and speed.
        /// </summary>
        class ExtrasLog : MonoBehaviour
        {
            readonly Dictionary<object, string> mShown = new Dictionary<object, string>();
            ScreenRotator mRotator;
            float mNextMusic;

            void LateUpdate()
            {
                if (ScreenRotator.Inst != null && ScreenRotator.Inst != mRotator)
                {
                    mRotator = ScreenRotator.Inst;
                    mRotator.onOrientationChanged += side => Log("screen turned " + side);
                }
                foreach (FBAchievement.Achievement achievement in FBAchievement.Inst != null ? FBAchievement.Inst.DB : new FBAchievement.Achievement[0])
                    Show(achievement, "achievement " + achievement.ID + " " + achievement.state);
                if (TutorialUI.Inst != null && UpdateMgr.Inst != null)
                {
                    string shown = TutorialUI.Inst.GetComponent<SpriteBatch>().GetTextField("txt_instructions").text;
                    string pulse = string.Join(" ", ControlUI.Inst.pulsing.Where(b => b != ControlUI.ButtonName.None));
                    string scale = Host.F(UpdateMgr.Inst.deltaTime / Mathf.Max(UpdateMgr.Inst.unscaledCappedDeltaTime, 1e-6f));
                    Show(TutorialUI.Inst, TutorialUI.Inst.MessageShowing ? "tutorial shows \"" + shown + "\"" : "tutorial hidden",
                        TutorialUI.Inst.MessageShowing ? " (pulse " + pulse + ", time x" + scale + ")" : "");
                }
                if (MusicLevel.Inst != null && Jukebox.Inst.GetCurrentMusic() != null && Time.realtimeSinceStartup >= mNextMusic)
                {
                    mNextMusic = Time.realtimeSinceStartup + 1;
                    AnimationPlayer beat = Jack.Inst.GetComponentInChildren<BeatBox>().GetComponentInChildren<AnimationPlayer>();
                    Log("music pitch " + Host.F(Jukebox.Inst.GetCurrentMusic().pitch) + " beat box " +
                        (beat.CurrentState != null ? beat.CurrentState.stateName : "still") + " x" + Host.F(beat.timeScale));
                }
            }

            /// <summary>
            /// Prints line (with its detail) when it differs from the last one for key; what is there at
            /// first sight is not printed.
            /// </summary>
            void Show(object key, string line, string detail = "")
            {
                string before;
                if (mShown.TryGetValue(key, out before) && before != line)
                    Log(line + detail);
                mShown[key] = line;
            }

            static void Log(string line)
            {
                Debug.Log("[" + Host.F(Time.realtimeSinceStartup) + "s] " + line);
            }
        }

        /// <summary>
        /// Prints what the menu in focus shows as it changes: the anim opening and closing, the
        /// track it plays, its shown texts (with a level's lock, current mark and stars) and the
        /// keyboard focus.
        /// </summary>
        class MenuLog : MonoBehaviour
        {
            readonly List<Anim> mAnims = new List<Anim>();
            readonly Dictionary<object, string> mShown = new Dictionary<object, string>();

            void LateUpdate()
            {
                SelectionUI selection = SelectionUI.Inst[SelectionUI.Index.Menu];
                Sprite target = selection.GetCurrentTarget();
                Anim focused = target != null ? SceneHelper.SearchUpwardsFor<Anim>(target.transform) : null;
                if (focused != null && !mAnims.Contains(focused))
                {
                    mAnims.Add(focused);
                    Show(focused, focused.name + " opens");
                }
                foreach (Anim anim in mAnims.ToArray())
                {
                    if (anim == null)
                    {
                        mAnims.Remove(anim);
                        Show(anim, anim.name + " closes");
                        continue;
                    }
                    Show(anim.transform, anim.name + " track " + anim.currentTrackIndex + (anim.speed < 0 ? " back" : ""));
                    foreach (TextField text in anim.GetComponentsInChildren<TextField>())
                    {
                        string before;
                        mShown.TryGetValue(text, out before);
                        string layer = SceneHelper.SearchUpwardsFor<AnimLayer>(text.transform).name;
                        Show(text, text.IsRendering && text.text.Length > 0 ? Describe(text) : before != null ? layer + " hidden" : null);
                    }
                }
                string focus = selection.state == SelectionUI.State.KeyboardMode && target != null ? "focus " + target.transform.parent.name : null;
                Show(selection, focus);
            }

            void Show(object key, string line)
            {
                string before;
                mShown.TryGetValue(key, out before);
                if (line != before && line != null)
                    Debug.Log("[" + Host.F(Time.realtimeSinceStartup) + "s] menu " + line);
                mShown[key] = line;
            }

            static string Describe(TextField text)
            {
                AnimLayer layer = SceneHelper.SearchUpwardsFor<AnimLayer>(text.transform);
                string line = layer.name + ": " + text.text;
                if (layer.FindSprite("locked") != null)
                {
                    int stars = layer.Sprites.Count(s => s.visible && s.name.EndsWith("Full"));
                    line += layer.FindSprite("locked").visible ? " locked" : layer.FindSprite("currentLevel").visible ? " current" : "";
                    line += " stars " + stars;
                }
                return line;
            }
        }
    }
}

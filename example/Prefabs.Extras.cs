using System;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;

namespace Example
{
    /// <summary>
    /// The achievements (the social network's object with its list, pop-up and icons), the tutorial
    /// overlay and its level-placed prompt, and the music level's beat box, as blank placeholders.
    /// </summary>
    public partial class Prefabs
    {
        void Extras()
        {
            var singletons = this["Singletons"];
            singletons.AddComponent<Facebook>();
            var achievements = singletons.AddComponent<FBAchievement>();
            achievements.DB = Achievements();
            achievements.popUpPrefab = AchievementPopUp();
            achievements.iconPrefab = AchievementIcons();
            TutorialAnim();
            var prompt = Prefab("TutorialEvent");
            prompt.AddComponent<TutorialEvent>();
            Body(prompt, CollisionLayer.PlayerTrigger, CollisionTag.None, new Vector3(0f, 0f, 1f)).shape = CollisionShapeType.ParametricCrossSection;
            this["Jack"].GetComponent<Jack>().beatBoxPrefab = BeatBox();
        }

        /// <summary>
        /// One achievement per in-game image, with the ids the game unlocks them by; titles are the
        /// ids spelt out ("RabbitHole1" is "Rabbit Hole 1").
        /// </summary>
        static FBAchievement.Achievement[] Achievements()
        {
            return Enum.GetValues<FBAchievement.InGameImage>().Select(image =>
            {
                string id = image == FBAchievement.InGameImage.DoABArrelRoll ? "DoABarrelRoll"
                    : image == FBAchievement.InGameImage.EvilInkBot ? "EvilInkBotToy"
                    : image == FBAchievement.InGameImage.ActivateMechSuit ? "JackHammer" : image.ToString();
                string title = Regex.Replace(id, "(?<=[a-z])(?=[A-Z0-9])|(?<=[A-Z])(?=[A-Z][a-z])", " ");
                return new FBAchievement.Achievement { ID = id, InGameImage = image, TitleEnglish = title, DescriptionEnglish = string.Empty };
            }).ToArray();
        }

        /// <summary>
        /// The banner: layer "achievment" with its two texts; track 0 slides it in.
        /// </summary>
        Anim AchievementPopUp()
        {
            var anim = MenuAnim("AchievementPop", 0.5f);
            var banner = MenuLayer(anim, "achievment");
            Child<TextField>("txt_achievement", banner.gameObject);
            Child<TextField>("txt_achievementYellow", banner.gameObject);
            anim.gameObject.AddComponent<PopUpLog>();
            return anim;
        }

        /// <summary>
        /// The icon beside the banner: layer "base" with the frame and one sprite per in-game image,
        /// and the screen anchor the pop-up hangs it from.
        /// </summary>
        Anim AchievementIcons()
        {
            var anim = MenuAnim("AchievementIcons", 0.5f);
            var icons = MenuLayer(anim, "base", SymIcon, 0.25f, 0.9f);
            foreach (var image in Enum.GetValues<FBAchievement.InGameImage>())
                MenuSprite(icons, image.ToString(), SymIcon, 0.25f, 0.9f);
            Obj("anchor", anim.gameObject).AddComponent<RescaleScreenFX>();
            anim.gameObject.AddComponent<PopUpLog>();
            return anim;
        }

        /// <summary>
        /// TutorialUI on its batch: tracks 0 appear, 1 instruction, 2 combo notice, 3 arrow.
        /// </summary>
        void TutorialAnim()
        {
            var anim = MenuAnim("TutorialUI", 0.3f, 0.3f, 1f, 0.5f);
            anim.gameObject.AddComponent<TutorialUI>();
            Child<TextField>("txt_instructions", MenuLayer(anim, "instructions").gameObject);
            MenuLayer(anim, "icon_cordy", SymIcon, 0.1f, 0.85f);
            MenuLayer(anim, "arrow", SymIcon, 0.2f, 0.85f);
            MenuLayer(anim, "txt_combo", -1, 0, 0, true);
        }

        /// <summary>
        /// Jack's music-level jetpack: "transform" once, then "dance" on a loop.
        /// </summary>
        BeatBox BeatBox()
        {
            var go = Prefab("BeatBox");
            var player = Player("Rig", go, "transform", "dance");
            var states = player.GetComponents<ClipState>();
            states[0].nextState = states[1];
            states[1].wrapMode = ClipWrapMode.Loop;
            return go.AddComponent<BeatBox>();
        }

        /// <summary>
        /// Prints what a pop-up (a dialog, an achievement's banner or icon) shows once it is drawn: its
        /// texts, or the one icon left visible; and when it goes.
        /// </summary>
        class PopUpLog : MonoBehaviour
        {
            bool mShown;

            void LateUpdate()
            {
                if (mShown)
                    return;
                string[] texts = GetComponentsInChildren<TextField>().Where(t => t.IsRendering && t.text.Length > 0).Select(t => t.text).ToArray();
                string[] icons = GetComponentsInChildren<Sprite>().Where(s => s.visible && s.name != "base").Select(s => "icon " + s.name).ToArray();
                if (texts.Length == 0 && icons.Length != 1)
                    return;
                mShown = true;
                Debug.Log("[" + Host.F(Time.realtimeSinceStartup) + "s] " + name + " shows: " + (texts.Length > 0 ? string.Join(", ", texts) : icons[0]));
            }

            void OnDestroy()
            {
                if (mShown)
                    Debug.Log("[" + Host.F(Time.realtimeSinceStartup) + "s] " + name + " goes");
            }
        }
    }
}

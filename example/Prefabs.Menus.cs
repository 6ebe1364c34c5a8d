using UnityEngine;

namespace Example
{
    /// <summary>
    /// The menus' anims as blank placeholders: a SpriteBatch and Anim on the root, a "root" child at
    /// the canvas centre, one child per layer with its tracks, sprites (placed by their centre in
    /// normalised screen units) and text fields; plus the iris and the kept-alive singletons.
    /// </summary>
    public partial class Prefabs
    {
        const float MenuWidth = 960, MenuHeight = 640;

        // Atlas symbols: a button, a small button, a world box, a level panel, an icon.
        static readonly Vector2[] MenuSymbols =
        {
            new Vector2(200, 80), new Vector2(120, 60), new Vector2(320, 240), new Vector2(150, 100), new Vector2(40, 40)
        };
        const int SymButton = 0, SymSmall = 1, SymBox = 2, SymPanel = 3, SymIcon = 4;

        // The track lengths of the anim being built.
        float[] mMenuTracks;

        partial void Menus()
        {
            Prefab("Iris").AddComponent<Iris>();
            Singletons();
            TitleAnim();
            WorldSelectAnim();
            LevelSelectAnim();
            DialogAnim();
            SocialAnim();
            Extras();
        }

        void Singletons()
        {
            var go = Prefab("Singletons");
            go.AddComponent<SocialMgr>();
            go.AddComponent<Flurry>();
            go.AddComponent<OpenFeint>();
            go.AddComponent<ScreenRotator>();
        }

        /// <summary>
        /// A prefab anim; every layer gets these track lengths.
        /// </summary>
        Anim MenuAnim(string name, params float[] tracks)
        {
            var go = Prefab(name);
            var batch = go.AddComponent<SpriteBatch>();
            batch.canvasWidth = MenuWidth;
            batch.canvasHeight = MenuHeight;
            batch.atlas = new SpriteBatch.Atlas { symbols = System.Array.ConvertAll(MenuSymbols, s => new SpriteBatch.Symbol { size = s }) };
            Obj("root", go).transform.localPosition = new Vector3(MenuWidth / 2, -MenuHeight / 2, 0);
            mMenuTracks = tracks;
            return go.AddComponent<Anim>();
        }

        /// <summary>
        /// A layer of the anim with an optional sprite at (x, y) and an optional text field.
        /// </summary>
        AnimLayer MenuLayer(Anim anim, string name, int symbol = -1, float x = 0.5f, float y = 0.5f, bool text = false)
        {
            var layer = Child<AnimLayer>(name, anim.transform.GetChild(0).gameObject);
            layer.transform.localPosition = Vector3.zero;
            layer.tracks = System.Array.ConvertAll(mMenuTracks, t => new AnimLayer.LayerTrack { length = t });
            if (symbol >= 0)
                MenuSprite(layer, name, symbol, x, y);
            if (text)
                Child<TextField>("txt", layer.gameObject);
            return layer;
        }

        static Sprite MenuSprite(AnimLayer layer, string name, int symbol, float x, float y)
        {
            var sprite = Child<Sprite>(name, layer.gameObject);
            sprite.symbol = symbol;
            Vector2 size = MenuSymbols[symbol];
            sprite.transform.localPosition = new Vector3((x - 0.5f) * MenuWidth - size.x / 2, (y - 0.5f) * MenuHeight + size.y / 2, 0);
            return sprite;
        }

        /// <summary>
        /// Tracks 0 appear, 1 loop, 2 press, 3 release, 4 vanish, 5 to difficulty, 6 to controls,
        /// 7 scene out, 8 ending pop-up. Each screen's buttons sit apart from the others'.
        /// </summary>
        void TitleAnim()
        {
            var anim = MenuAnim("Title", 0.5f, 1f, 0.1f, 0.1f, 0.3f, 0.4f, 0.4f, 0.3f, 0.3f);
            foreach (string name in new[] { "Title", "jackSleeping", "starsLeft", "starsRight", "curtainLeft", "curtainRight",
                "z1", "z2", "z3", "SilverTree", "lite_banner", "weapon_mechsuit", "jack_winState", "sun_winState", "sky_winState" })
                MenuLayer(anim, name);
            MenuLayer(anim, "btn_play", SymButton, 0.5f, 0.3f);
            MenuLayer(anim, "btn_back", SymSmall, 0.1f, 0.08f);
            MenuLayer(anim, "btn_buy", SymSmall, 0.9f, 0.92f, true);
            MenuLayer(anim, "btn_easy", SymButton, 0.25f, 0.6f);
            MenuLayer(anim, "btn_medium", SymButton, 0.5f, 0.6f);
            MenuLayer(anim, "btn_hard", SymButton, 0.75f, 0.6f);
            MenuLayer(anim, "control_classic", SymButton, 0.25f, 0.85f, true);
            MenuLayer(anim, "control_slider", SymButton, 0.5f, 0.85f, true);
            MenuLayer(anim, "control_accelerometer", SymButton, 0.75f, 0.85f, true);
            MenuLayer(anim, "txt_controlTitle", -1, 0, 0, true);
            MenuLayer(anim, "txt_controlDescription", -1, 0, 0, true);
            MenuLayer(anim, "txt_next", -1, 0, 0, true);
            MenuLayer(anim, "btn_continue", SymButton, 0.5f, 0.12f, true);
            var textbox = MenuLayer(anim, "winstate_textbox");
            Child<TextField>("txt_instructions", textbox.gameObject);
            Child<TextField>("txt_mechsuit", textbox.gameObject);
        }

        /// <summary>
        /// Tracks 0 appear, 1 loop, 2 pulse, 3 unlock, 4 titles, 5 press, 6 release, 7 vanish; a
        /// "dreambox" layer per world box, in the middle of the screen.
        /// </summary>
        void WorldSelectAnim()
        {
            var anim = MenuAnim("WorldSelect", 0.4f, 1f, 0.3f, 1f, 0.3f, 0.1f, 0.1f, 0.3f);
            foreach (string name in new[] { "background", "spotlightInner", "spotlightOuter", "icon_star", "txt_total" })
                MenuLayer(anim, name);
            MenuLayer(anim, "num_stars", -1, 0, 0, true);
            MenuLayer(anim, "txt_dreamBoxTitle", -1, 0, 0, true);
            MenuLayer(anim, "txt_description", -1, 0, 0, true);
            foreach (string name in new[] { "dreamboxAchievements", "dreambox1", "dreambox2", "dreamboxMore" })
                MenuLayer(anim, name, SymBox, 0.5f, 0.55f);
            // The lock's label: the menu log prints it while a locked box is in view.
            MenuLayer(anim, "lock", SymIcon, 0.5f, 0.55f, true).GetComponentInChildren<TextField>().text = "locked";
            MenuLayer(anim, "btn_title", SymSmall, 0.12f, 0.1f, true);
            MenuLayer(anim, "btn_continue", SymSmall, 0.88f, 0.1f, true);
            MenuLayer(anim, "btn_achievements", SymSmall, 0.12f, 0.9f, true);
            MenuLayer(anim, "btn_buy", SymSmall, 0.88f, 0.9f, true);
        }

        /// <summary>
        /// Tracks 0 appear, 1 hover, 2 pulse, 3 press, 4 release, 5 vanish; one row of five levels
        /// below the world select's boxes, its buttons between the world select's, clear of them.
        /// </summary>
        void LevelSelectAnim()
        {
            var anim = MenuAnim("LevelSelect", 0.4f, 1f, 1f, 0.1f, 0.1f, 0.2f);
            for (int i = 1; i <= 5; i++)
            {
                var level = MenuLayer(anim, "level" + i);
                foreach (string name in new[] { "levelPanel", "perfectNightSLeep", "greatNightSleep", "goodNightSleep", "currentLevel", "locked",
                    "star_completionFull", "star_completionEmpty", "star_zFull", "star_zEmpty", "star_timeFull", "star_timeEmpty" })
                    MenuSprite(level, name, name == "levelPanel" ? SymPanel : SymIcon, 0.18f * i - 0.04f, 0.25f);
                Child<TextField>("txt_levelNum", level.gameObject);
            }
            foreach (string name in new[] { "currentNum", "_", "totalNum", "txt_back", "txt_continue", "txt_dreamBoxTitle" })
                MenuLayer(anim, name, -1, 0, 0, true);
            MenuLayer(anim, "btn_back", SymSmall, 0.35f, 0.1f);
            MenuLayer(anim, "btn_continue", SymSmall, 0.65f, 0.1f);
            MenuLayer(anim, "btn_buy", SymSmall, 0.5f, 0.1f, true);
        }

        /// <summary>
        /// Dialog.prefab: tracks 0 appear, 1 press, 2 release; its buttons above the world select's
        /// boxes and between its corner buttons.
        /// </summary>
        void DialogAnim()
        {
            var anim = MenuAnim("Dialog", 0.3f, 0.1f, 0.1f);
            MenuLayer(anim, "txt_title", -1, 0, 0, true);
            MenuLayer(anim, "txt_message", -1, 0, 0, true);
            for (int i = 0; i < 3; i++)
                MenuLayer(anim, "btn_" + i, SymButton, 0.29f + 0.21f * i, 0.805f, true);
            anim.gameObject.AddComponent<PopUpLog>();
            Dialog.prefab = anim;
        }

        /// <summary>
        /// SocialUI.socialPrefab: three buttons; tracks 0 appear, 1 loop, 2 press, 3 release.
        /// </summary>
        void SocialAnim()
        {
            var anim = MenuAnim("Social", 0.3f, 1f, 0.1f, 0.1f);
            for (int i = 0; i < 3; i++)
                MenuLayer(anim, "btn_social" + i, SymIcon, 0.8f + 0.06f * i, 0.05f);
        }
    }
}

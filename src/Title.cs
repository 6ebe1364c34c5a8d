/*
 * Runs the title menu and the ending screen as coroutines on one instance of the title animation.
 * Start reads the static showEndingQueued flag, builds either the menu sequence or the ending
 * sequence, and hands it to GameFlowMgr.Inst.customSequence. It then instantiates the animation,
 * waits for the social buttons when needed, hides the layers the chosen path does not use, and
 * starts the appear track. The menu sequence is a state machine over three screens (main,
 * difficulty, controls), driven by touches and SelectionUI navigation, and it ends in an iris-out
 * and the world selection, returning to the menu if the next level is still "Title". The ending
 * sequence shows a chain of popups, unlocks the mech and sets finishedEndingQueued, so on the next
 * title run a press of play goes straight to the world selection.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Title manager -- deals with the title screen and the ending screen.
/// </summary>
public class Title : MonoBehaviour
{
    /// <summary>
    /// Track indices into the title Anim, passed to PlayTrack, OverlayLoop and UIButtonInfo.
    /// Disappear leads from the main screen to the difficulty screen and Controls from difficulty
    /// to controls. Each is played at speed -1 until AtStart to go back one screen.
    /// </summary>
    private const int kTitleTrackAppear = 0;
    private const int kTitleTrackLoop = 1;
    private const int kTitleTrackPress = 2;
    private const int kTitleTrackRelease = 3;
    private const int kTitleTrackVanish = 4;
    private const int kTitleTrackDisappear = 5;
    private const int kTitleTrackControls = 6;
    private const int kTitleTrackSceneDisappear = 7;

    /// <summary>
    /// Track indices for the ending path. Press and release share their values with the title
    /// constants. Track 8 is the popup track that PopIn plays and DoPopOut rewinds.
    /// </summary>
    private const int kEndingTrackAppear = 0;
    private const int kEndingTrackLoop = 1;
    private const int kEndingTrackPress = 2;
    private const int kEndingTrackRelease = 3;
    private const int kEndingTrackTextbox = 8;

    /// <summary>
    /// Instantiated once in Start. Every later layer lookup goes through that instance's name
    /// indexer.
    /// </summary>
    public Anim titlePrefab;

    /// <summary>
    /// Set at the end of CustomEndingSequence, just before the title level is loaded again.
    /// CustomSequence reads and clears it when play is pressed, then leaves the inner menu loop,
    /// skipping the difficulty and control screens.
    /// </summary>
    public static bool finishedEndingQueued;
    /// <summary>
    /// Decides which sequence Start builds. CustomEndingSequence clears it once the mech unlock is
    /// saved, so the next title load shows the normal menu.
    /// </summary>
    public static bool showEndingQueued = false;

    /// <summary>
    /// The instantiated titlePrefab. Both sequences find their layers through it by name.
    /// </summary>
    private Anim anim;
    /// <summary>
    /// Filled in Start from SocialUI.Inst.buttons only on the menu path. CustomSequence indexes
    /// entries 0 to 2 directly, so it expects at least three buttons.
    /// </summary>
    private UIButtonInfo[] socialButtons;
    private AnimLayer.OverlayInfo btn_facebook_hideOverlay;
    /// <summary>
    /// The chosen iterator refers to anim and socialButtons, which are assigned further down. An
    /// iterator's body does not run until its first MoveNext.
    /// </summary>
    private IEnumerator Start()
    {
        IEnumerator customSequence;

        if (!showEndingQueued)
            customSequence = CustomSequence();
        else
            customSequence = CustomEndingSequence();

        GameFlowMgr.Inst.customSequence = customSequence;
        // Hides the in-game control UI while the title or the ending is shown.
        ControlUI.Inst.gameObject.SetActiveRecursively(false);
        anim = Instantiate(titlePrefab) as Anim;

        // wait for social buttons creation if need be
        socialButtons = null;
        // Only on the menu path does this show the social UI and poll once per frame until its
        // buttons array exists. On the ending path socialButtons stays null; the ending sequence
        // never reads it.
        if (SocialUI.Inst != null)
        {
           if (!showEndingQueued)
            {
                SocialUI.Inst.Show(false);
                socialButtons = SocialUI.Inst.buttons;
                while (socialButtons == null)
                {
                    yield return null;
                    socialButtons = SocialUI.Inst.buttons;
                }
            }
        }

        // disable facebook login button ... at least for now!
        if(anim["btn_facebookLogin"])
           anim["btn_facebookLogin"].EnableRendering(false);
        // Tested before use, like the login button above. The lookups that follow are not tested,
        // so the prefab must contain those layers.
        if(anim["txt_welcomeBack"])
           anim["txt_welcomeBack"].EnableRendering(false);

        // The two-line limit is set while the button is still hidden. CustomSequence hides it
        // again when it wraps it.
        anim["btn_buy"].KeyTextField.SetMaxLines(2);

        // Init fullGame Buy Btn and Lite Banner states
        anim["btn_buy"].EnableRendering(false);
        anim["lite_banner"].EnableRendering(false);

        // other stuff
        if (!showEndingQueued)
        {
            // Menu path: hides the layers that only the ending screen uses.
            anim["txt_next"].EnableRendering(false);
            anim["btn_continue"].EnableRendering(false);

            anim["weapon_mechsuit"].EnableRendering(false);
            anim["winstate_textbox"].EnableRendering(false);

            anim["jack_winState"].EnableRendering(false);
            anim["sun_winState"].EnableRendering(false);
            anim["sky_winState"].EnableRendering(false);
        }
        else
        {
            // Init for custom ending sequence
            anim["Title"].EnableRendering(false);
            anim["jackSleeping"].EnableRendering(false);
        }

        // Both paths start the appear track forward once, clamped. Each sequence waits for
        // anim.AtEnd before it accepts input.
        anim.PlayTrack(kTitleTrackAppear, 1, LoopType.Clamp);
        if (!showEndingQueued)
        {
            // These layers keep looping the loop track as an overlay on top of the clamped main
            // track.
            foreach (AnimLayer layer in new AnimLayer[] { anim["starsRight"], anim["starsLeft"],
                                                          anim["Title"], anim["curtainLeft"],
                                                          anim["curtainRight"], anim["jackSleeping"],
                                                          anim["btn_play"], anim["btn_back"] })
            {
                layer.OverlayLoop(kTitleTrackLoop, 0, -1, 0, 1);
            }

            // The z layers are forced onto the loop track indefinitely. timeOverride is cleared
            // before the override is applied.
            foreach (AnimLayer layer in new AnimLayer[] { anim["z1"], anim["z2"], anim["z3"] })
            {
                layer.trackOverride = kTitleTrackLoop;
                layer.timeOverride = null;
                layer.OverrideLoopForever();
            }
        }


        // Rendering stays off across the one-frame yield. It comes back on only after player input
        // is suppressed and the scene streams are unpaused.
        anim.EnableRendering(false, false);
        yield return null;

        Jack.Inst.SuppressInput(true);

        SceneMgr.Inst.PauseStreams(false);
        anim.EnableRendering(true, false);

        // Analytics funnel step: ends the loading timed event and logs the title event, with the
        // first-play flag and a paid flag fixed to "True".
        if (Flurry.Inst != null)
        {
            Flurry.Inst.endTimedEvent("Funnel_Loading");
            Dictionary<string, string> parameters = new Dictionary<string, string>();
            parameters.Add(FlurryHelper.keys.keyFirstPlay, FlurryHelper.Inst.firstPlay.ToString());
            parameters.Add(FlurryHelper.keys.keyPaid, "True");
            Flurry.Inst.logEvent("Funnel_Title", parameters);
        }
    }

    /// <summary>
    /// Uses IsPressed rather than IsJustPressed, so it stays true on every frame the confirm button
    /// is held.
    /// </summary>
    bool AnyKeyPressed()
    {
        return ButtonMgr.Inst.confirmButton.IsPressed;
    }

    /// <summary>
    /// Menu coroutine. It wraps the layers as buttons, links them for keyboard navigation, then
    /// loops: it waits for the intro, runs the three-screen inner loop until a choice leaves it,
    /// irises out and shows the world selection. If the next level is still "Title" it replays the
    /// intro and starts over.
    /// </summary>
    private IEnumerator CustomSequence()
    {
        // Press and release tracks plus four timing values. All five menu buttons share the same
        // timing values; the control buttons use their own.
        UIButtonInfo btn_buy = new UIButtonInfo(anim["btn_buy"], kTitleTrackPress, kTitleTrackRelease, 0.13f, 0.4f, 0.13f, 0.05f);
        btn_buy.layer.EnableRendering(false);
        // Repeats the hiding done in Start, so this sequence does not depend on Start's order.
        anim["lite_banner"].EnableRendering(false);


        // Disable the unused stuff
        anim["txt_next"].EnableRendering(false);
        anim["btn_continue"].EnableRendering(false);
        anim["weapon_mechsuit"].EnableRendering(false);
        anim["winstate_textbox"].EnableRendering(false);
        anim["jack_winState"].EnableRendering(false);
        anim["sun_winState"].EnableRendering(false);
        anim["sky_winState"].EnableRendering(false);


        // Init controlUI
        anim["txt_controlTitle"].KeyTextField.DrawLocalizedText(Text.Inst["title_controlTitle"], false);
        // The width is set before drawing so the note wraps at 900.
        anim["txt_controlDescription"].KeyTextField.maxWidth = 900;
        anim["txt_controlDescription"].KeyTextField.DrawLocalizedText(Text.Inst["title_controlNote"], false);

        // Control Menu buttons
        UIButtonInfo btn_play = new UIButtonInfo(anim["btn_play"], kTitleTrackPress, kTitleTrackRelease, 0.13f, 0.4f, 0.13f, 0.05f);
        UIButtonInfo btn_easy = new UIButtonInfo(anim["btn_easy"], kTitleTrackPress, kTitleTrackRelease, 0.13f, 0.4f, 0.13f, 0.05f);
        UIButtonInfo btn_medium = new UIButtonInfo(anim["btn_medium"], kTitleTrackPress, kTitleTrackRelease, 0.13f, 0.4f, 0.13f, 0.05f);
        UIButtonInfo btn_hard = new UIButtonInfo(anim["btn_hard"], kTitleTrackPress, kTitleTrackRelease, 0.13f, 0.4f, 0.13f, 0.05f);
        UIButtonInfo btn_back = new UIButtonInfo(anim["btn_back"], kTitleTrackPress, kTitleTrackRelease, 0.13f, 0.4f, 0.13f, 0.05f);

        // Controls screen buttons
        UIButtonInfo btn_classic = new UIButtonInfo(anim["control_classic"], kTitleTrackPress, kTitleTrackRelease, 0.1f, 0.2f, 0.1f, 0.1f);
        UIButtonInfo btn_slider = new UIButtonInfo(anim["control_slider"], kTitleTrackPress, kTitleTrackRelease, 0.1f, 0.2f, 0.1f, 0.05f);
        UIButtonInfo btn_accelerometer = new UIButtonInfo(anim["control_accelerometer"], kTitleTrackPress, kTitleTrackRelease, 0.1f, 0.2f, 0.1f, 0.1f);

        anim["control_classic"].KeyTextField.SetMaxWidth(200);
        anim["control_slider"].KeyTextField.SetMaxWidth(200);
        anim["control_accelerometer"].KeyTextField.SetMaxWidth(200);

        // Touch targets for MakeTouchCallback below. The list includes the first three social
        // buttons, so they stay clickable even though the social UI is hidden.
        UIButtonInfo[] buttons = new UIButtonInfo[]{
            btn_play, btn_back, btn_easy, btn_medium, btn_hard, btn_buy, btn_classic, btn_slider, btn_accelerometer,
            socialButtons[0], socialButtons[1], socialButtons[2]};

        // Disable social buttons, since we want to active button shuffling with a big "play" button
        SocialUI.Inst.Hide();

        // Each selectable wrapper gets its up, down, left and right links below. SelectionUI moves
        // the highlight along these links.
        SelectableButtonInfo select_btn_play = UIButtonInfo.CreateSelectableInfo(btn_play);
        SelectableButtonInfo select_btn_back = UIButtonInfo.CreateSelectableInfo(btn_back);
        SelectableButtonInfo select_btn_easy = UIButtonInfo.CreateSelectableInfo(btn_easy);
        SelectableButtonInfo select_btn_medium = UIButtonInfo.CreateSelectableInfo(btn_medium);
        SelectableButtonInfo select_btn_hard = UIButtonInfo.CreateSelectableInfo(btn_hard);
        SelectableButtonInfo select_btn_classic = UIButtonInfo.CreateSelectableInfo(btn_classic);
        SelectableButtonInfo select_btn_slider = UIButtonInfo.CreateSelectableInfo(btn_slider);
        SelectableButtonInfo select_btn_accelerometer = UIButtonInfo.CreateSelectableInfo(btn_accelerometer);
        SelectableButtonInfo select_btn_buyFullGame = UIButtonInfo.CreateSelectableInfo(btn_buy);

        SelectableButtonInfo[] select_socialButtons = new SelectableButtonInfo[socialButtons.Length];
        for (int i = 0; i < socialButtons.Length; ++i)
        {
            select_socialButtons[i] = UIButtonInfo.CreateSelectableInfo(socialButtons[i]);
        }

        // Get current difficulty and controlScheme
        SelectableButtonInfo current_select_difficulty_btn = select_btn_medium;
        if (Options.Inst.difficulty == Difficulty.Easy)
            current_select_difficulty_btn = select_btn_easy;

        if (Options.Inst.difficulty == Difficulty.Hard)
            current_select_difficulty_btn = select_btn_hard;

        // The default depends on the device. A stored control scheme that matches one of the three
        // buttons replaces it.
        SelectableButtonInfo current_select_control_btn = DeviceInfo.IsPlaystationPhone ? select_btn_classic : select_btn_slider;
        if (Options.Inst.controlScheme == ControlScheme.VirtualGamePad)
            current_select_control_btn = select_btn_classic;

        if (Options.Inst.controlScheme == ControlScheme.TouchSlide)
            current_select_control_btn = select_btn_slider;

        if (Options.Inst.controlScheme == ControlScheme.Accelerometer)
            current_select_control_btn = select_btn_accelerometer;


        // Social buttons navigation
        for (int i = 0; i < socialButtons.Length; ++i)
        {
            if (i - 1 >= 0)
                select_socialButtons[i].left = select_socialButtons[i - 1];

            if (i - 2 >= 0)
                select_socialButtons[i].left2 = select_socialButtons[i - 2];

            if (i + 1 < socialButtons.Length)
                select_socialButtons[i].right = select_socialButtons[i + 1];
            else
                select_socialButtons[i].right = select_btn_play;

            if (i + 2 < socialButtons.Length)
                select_socialButtons[i].right2 = select_socialButtons[i + 2];
            else
                select_socialButtons[i].right2 = select_btn_play;

            select_socialButtons[i].up = select_btn_play;
        }

        // The buy button's own down and left links are set per screen inside the loop, so they
        // point back to whatever screen is showing.
        select_btn_play.up = select_btn_buyFullGame;
        select_btn_play.right = select_btn_buyFullGame;

        // The difficulty row is linked easy, medium, hard, with down leading to back and up to
        // buy. Back's right and up links are set inside the loop.
        select_btn_easy.left = select_btn_back;
        select_btn_easy.down = select_btn_back;
        select_btn_easy.right = select_btn_medium;
        select_btn_easy.up = select_btn_buyFullGame;

        select_btn_medium.right = select_btn_hard;
        select_btn_medium.left = select_btn_easy;
        select_btn_medium.down = select_btn_back;
        select_btn_medium.up = select_btn_buyFullGame;

        select_btn_hard.left = select_btn_medium;
        select_btn_hard.up = select_btn_buyFullGame;
        select_btn_hard.down = select_btn_back;

        // The control row is linked the same way as the difficulty row.
        select_btn_classic.left = select_btn_back;
        select_btn_classic.down = select_btn_back;
        select_btn_classic.right = select_btn_slider;
        select_btn_classic.up = select_btn_buyFullGame;

        select_btn_slider.right = select_btn_accelerometer;
        select_btn_slider.left = select_btn_classic;
        select_btn_slider.down = select_btn_back;
        select_btn_slider.up = select_btn_buyFullGame;

        select_btn_accelerometer.left = select_btn_slider;
        select_btn_accelerometer.up = select_btn_buyFullGame;
        select_btn_accelerometer.down = select_btn_back;

        // The same array goes to every ActivateMenuSelection call. Only the starting target
        // changes per screen.
        SelectableButtonInfo[] selectInfos = 
        {
            select_btn_play, select_btn_back, select_btn_easy, select_btn_medium, select_btn_hard,
            select_btn_classic, select_btn_slider, select_btn_accelerometer, select_btn_buyFullGame,
            select_socialButtons[0], select_socialButtons[1], select_socialButtons[2] 
        };

        // Each difficulty button loops as an overlay together with the Disappear track, and each
        // control button with the Controls track. These are the transitions that bring those rows
        // on screen.
        btn_easy.layer.OverlayLoop(kTitleTrackLoop, 0.0f, kTitleTrackDisappear, 0.0f, 1.0f);
        btn_medium.layer.OverlayLoop(kTitleTrackLoop, 0.0f, kTitleTrackDisappear, 0.0f, 1.0f);
        btn_hard.layer.OverlayLoop(kTitleTrackLoop, 0.0f, kTitleTrackDisappear, 0.0f, 1.0f);

        select_btn_classic.layer.OverlayLoop(kTitleTrackLoop, 0.0f, kTitleTrackControls, 0.0f, 1.0f);
        select_btn_slider.layer.OverlayLoop(kTitleTrackLoop, 0.0f, kTitleTrackControls, 0.0f, 1.0f);
        select_btn_accelerometer.layer.OverlayLoop(kTitleTrackLoop, 0.0f, kTitleTrackControls, 0.0f, 1.0f);

        // 0 is the main screen, 1 difficulty, 2 controls. The value survives outer-loop passes and
        // is reset to 0 only when the world selection returns to the title.
        int screenIndex = 0;
        ChainOfCommand.Callback touchCb = UIButtonInfo.MakeTouchCallback(buttons);
        // One pass per visit to the menu. Each pass ends in the iris-out and the world selection.
        while (true)
        {
            // Intro
            while (!anim.AtEnd)
                yield return null;

            // Start listening to touch
            TouchMgr.Inst.onTouchBegin.Subscribe(touchCb, 20042);

            // Inner screen
            int lastInnerScreenIndex = -1;
            // -1 makes the first frame activate the selection for the current screen.
            while (true)
            {
                // Transition branches also activate the selection themselves. On the next frame
                // this block sees the changed index and activates it again with that screen's
                // starting target.
                if (lastInnerScreenIndex != screenIndex)
                {
                    lastInnerScreenIndex = screenIndex;
                    if (screenIndex == 0)
                    {
                        // Main screen
                        select_btn_buyFullGame.down = select_btn_play;
                        select_btn_buyFullGame.left = select_btn_play;

                        SelectionUI.Inst[SelectionUI.Index.Menu].ActivateMenuSelection(selectInfos, select_btn_play);
                    }
                    else if (screenIndex == 1)
                    {
                        // Game difficulty screen
                        SelectionUI.Inst[SelectionUI.Index.Menu].ActivateMenuSelection(selectInfos, current_select_difficulty_btn);
                    }
                    else if (screenIndex == 2)
                    {
                        // Control scheme screen
						SelectionUI.Inst[SelectionUI.Index.Menu].ActivateMenuSelection(selectInfos, current_select_control_btn);
                    }
                }

                yield return null;
                
                // A confirm press while nothing is highlighted acts as a click on the screen's
                // default. On the main screen that is play; on any other screen it is the button
                // for the current difficulty choice.
                if(ButtonMgr.Inst.confirmButton.IsJustPressed && SelectionUI.Inst[SelectionUI.Index.Menu].state == SelectionUI.State.Inactive)
                {
                    if (screenIndex == 0)
                        btn_play.clicked = true;
                    else if (current_select_difficulty_btn == select_btn_easy)
                        btn_easy.clicked = true;
                    else if (current_select_difficulty_btn == select_btn_hard)
                        btn_hard.clicked = true;
                    else 
                        btn_medium.clicked = true;
                }


                // Not doing any pausing here, because there's no pause menu here.
                if(Input.GetKeyDown(KeyCode.Escape) && screenIndex == 0)
                {
                    // The value from QuitGame.Terminate is yielded, then this coroutine ends.
                    yield return QuitGame.Terminate();
                    yield break;
                }

                if (screenIndex == 0)
                {
                    // play
                    if (ButtonMgr.Inst.ConfirmedHasNavigationKeyboard && SelectionUI.Inst[SelectionUI.Index.Menu].state == SelectionUI.State.Inactive)
                    {
                        yield return null;
                        SelectionUI.Inst[SelectionUI.Index.Menu].ActivateMenuSelection(selectInfos, select_btn_play);
                    }

                    // A play click switches to screen 1 and deactivates the selection. It then
                    // waits about 0.08 s of unscaled, capped time before going on.
                    if (btn_play.clicked)
                    {
                        Jukebox.Inst.PlaySFX("ButtonPress3");

                        screenIndex = 1;
                        SelectionUI.Inst[SelectionUI.Index.Menu].DeactivateMenuSelection();

                        // Short wait before moving on
                        float time = 0;
                        // Example: at a steady 60 fps each frame adds about 0.0167, so the loop
                        // runs 5 frames (0.083 >= 0.08).
                        while (time < 0.08f)
                        {
                            yield return null;
                            time += UpdateMgr.Inst.unscaledCappedDeltaTime;
                        }

                        // After the ending, play skips the difficulty and control screens.
                        // screenIndex is left at 1 and set back to 0 if the world selection
                        // returns here.
                        if (finishedEndingQueued)
                        {
                            finishedEndingQueued = false;
                            break;
                        }

                        // Plays the Disappear transition forward, waits for it to finish, then
                        // highlights the current difficulty.
                        anim.PlayTrack(kTitleTrackDisappear, 1, LoopType.Clamp);
                        while (!anim.AtEnd)
                            yield return null;

                        SelectionUI.Inst[SelectionUI.Index.Menu].ActivateMenuSelection(selectInfos, current_select_difficulty_btn);

                        if (Flurry.Inst != null)
                        {
                            Flurry.Inst.endTimedEvent("Funnel_Title");
                            Dictionary<string, string> parameters = new Dictionary<string, string>();
                            parameters.Add(FlurryHelper.keys.keyFirstPlay, FlurryHelper.Inst.firstPlay.ToString());
                            parameters.Add(FlurryHelper.keys.keyPaid, "True");
                            Flurry.Inst.logEvent("Funnel_Difficulty", parameters);
                        } 

                        // Cleared last so the click cannot fire again on the next frame.
                        btn_play.clicked = false;
                    }
                }
                else if (screenIndex == 1)
                {
                    // difficulty select
                    Sprite currentSelected = SelectionUI.Inst[SelectionUI.Index.Menu].GetCurrentTarget(); 
                    if (btn_easy.clicked)
                    {
                        currentSelected = select_btn_easy.collisionSprite;
                        Options.Inst.difficulty = Difficulty.Easy;
                    }
                    if (btn_medium.clicked)
                    {
                        currentSelected = select_btn_medium.collisionSprite;
                        Options.Inst.difficulty = Difficulty.Medium;
                    }
                    if (btn_hard.clicked)
                    {
                        currentSelected = select_btn_hard.collisionSprite;
                        Options.Inst.difficulty = Difficulty.Hard;
                    }

                    if (currentSelected == select_btn_easy.collisionSprite)
                        current_select_difficulty_btn = select_btn_easy;

                    if (currentSelected == select_btn_medium.collisionSprite)
                        current_select_difficulty_btn = select_btn_medium;

                    if (currentSelected == select_btn_hard.collisionSprite)
                        current_select_difficulty_btn = select_btn_hard;
    
                    // Remap
                    select_btn_buyFullGame.down = current_select_difficulty_btn;
                    select_btn_buyFullGame.left = current_select_difficulty_btn;
                    select_btn_back.right = select_btn_easy;
                    select_btn_back.up = current_select_difficulty_btn;

                    // A difficulty was clicked: play the sound, deactivate the selection, wait
                    // about 0.08 s, log analytics, clear all three click flags.
                    if (btn_easy.clicked || btn_medium.clicked || btn_hard.clicked)
                    {
                        Jukebox.Inst.PlaySFX("ButtonPress3");

                        SelectionUI.Inst[SelectionUI.Index.Menu].DeactivateMenuSelection(current_select_difficulty_btn);

                        float time = 0;
                        while (time < 0.08f)
                        {
                            yield return null;
                            time += UpdateMgr.Inst.unscaledCappedDeltaTime;
                        }

                        if (Flurry.Inst != null)
                        {
                            Flurry.Inst.endTimedEvent("Funnel_Difficulty");
                            Dictionary<string, string> parameters = new Dictionary<string, string>();

                            // Both dates are whole OLE Automation day numbers read from GamePrefs,
                            // defaulting to 0. Today's value is truncated to an int, so the
                            // differences are day counts. A missing pref makes the difference
                            // equal today's full day number.
                            string kFirstPlayedDate = "FirstPlayedDate";
                            string kLastPlayedDate = "LastPlayedDate";
                            int firstPlayedDate = GamePrefs.Get<int>(kFirstPlayedDate, 0);
                            int lastPlayedDate = GamePrefs.Get<int>(kLastPlayedDate, 0);

                            int today = (int)DateTime.Today.ToOADate();

                            parameters.Add(FlurryHelper.keys.keyFirstPlay, FlurryHelper.Inst.firstPlay.ToString());
                            parameters.Add(FlurryHelper.keys.keyPaid, "True");
                            parameters.Add(FlurryHelper.keys.keyDaysSince1stPlay, (today - firstPlayedDate).ToString());
                            parameters.Add(FlurryHelper.keys.keyDaysSinceLastPlay, (today - lastPlayedDate).ToString());
                            parameters.Add(FlurryHelper.keys.keyDifficulty, Options.Inst.difficulty.ToString());
                            Flurry.Inst.logEvent("GameStart_Difficulty_Select", parameters);

                            // The same dictionary is reused. Removing these three keys leaves only
                            // first play and paid for the control-select funnel event.
                            parameters.Remove(FlurryHelper.keys.keyDifficulty);
                            parameters.Remove(FlurryHelper.keys.keyDaysSinceLastPlay);
                            parameters.Remove(FlurryHelper.keys.keyDaysSince1stPlay);
                            Flurry.Inst.logEvent("Funnel_ControlSelect", parameters);
                        }

                        btn_easy.clicked = false;
                        btn_medium.clicked = false;
                        btn_hard.clicked = false;

                        // On a PlaystationPhone with the slide open, the control screen is
                        // skipped. The break goes straight to the iris-out and the world
                        // selection.
                        if (DeviceInfo.IsPlaystationPhone && DeviceInfo.IsSlideOpen)
                            break;

                        // Otherwise the code moves to screen 2 through the Controls transition.
                        // The continue skips this frame's back and buy checks.
                        screenIndex = 2;
                        anim.PlayTrack(kTitleTrackControls, 1, LoopType.Clamp);
                        while (!anim.AtEnd)
                            yield return null;

                        SelectionUI.Inst[SelectionUI.Index.Menu].ActivateMenuSelection(selectInfos, current_select_control_btn);
                        continue;
                    }

                    // The cancel button counts as a click on back.
                    if (ButtonMgr.Inst.cancelButton.IsJustPressed)
                    {
                        btn_back.clicked = true;
                    }

                    if (btn_back.clicked)
                    {
                        btn_back.clicked = false;

                        // Back plays Disappear in reverse until AtStart, then loops the main loop
                        // track and highlights play again.
                        if (screenIndex == 1)
                        {
                            screenIndex = 0;
                            SelectionUI.Inst[SelectionUI.Index.Menu].DeactivateMenuSelection(select_btn_back);

                            anim.PlayTrack(kTitleTrackDisappear, -1, LoopType.Clamp);
                            while (!anim.AtStart)
                                yield return null;

                            anim.PlayTrack(kTitleTrackLoop, 1, LoopType.Loop);
                            SelectionUI.Inst[SelectionUI.Index.Menu].ActivateMenuSelection(selectInfos, select_btn_play);
                        }
                    }

                }else if (screenIndex == 2)
                {
                    // control scheme select
                    Sprite currentSelected = SelectionUI.Inst[SelectionUI.Index.Menu].GetCurrentTarget(); 
                    if (btn_classic.clicked)
                    {
                        currentSelected = select_btn_classic.collisionSprite;
                        Options.Inst.controlScheme = ControlScheme.VirtualGamePad;
                    }
                    if (btn_slider.clicked)
                    {
                        currentSelected = select_btn_slider.collisionSprite;
                        Options.Inst.controlScheme = ControlScheme.TouchSlide;
                    }
                    if (btn_accelerometer.clicked)
                    {
                        currentSelected = select_btn_accelerometer.collisionSprite;
                        Options.Inst.controlScheme = ControlScheme.Accelerometer;
                    }


                    if (currentSelected == select_btn_classic.collisionSprite)
                        current_select_control_btn = select_btn_classic;

                    if (currentSelected == select_btn_slider.collisionSprite)
                        current_select_control_btn = select_btn_slider;

                    if (currentSelected == select_btn_accelerometer.collisionSprite)
                        current_select_control_btn = select_btn_accelerometer;


                    select_btn_buyFullGame.down = current_select_control_btn;
                    select_btn_buyFullGame.left = current_select_control_btn;
                    select_btn_back.right = select_btn_classic;
                    select_btn_back.up = current_select_control_btn;

                    // Any control choice commits with a shorter 0.04 s wait, logs analytics and
                    // leaves the inner loop.
                    if (btn_classic.clicked || btn_slider.clicked || btn_accelerometer.clicked)
                    {
                        Jukebox.Inst.PlaySFX("ButtonPress3");

                        SelectionUI.Inst[SelectionUI.Index.Menu].DeactivateMenuSelection(current_select_control_btn);

                        float time = 0;
                        while (time < 0.04f)
                        {
                            yield return null;
                            time += UpdateMgr.Inst.unscaledCappedDeltaTime;
                        }
           
                        // Ends both timed events started on the difficulty screen. The full event
                        // includes difficulty and control scheme; the box-menu funnel event keeps
                        // only first play and paid.
                        if (Flurry.Inst != null)
                        {
                            Flurry.Inst.endTimedEvent("GameStart_Difficulty_Select");
                            Flurry.Inst.endTimedEvent("Funnel_ControlSelect");
                            Dictionary<string, string> parameters = new Dictionary<string, string>();

                            string kFirstPlayedDate = "FirstPlayedDate";
                            string kLastPlayedDate = "LastPlayedDate";
                            int firstPlayedDate = GamePrefs.Get<int>(kFirstPlayedDate, 0);
                            int lastPlayedDate = GamePrefs.Get<int>(kLastPlayedDate, 0);

                            int today = (int)DateTime.Today.ToOADate();

                            parameters.Add(FlurryHelper.keys.keyFirstPlay, FlurryHelper.Inst.firstPlay.ToString());
                            parameters.Add(FlurryHelper.keys.keyPaid, "True");
                            parameters.Add(FlurryHelper.keys.keyDaysSince1stPlay, (today - firstPlayedDate).ToString());
                            parameters.Add(FlurryHelper.keys.keyDaysSinceLastPlay, (today - lastPlayedDate).ToString());
                            parameters.Add(FlurryHelper.keys.keyDifficulty, Options.Inst.difficulty.ToString());
                            parameters.Add(FlurryHelper.keys.keyControlSelected, Options.Inst.controlScheme.ToString());
                            Flurry.Inst.logEvent("GameStart_ControlSelected", parameters);

                            parameters.Remove(FlurryHelper.keys.keyControlSelected);
                            parameters.Remove(FlurryHelper.keys.keyDifficulty);
                            parameters.Remove(FlurryHelper.keys.keyDaysSinceLastPlay);
                            parameters.Remove(FlurryHelper.keys.keyDaysSince1stPlay);
                            Flurry.Inst.logEvent("Funnel_BoxMenu", parameters);
                        }
                        
                        btn_classic.clicked = false;
                        btn_slider.clicked = false;
                        btn_accelerometer.clicked = false;

                        break;
                    }

                    if (ButtonMgr.Inst.cancelButton.IsJustPressed)
                    {
                        btn_back.clicked = true;
                    }

                    if (btn_back.clicked)
                    {
                        btn_back.clicked = false;

                        if (screenIndex == 2)
                        {
                            screenIndex = 1;
                            SelectionUI.Inst[SelectionUI.Index.Menu].DeactivateMenuSelection(select_btn_back);

                            // Plays Controls in reverse back to the difficulty screen and
                            // highlights the current difficulty again.
                            anim.PlayTrack(kTitleTrackControls, -1, LoopType.Clamp);
                            while (!anim.AtStart)
                                yield return null;

                            SelectionUI.Inst[SelectionUI.Index.Menu].ActivateMenuSelection(selectInfos,  current_select_difficulty_btn);
                        }
                    }
                }


                // Checked on every screen and every frame. Buy opens the store page and leaves the
                // menu on its current screen.
                if (btn_buy.clicked)
                {
                    Jukebox.Inst.PlaySFX("ButtonPress3");
                    Link.GoToMarket();
                    btn_buy.clicked = false;
                }
            }

            // Touch input stops before the transition, so taps during the iris and the world
            // selection do not reach these buttons.
            TouchMgr.Inst.onTouchBegin.Unsubscribe(touchCb);

            // ends
            Iris irisOut = (Instantiate(GameFlowMgr.Inst.irisPrefab) as Iris);
            irisOut.type = IrisType.TransitionOut;
            irisOut.waitAfterFrames = 4;

            SelectionUI.Inst[SelectionUI.Index.Menu].DeactivateMenuSelection();
            while (!irisOut.done)
                yield return null;

            anim.EnableRendering(false, false);

            // Loads the title level again and shows the world selection. Each frame Jack's speed
            // is held at 0. The wait ends early once the next level is no longer "Title".
            GameFlowMgr.Inst.GoToLevel("Title", false, false);
            CoroutineHandle dreamBoxSequence = WorldSelectUI.Inst.Show();
            while (!dreamBoxSequence.IsDone)
            {
                if (GameFlowMgr.Inst.GetNextLevel() != "Title")
                    break;

                Jack.Inst.speed = 0;
                yield return null;
            }

            // if back button pressed in the dreambox selection, go back to start of title
            if (GameFlowMgr.Inst.GetNextLevel() == "Title")
            {
                // Returning from the world selection: show the title again, iris in, give Jack
                // speed 25, replay the intro and reset to the main screen. The continue goes back
                // to the top of the outer loop, which waits for the intro and resubscribes to
                // touches.
                anim.EnableRendering(true, false);

                Iris irisIn = (Instantiate(GameFlowMgr.Inst.irisPrefab) as Iris);
                irisIn.type = IrisType.TransitionIn;

                Jack.Inst.speed = 25;
                anim.PlayTrack(kTitleTrackAppear, 1, LoopType.Clamp);
                
                screenIndex = 0;

                continue;

            }
            else
            {
                // Another level was chosen, so the menu loop ends.
                break;
            }

        }

        //OpenFeint reinitialisation after exiting
        if (OpenFeint.Inst != null)
        {
            // Reached only when the outer loop ends by leaving for a level. The Escape path ends
            // the coroutine before this line.
            OpenFeint.Inst.Init();
        }
    }

    /// <summary>
    /// Ending coroutine. It hides the title layers, sets up a single continue button, waits for the
    /// intro and loops the ending track. It then checks whether every non-coop level is fully
    /// starred and shows three popups, plus a fourth when fully starred, each waiting for continue.
    /// Finally it reloads the title.
    /// </summary>
    private IEnumerator CustomEndingSequence()
    {
        anim["btn_play"].EnableRendering(false);
        if (anim["btn_buy"])
            anim["btn_buy"].EnableRendering(false);

        anim["SilverTree"].EnableRendering(false);
        anim["Title"].EnableRendering(false);

        anim["z3"].EnableRendering(false);
        anim["z2"].EnableRendering(false);
        anim["z1"].EnableRendering(false);

        anim["jackSleeping"].EnableRendering(false);

        anim["btn_easy"].EnableRendering(false);
        anim["btn_medium"].EnableRendering(false);
        anim["btn_hard"].EnableRendering(false);

        // The one-frame yield comes before the continue button is built.
        yield return null;

        // continue button
        UIButtonInfo btn_continue = new UIButtonInfo(anim["btn_continue"], kEndingTrackPress, kEndingTrackRelease, 0.13f, 0.4f, 0.13f, 0.05f);
        UIButtonInfo[] buttons = { btn_continue };
        SelectableButtonInfo select_btn_continue = UIButtonInfo.CreateSelectableInfo(btn_continue);
        SelectableButtonInfo[] selectInfos = { select_btn_continue };

        ChainOfCommand.Callback touchCb = UIButtonInfo.MakeTouchCallback(buttons);

        // Intro
        while (!anim.AtEnd)
            yield return null;

        anim.PlayTrack(kEndingTrackLoop, 1, LoopType.Loop);

        TouchMgr.Inst.onTouchBegin.Subscribe(touchCb, 20042);

        // main loop
        bool fullyCompleted = true;
        // Every level outside the KikCoop box needs a stats record whose best stats have the
        // completion, Z and speed stars. For example, one level with no stats record makes
        // fullyCompleted false. An empty level list leaves it true.
        LevelData[] lvls = LevelDatabase.Inst.data;
        for (int i = 0; i < lvls.Length; ++i)
        {
            if (lvls[i].box != LevelData.Box.KikCoop)      // the ending shouldn't care about coop stars
            {
                SingleLevelStats lvlStats = LevelStats.Inst.FindStatsForLevel(lvls[i].levelName);
                if (lvlStats != null)
                {
                    LevelDifficultyStats bestStats = lvlStats.GetBestStats();
                    if (!bestStats.HasCompletionStar() || !bestStats.HasZStar(lvls[i]) || !bestStats.HasSpeedStar(lvls[i]))
                    {
                        fullyCompleted = false;
                    }
                }
                else
                {
                    fullyCompleted = false;
                }
            }
        }

        // Both text fields sit inside the textbox layer. The big field is shown only together with
        // the mechsuit layer, on the second popup.
        AnimLayer winstate_textbox = anim["winstate_textbox"];
        TextField smallText = winstate_textbox.FindTextField("txt_instructions");
        TextField bigText = winstate_textbox.FindTextField("txt_mechsuit");
        AnimLayer weapon_mechsuit = anim["weapon_mechsuit"];

        // Init
        bigText.EnableRendering(false);
        weapon_mechsuit.EnableRendering(false);

        winstate_textbox.EnableRendering(true);
        smallText.EnableRendering(true);

        // Order matters: DoPopOut waits on layers[0], the textbox, to reach its start.
        AnimLayer[] popupLayers = { winstate_textbox, weapon_mechsuit, btn_continue.layer };

        smallText.DrawLocalizedText(Text.Inst["ending_screen_mech_1"], false);
        PopIn(popupLayers, selectInfos);

        btn_continue.clicked = false;
        // Waits for either a touch on continue or a confirm press while no menu selection is
        // active.
        while (!btn_continue.clicked && !(ButtonMgr.Inst.confirmButton.IsJustPressed && SelectionUI.Inst[SelectionUI.Index.Menu].state == SelectionUI.State.Inactive))
            yield return null;
        Jukebox.Inst.PlaySFX("ButtonPress3");

        // The pop-out enumerator is stepped by hand, one MoveNext per frame, until it finishes.
        IEnumerator popOut = DoPopOut(popupLayers, selectInfos);
        while (popOut.MoveNext() == true)
            yield return null;

        // mechsuit popup
        smallText.EnableRendering(false);
        bigText.EnableRendering(true);
        weapon_mechsuit.EnableRendering(true);

        bigText.DrawLocalizedText(Text.Inst["ending_screen_mech_2"], false);
        PopIn(popupLayers, selectInfos);

        btn_continue.clicked = false;
        while (!btn_continue.clicked && !(ButtonMgr.Inst.confirmButton.IsJustPressed && SelectionUI.Inst[SelectionUI.Index.Menu].state == SelectionUI.State.Inactive))
            yield return null;
        Jukebox.Inst.PlaySFX("ButtonPress3");

        popOut = DoPopOut(popupLayers, selectInfos);
        while (popOut.MoveNext() == true)
            yield return null;

        // Thank you popup
        smallText.EnableRendering(true);
        bigText.EnableRendering(false);
        weapon_mechsuit.EnableRendering(false);

        // The thank-you text depends on fullyCompleted.
        smallText.DrawLocalizedText(Text.Inst[fullyCompleted ? "ending_screen_mech_3b" : "ending_screen_mech_3"], false);
        PopIn(popupLayers, selectInfos);

        // Save mech unlocked
        if (!LevelStats.Inst.mechUnlocked)
        {
            LevelStats.Inst.mechUnlocked = true;
            LevelStats.Inst.Save();
        }

        showEndingQueued = false;

        btn_continue.clicked = false;
        while (!btn_continue.clicked && !(ButtonMgr.Inst.confirmButton.IsJustPressed && SelectionUI.Inst[SelectionUI.Index.Menu].state == SelectionUI.State.Inactive))
            yield return null;
        Jukebox.Inst.PlaySFX("ButtonPress3");
        
        popOut = DoPopOut(popupLayers, selectInfos);
        while (popOut.MoveNext() == true)
            yield return null;

        // The all-stars popup appears only when every counted level is fully starred.
        if (fullyCompleted)
        {
            smallText.DrawLocalizedText(Text.Inst["ending_screen_all_stars"], false);
            PopIn(popupLayers, selectInfos);

            btn_continue.clicked = false;
            while (!btn_continue.clicked && !(ButtonMgr.Inst.confirmButton.IsJustPressed && SelectionUI.Inst[SelectionUI.Index.Menu].state == SelectionUI.State.Inactive))
                yield return null;
            Jukebox.Inst.PlaySFX("ButtonPress3");

            popOut = DoPopOut(popupLayers, selectInfos);
            while (popOut.MoveNext() == true)
                yield return null;
        }

        TouchMgr.Inst.onTouchBegin.Unsubscribe(touchCb);

        // Set before the title reloads, so the next CustomSequence sees it when play is pressed.
        finishedEndingQueued = true;

        GameFlowMgr.Inst.GoToLevel("Title", true, true);
    }

    /// <summary>
    /// Rewinds the popup track on every layer, deactivates the menu selection and waits until the
    /// first layer is back at its start.
    /// </summary>
    private IEnumerator DoPopOut(AnimLayer[] layers, SelectableButtonInfo[] selectInfos)
    {
        foreach (AnimLayer a in layers)
        {
            a.trackOverride = kEndingTrackTextbox;
            a.timeOverride = null;
            a.OverrideRewind();
        }

        SelectionUI.Inst[SelectionUI.Index.Menu].DeactivateMenuSelection();

        while (!layers[0].AtStart)
            yield return null;
    }

    /// <summary>
    /// Plays the popup track forward on every layer and activates the selection straight away. It
    /// does not wait, so the caller's wait loop starts while the popup is still animating.
    /// </summary>
    private void PopIn(AnimLayer[] layers, SelectableButtonInfo[] selectInfos)
    {
        foreach (AnimLayer a in layers)
        {
            a.trackOverride = kEndingTrackTextbox;
            a.timeOverride = null;
            a.OverridePlay();
        }

        SelectionUI.Inst[SelectionUI.Index.Menu].ActivateMenuSelection(selectInfos);
    }
}

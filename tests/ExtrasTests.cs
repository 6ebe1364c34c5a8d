/*
 * Plays the tutorial, a music level, the first level and the bootstrap menus with scripted input,
 * then checks the play log and manager state. At gives the position of a log line, optionally
 * searching from an earlier one, and asserts compare those positions to require an order of
 * events. Prompts and Rolls are timed against the tutorial's prompts, and Rolls reaches the ten
 * rolls of the achievement. WithSave points GamePrefs at a throwaway folder, so tests that depend
 * on saved state (a prompt already seen, a share answered Later) start empty and share that state
 * between their own runs only.
 */
using static Play;
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The extras: an achievement earned in play with its pop-up and share, the tutorial's prompts, a
/// music level, the screen turned with the device, the world select's links to other games and to
/// the game network; then the daily share rule and the prompts' conditions.
/// </summary>
public class ExtrasTests
{
    // The tutorial level's prompts done as asked: steer (and back), a roll each way.
    const string Prompts = "7 press LeftArrow\n7.2 release LeftArrow\n8 press RightArrow\n8.2 release RightArrow\n" +
        "13 press Q\n13.1 release Q\n14.5 press E\n14.6 release E\n";

    // Then eight more rolls, the tenth of the level at 26.5 s.
    const string Rolls = Prompts + "16 press Q\n16.1 release Q\n17.5 press E\n17.6 release E\n19 press Q\n19.1 release Q\n" +
        "20.5 press E\n20.6 release E\n22 press Q\n22.1 release Q\n23.5 press E\n23.6 release E\n25 press Q\n25.1 release Q\n" +
        "26.5 press E\n26.6 release E\n";

    /// <summary>
    /// Runs body with progress saved to a fresh folder (the run before saves on its way out first).
    /// </summary>
    static void WithSave(Action body)
    {
        // A new Guid per call keeps each test's save folder apart.
        string folder = Path.Combine(Path.GetTempPath(), "extrastests-" + Guid.NewGuid());
        // Resetting first lets the previous run save while GamePrefs still points at its own
        // folder.
        EngineLoop.Reset();
        GamePrefs.folder = folder;
        try
        {
            body();
        }
        finally
        {
            // The reset in finally ends this run while the temp folder is still set, so its save
            // on exit lands there before the folder is cleared and deleted.
            EngineLoop.Reset();
            GamePrefs.folder = null;
            // A run may never have saved anything, so the folder might not exist.
            if (Directory.Exists(folder))
                Directory.Delete(folder, true);
        }
    }

    [Fact]
    public void TenRollsUnlockAnAchievementThatPopsUpAndIsPostedWhenSharingIsAnsweredYes()
    {
        // After the ten rolls and the end of the level, Return at 36 s answers the share question.
        var play = new Play("Tutorial").Seconds(37f, Rolls + "36 press Return\n36.1 release Return");
        string log = play.log.ToString();
        // Each step is searched after the one before: unlocked, pop-up, icon, popped, end of game,
        // question, post.
        int unlocked = At(log, "achievement DoABarrelRoll Unlocked");
        int pop = At(log, "AchievementPop shows: Achievement unlocked!, Do A Barrel Roll", unlocked);
        At(log, "AchievementIcons shows: icon DoABArrelRoll", unlocked);
        int popped = At(log, "achievement DoABarrelRoll Popped", pop);
        int asked = At(log, "Dialog shows: Share your achievements?", At(log, "GameFlow: EndGame completed", popped));
        int post = At(log, "Facebook post: name \"New achievements\", caption \"I just earned these achievements:\", " +
            "description \"<center></center>Do A Barrel Roll<center></center>\", message \"\", link http://www.gamestudio.example/games/", asked);
        // The Yes answer comes before the post, and the post before the analytics event that
        // records the share.
        Assert.True(At(log, "Dialog \"Share your achievements?\": Yes", asked) < post);
        Assert.True(post < At(log, "Flurry event Facebook_AchievementShare {FirstPlay=True, Achievement=Do A Barrel Roll, Response=0}"));
        At(log, "achievement DoABarrelRoll Shared", post);
        play.NoExceptions();
    }

    [Fact]
    public void APromptShowsUntilDoneAndASeenOneIsNotShownInTheNextRun()
    {
        WithSave(() =>
        {
            var play = new Play("Tutorial").Seconds(9f, Prompts);
            string log = play.log.ToString();
            // The steer prompt shows before it is hidden; a second run in the same save shows no
            // prompt at all.
            Assert.True(At(log, "tutorial shows \"Press left or right to steer.\" (pulse Left Right, time x1.00)") < At(log, "tutorial hidden"));
            Assert.DoesNotContain("tutorial shows", new Play("Tutorial").Seconds(9f, Prompts).log.ToString());
        });
    }

    [Fact]
    public void AMusicLevelsPitchFollowsJacksSpeedAndHeIsHurtOnlyWhileTooSlow()
    {
        // Damage is counted only after the first five seconds.
        var play = new Play("Music").Seconds(5f);
        int hits = 0;
        GameEventMgr.Inst.ListenForEvent(GameEventType.GotDamaged, (sender, type, data) => hits++);
        play.Seconds(8f);
        AudioSource music = Jukebox.Inst.GetCurrentMusic();
        AnimationPlayer beat = Jack.Inst.GetComponentInChildren<BeatBox>().GetComponentInChildren<AnimationPlayer>();
        // At 13 s Jack is above 24 in speed, the music is at normal pitch, the beat plays "dance"
        // and nothing has hurt him.
        Assert.True(music.isPlaying && music.pitch == 1f && Jack.Inst.speed > 24f && hits == 0);
        Assert.Equal("dance", beat.CurrentState.stateName);
        play.Seconds(1.5f);
        // Pitch tracks speed over 24 to three decimals: a speed of 18 would give 0.75.
        Assert.Equal(Jack.Inst.speed / 24f, music.pitch, 3);
        // Below 24 the beat animation also stops, its time scale at 0.
        Assert.True(music.pitch < 1f && beat.timeScale == 0f);
        play.Seconds(0.5f);
        Assert.True(hits > 0);
        play.Seconds(14.2f);
        Assert.Contains("GameFlow: EndGame completed", play.log.ToString());
        int hitsAtEnd = hits;
        play.Seconds(0.8f);
        // After the end of the game the pitch is back to 1 and no hits are added, though Jack is
        // slower than 24.
        Assert.True(music.pitch == 1f && hits == hitsAtEnd && Jack.Inst.speed < 24f && Application.loadedLevelName == "Music");
        play.NoExceptions();
    }

    [Fact]
    public void TurningTheDeviceTurnsTheScreenOncePerTurn()
    {
        var play = new Play("Level1").Seconds(3f, "1 orient LandscapeRight");
        Assert.Equal(ScreenOrientation.LandscapeRight, Screen.orientation);
        play.Seconds(1f, "0 orient LandscapeLeft");
        string log = play.log.ToString();
        // Split yields two parts only when the text occurs exactly once, so each turn is logged
        // once.
        Assert.Equal(2, log.Split("screen turned LandscapeRight").Length);
        Assert.True(At(log, "screen turned LandscapeRight") < At(log, "screen turned LandscapeLeft"));
        Assert.Equal(ScreenOrientation.LandscapeLeft, Screen.orientation);
    }

    [Fact]
    public void TheWorldSelectsOtherGamesOpenTheirAddressAndItsAchievementsTheGameNetwork()
    {
        var play = new Play("Bootstrap").Seconds(14f, "2 press Return\n2.1 release Return\n3 press Return\n3.1 release Return\n" +
            "4 press Return\n4.1 release Return\n6 press LeftArrow\n6.1 release LeftArrow\n7 press Return\n7.1 release Return\n" +
            "9 press RightArrow\n9.1 release RightArrow\n10 press RightArrow\n10.1 release RightArrow\n11 press RightArrow\n11.1 release RightArrow\n" +
            "12 press Return\n12.1 release Return");
        string log = play.log.ToString();
        // The game network starts only after the Achievements box is selected.
        int network = At(log, "OpenFeintAndroid.Init", At(log, "BoxSelected=Achievements"));
        // The link opens after the More Games title shows and before its selection reaches the
        // analytics log.
        Assert.True(At(log, "OpenURL: http://games.example/games/", At(log, "menu txt_dreamBoxTitle: More Games", network))
            < At(log, "BoxSelected=More Games"));
        // The same first and last index means exactly one link was opened.
        Assert.Equal(log.IndexOf("OpenURL"), log.LastIndexOf("OpenURL"));
        play.NoExceptions();
    }

    [Fact]
    public void SharingAnsweredLaterIsNotAskedAgainTheSameDay()
    {
        WithSave(() =>
        {
            // RightArrow moves to Later before Return answers.
            string log = new Play("Tutorial").Seconds(37f, Rolls + "36 press RightArrow\n36.1 release RightArrow\n36.5 press Return\n36.6 release Return").log.ToString();
            At(log, "Dialog \"Share your achievements?\": Later");
            Assert.DoesNotContain("Facebook post", log);
            // A whole first level, 24 s, ends back on the title without the question being asked
            // again.
            log = new Play("Level1").Seconds(24f).log.ToString();
            Assert.True(At(log, "GameFlow: EndGame completed") > 0 && Application.loadedLevelName == "Title");
            Assert.DoesNotContain("Share your achievements?", log);
            // The achievement stays Popped, never Shared, since no post was made.
            Assert.Equal(FBAchievement.State.Popped, FBAchievement.Inst.DB.First(a => a.ID == "DoABarrelRoll").state);
        });
    }

    [Fact]
    public void PromptsWaitForTheirEventsSlowTimeOrStopTheClockAndGoWhenDoneOrTimedOut()
    {
        var play = new Play("Tutorial").Seconds(17.5f, Prompts);
        string log = play.log.ToString();
        // The roll prompt runs the game at half speed until it is done.
        int roll = At(log, "tutorial shows \"Press a roll button to do a barrel roll.\" (pulse LeftRoll RightRoll, time x0.50)");
        At(log, "tutorial hidden", roll);
        // Once hidden, scaled and unscaled frame times match again: full speed.
        Assert.Equal(UpdateMgr.Inst.unscaledCappedDeltaTime, UpdateMgr.Inst.deltaTime);
        int zs = HudUI.Inst.collectedZCount;
        Assert.False(TutorialUI.Inst.MessageShowing);
        play.Seconds(1.5f);
        float gameTime = HudUI.Inst.gameTime;
        // Collecting a Z brings up its prompt at once.
        Assert.True(HudUI.Inst.collectedZCount == zs + 1 && TutorialUI.Inst.CurrentMessage == "Collect the Zs for points.");
        play.Seconds(1f);
        // The game clock stands still while the Z prompt shows.
        Assert.Equal(gameTime, HudUI.Inst.gameTime);
        play.Seconds(3f);
        // With no event to wait for, the prompt goes after a few seconds and the clock runs again.
        Assert.True(!TutorialUI.Inst.MessageShowing && HudUI.Inst.gameTime > gameTime);
        play.NoExceptions();
    }
}

/*
 * Drives the bootstrap menus and levels with input scripts built by Script, then checks the play
 * log (through At and Count) and state such as options, loaded level, game flow status and level
 * stats. The steps of a script run in order, so focus moves and answers depend on what was pressed
 * before. ASecondRunShowsTheProgressOfTheFirst points GamePrefs at a temp folder so its runs share
 * saved progress; the last test calls LevelStats directly.
 */
using static Play;
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The menus from Bootstrap: the title's screens, world and level select into a level, the pause
/// menu's continue, title and level choices, quitting, the ending, and progress kept between runs;
/// then the star and reach rules under them.
/// </summary>
public class MenuTests
{
    // Play, then the first difficulty and control scheme.
    const string ToWorldSelect = "Return@2 Return@3 Return@4 ";

    /// <summary>
    /// Steps "key@t" press a key at t for a tenth of a second; "x,y@t" tap the point.
    /// </summary>
    static string Script(string steps)
    {
        // "Return@2" becomes "2 press Return" then "2.1 release Return"; "0.5,0.3@2" becomes "2
        // touch 0.5 0.3" then "2.1 lift". Invariant culture keeps the decimal point whatever the
        // machine's locale.
        return string.Concat(steps.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(step =>
        {
            string[] parts = step.Split('@');
            float t = float.Parse(parts[1], System.Globalization.CultureInfo.InvariantCulture);
            string end = (t + 0.1f).ToString(System.Globalization.CultureInfo.InvariantCulture);
            return parts[0].Contains(',')
                ? parts[1] + " touch " + parts[0].Replace(',', ' ') + "\n" + end + " lift\n"
                : parts[1] + " press " + parts[0] + "\n" + end + " release " + parts[0] + "\n";
        }));
    }

    static int Count(string log, string text)
    {
        // Non-overlapping occurrences: "aXa" split on "a" gives three parts, so 2.
        return log.Split(text).Length - 1;
    }

    [Fact]
    public void BootstrapKeepsTheManagersAndPlaysTheTitle()
    {
        var play = new Play("Bootstrap").Seconds(2f);
        Assert.Equal("Title", LevelLoader.Inst.currentLevel);
        Assert.True(LevelStats.Inst != null && SocialMgr.Inst != null && Flurry.Inst != null);
        At(play.log.ToString(), "menu Title(Clone) opens");
        play.NoExceptions();
    }

    [Fact]
    public void KeysLeadPastALockedBoxAndLevelIntoTheChosenLevel()
    {
        // RightArrow at 2.8 moves the difficulty choice to Medium before Return picks it.
        var play = new Play("Bootstrap").Seconds(16f, Script("Return@2 RightArrow@2.8 Return@3 Return@4 " +
            "RightArrow@6 Return@7 LeftArrow@8 Return@9 RightArrow@11 Return@12 LeftArrow@13 Return@14"));
        string log = play.log.ToString();
        Assert.Equal(Difficulty.Medium, Options.Inst.difficulty);
        Assert.True(At(log, "lock: locked") < At(log, "txt_dreamBoxTitle: Space Dream", At(log, "Wild West Dream")));
        // Both the box and the level are chosen exactly once despite the locked ones tried first.
        Assert.Equal(1, Count(log, "GameStart_BoxSelected (timed)"));
        Assert.True(At(log, "level2: 2 locked") < At(log, "LevelSelected=Space1"));
        Assert.Equal(1, Count(log, "LevelSelected="));
        Assert.Equal("Space1", Application.loadedLevelName);
        play.NoExceptions();
    }

    [Fact]
    public void TouchesLeadPastALockedBoxAndLevelIntoTheChosenLevel()
    {
        // The touch at 6 s slides left across the boxes in three moves before lifting.
        var play = new Play("Bootstrap").Seconds(14f, Script("0.5,0.3@2 0.75,0.6@3 0.5,0.85@4 0.5,0.55@7.5 0.05,0.55@8.5 " +
            "0.5,0.55@9.5 0.32,0.25@11 0.14,0.25@12") + "6 touch 0.7 0.55\n6.05 move 0.55 0.55\n6.1 move 0.4 0.55\n6.15 lift");
        string log = play.log.ToString();
        Assert.Equal(Difficulty.Hard, Options.Inst.difficulty);
        Assert.Equal(ControlScheme.TouchSlide, Options.Inst.controlScheme);
        // The locked lock shows before the box is finally chosen.
        Assert.True(At(log, "lock: locked") < At(log, "BoxViewed=0,2,1,0,0,0, BoxSelected=Space Dream}"));
        Assert.Equal(1, Count(log, "LevelSelected=Space1"));
        Assert.Equal("Space1", Application.loadedLevelName);
        play.NoExceptions();
    }

    [Fact]
    public void PauseContinuesByTheFocusedButtonAndLeavesForTheTitleOnlyWhenConfirmed()
    {
        var play = new Play("Space1").Seconds(5f);
        play.Seconds(3f, Script("P@0 DownArrow@0.8 Return@1.2"));
        string log = play.log.ToString();
        // The focused button resumes the game without opening level select.
        Assert.True(At(log, "Pause menu: open") < At(log, "Pause menu: closed, resuming"));
        Assert.DoesNotContain("LevelSelect opens", log);
        Assert.Equal(GameFlowMgr.Status.GamePlay, GameFlowMgr.Inst.GetStatus());
        play.Seconds(4f, Script("P@0 DownArrow@0.8 LeftArrow@1 Return@1.2 RightArrow@2 Return@2.4"));
        // The title question answered No keeps the game paused.
        Assert.Equal(GameFlowMgr.Status.Pause, GameFlowMgr.Inst.GetStatus());
        // Return asks again and the second Return answers Yes.
        play.Seconds(3f, Script("Return@0 Return@1"));
        log = play.log.ToString();
        Assert.True(At(log, "Dialog \"Return to title?\": No") < At(log, "Dialog \"Return to title?\": Yes"));
        Assert.Equal("Title", Application.loadedLevelName);
        play.NoExceptions();
    }

    [Fact]
    public void ChoosingTheLevelBeingPlayedOffersResumeRestartAndCancel()
    {
        var play = new Play("Space1").Seconds(5f);
        play.Seconds(6f, Script("0.05,0.95@0 0.5,0.55@1 0.14,0.25@2.5 0.71,0.805@3.5 0.14,0.25@4.5 0.29,0.805@5.5"));
        Assert.Equal(GameFlowMgr.Status.GamePlay, GameFlowMgr.Inst.GetStatus());
        float u = Jack.Inst.u;
        play.Seconds(7f, Script("0.05,0.95@0.8 0.5,0.55@1.8 0.14,0.25@3.3 0.5,0.805@4.3"));
        string log = play.log.ToString();
        int cancel = At(log, "\"Level in progress\": Cancel");
        Assert.True(cancel < At(log, "\"Level in progress\": Resume") && cancel < At(log, "\"Level in progress\": Restart"));
        // Jack's u is behind the value taken before: the level restarted.
        Assert.True(Jack.Inst.u < u && Application.loadedLevelName == "Space1");
        play.NoExceptions();
    }

    [Fact]
    public void EscapeOnTheTitleQuits()
    {
        var play = new Play("Bootstrap").Seconds(10f, "2 press Escape");
        // The run ends early on quit, under 3 s of host time.
        Assert.True(Application.quitRequested && play.host.Time < 3f);
    }

    [Fact]
    public void AfterTheLastLevelTheEndingPlaysAndPlayGoesStraightToBoxSelection()
    {
        var play = new Play("West1").Seconds(25f, "21.5 press Escape\n21.6 release Escape");
        play.Seconds(9f, Script("Return@0 Return@2 Return@4 Return@7"));
        string log = play.log.ToString();
        int ending = At(log, "You made it through every dream");
        Assert.True(ending < At(log, "You unlocked the mech suit") && ending < At(log, "Go back and collect every star"));
        Assert.True(LevelStats.Inst.mechUnlocked);
        // The world select opens after the title track starts again following the ending.
        Assert.True(At(log, "menu WorldSelect opens", ending) > At(log, "Title(Clone) track 0", ending));
        // No difficulty choice is asked on the way to the boxes.
        Assert.DoesNotContain("Funnel_Difficulty", log);
        play.NoExceptions();
    }

    [Fact]
    public void ASecondRunShowsTheProgressOfTheFirst()
    {
        string folder = Path.Combine(Path.GetTempPath(), "menutests-" + Guid.NewGuid());
        // The previous test's run ends first: it saves on its way out.
        EngineLoop.Reset();
        GamePrefs.folder = folder;
        try
        {
            // Steering round the tube the whole way misses the Z star: two stars, what the next box
            // needs.
            new Play("Space1").Seconds(14f, "0 press LeftArrow");
            // Next runs from the same folder: right to the next box, then into its level.
            var play = new Play("Bootstrap").Seconds(13f, Script(ToWorldSelect + "RightArrow@6 Return@9 Return@10.5"));
            string log = play.log.ToString();
            // The second run knows it is not the first play.
            At(log, "FirstPlay=False");
            At(log, "num_stars: 2");
            // The box's lock shows, then goes, before the box is selected.
            Assert.True(At(log, "lock: locked") < At(log, "lock hidden") && At(log, "lock hidden") < At(log, "BoxSelected=Wild West Dream"));
            Assert.Equal("West1", Application.loadedLevelName);
            play.NoExceptions();
            // The box of the chosen level is where the world select opens next.
            log = new Play("Bootstrap").Seconds(6f, Script(ToWorldSelect)).log.ToString();
            // The world select opens on the box last played, and the first box is never shown.
            Assert.True(At(log, "txt_dreamBoxTitle: Wild West Dream") > 0 && !log.Contains("Space Dream"));
        }
        finally
        {
            GamePrefs.folder = null;
            Directory.Delete(folder, true);
        }
    }

    [Fact]
    public void ALevelIsReachedByCompletingTheOneBeforeAndABoxByTheStarsItNeeds()
    {
        new Play("Space1").Seconds(1f);
        LevelStats stats = LevelStats.Inst;
        stats.RecordLevelEnd("Space1", Difficulty.Easy, false, 3, 5f, 30);
        // An end recorded as not completed reaches neither the next level nor the next box.
        Assert.False(stats.FindStatsForLevel("Space2").reached);
        Assert.False(stats.FindStatsForLevel("West1").reached);
        stats.RecordLevelEnd("Space1", Difficulty.Hard, true, 2, 20f, 10);
        // West1's box needs two stars.
        Assert.Equal(2, stats.GetCurrentTotalStars());
        // After one completed end, with two stars in all, both the next level and the next box are
        // reached.
        Assert.True(stats.FindStatsForLevel("Space2").reached);
        Assert.True(stats.FindStatsForLevel("West1").reached);
        stats.RecordLevelEnd("Space1", Difficulty.Easy, true, 3, 40f, 0);
        Assert.Equal(3, stats.GetCurrentTotalStars());
        // The best score keeps 30 from the first end, though it was not completed and later ends
        // scored 10 and 0.
        Assert.Equal(30, stats.FindStatsForLevel("Space1").GetBestStats().highestScore);
    }
}

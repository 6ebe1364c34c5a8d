using System;
using System.Linq;
using System.Text;
using Xunit;

/// <summary>
/// The squids' level: the small squid's two rounds up to its hand-over, then the giant's three
/// rounds up to its death; Jack steers round the tube and taps Space throughout.
/// </summary>
public class BossSquidsTests
{
    /// <summary>
    /// Jack steers left and right in turn, 2.5 s each, round the tube and taps Space three times a
    /// second; his energy is topped up after each turn so that he lasts the fight. Returns the hits
    /// he took.
    /// </summary>
    static int Fight(Play play, float seconds)
    {
        int hits = 0;
        GameEventMgr.Inst.ListenForEvent(GameEventType.GotDamaged, (s, t, name) => hits++);
        for (int turn = 0; turn * 2.5f < seconds; turn++)
        {
            string key = turn % 2 == 0 ? "LeftArrow" : "RightArrow";
            var script = new StringBuilder("0 press " + key + "\n2.45 release " + key + "\n");
            for (int i = 0; i < 8; i++)
                script.Append(FormattableString.Invariant($"{i * 0.3f:0.0} press Space\n{i * 0.3f + 0.1f:0.0} release Space\n"));
            play.Seconds(2.5f, script.ToString());
            HudUI.Inst.zEnergy = 1f;
        }
        return hits;
    }

    /// <summary>
    /// Each text is printed after the one before it.
    /// </summary>
    static void InOrder(Play play, params string[] texts)
    {
        string log = play.log.ToString();
        int at = 0;
        foreach (string text in texts)
        {
            int found = log.IndexOf(text, at);
            Assert.True(found >= 0, "no \"" + text + "\" after " + log.Substring(0, at).Split('\n').Last());
            at = found + text.Length;
        }
    }

    [Fact]
    public void TheSmallSquidInksThroughTwoRoundsUntilBothHandsBreakThenHandsOverToTheGiant()
    {
        var play = new Play("BossSquids").Seconds(4.5f);
        var minis = EnemyTests.Watch<SquidMini>();
        int hits = Fight(play, 50f);
        InOrder(play, "SquidMini anim Intro", "SquidMini anim Taunt", "SquidMini anim Idle, handL exposed, handR exposed",
            "SquidMini anim HitReaction", "broken", "SquidMini anim Chorus", "SquidMini anim Taunt", "SquidMini anim Idle, hand",
            "SquidMini anim HitReaction, handL broken, handR broken", "spawn SquidGiant", "SquidMini anim Suit",
            "SquidGiant anim SuitUp", "despawn SquidMini");
        // The hands are off during the intro; Jack's shots break them only once the circling starts.
        Assert.DoesNotContain("exposed", play.log.ToString().Split("SquidMini anim Idle")[0]);
        InOrder(play, "spawn InkSplat", "ink splashes 1");
        Assert.True(hits > 0);
        // The hands that flew off are back in their places once reset.
        var prefab = play.host.scenes.prefabs["SquidMini"].GetComponent<SquidMini>();
        for (int i = 0; i < prefab.weakPoints.Length; i++)
            Assert.Equal(prefab.weakPoints[i].renderer.transform.localPosition, minis[0].weakPoints[i].mPiece.localPosition);
        play.NoExceptions();
    }

    [Fact]
    public void TheGiantSpawnedStraightAwayOnceBeatenFightsThreeRoundsThenBreaksUpWithItsPrizeAndTheAchievement()
    {
        var play = new Play("BossSquids").Seconds(2f);
        // Beaten once (the activator at the start has run): the next small squid hands straight over.
        SquidMini.killedOnce = true;
        play.Seconds(2.5f);
        int hits = Fight(play, 100f);
        InOrder(play, "spawn SquidGiant", "despawn SquidMini", "SquidGiant anim Intro", "spawn SquidSeeker",
            "SquidGiant anim Idle, weak points hide, boss bar on", "spinning", "weak points show", "SquidGiant anim HitReaction",
            "SquidGiant anim Recover1", "slow motion on", "SquidGiant anim Recover2",
            "SquidGiant anim FinalDeath", "spawn ZCollectible", "achievement GiantSquidToy Unlocked", "FinalDeath, in pieces",
            "despawn SquidGiant");
        Assert.DoesNotContain("SquidGiant anim SuitUp", play.log.ToString());
        // Its weak points are off until the first round exposes them.
        Assert.DoesNotContain("weakPoint", play.log.ToString().Split("boss bar on")[0]);
        Assert.DoesNotContain("boss bar on", play.log.ToString().Split("SquidGiant anim FinalDeath")[1]);
        Assert.False(HudUI.Inst.IsWatching);
        Assert.True(hits > 0);
        play.NoExceptions();
    }
}

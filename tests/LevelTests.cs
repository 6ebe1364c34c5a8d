using static Play;
using UnityEngine;
using Xunit;

/// <summary>
/// A level scene plays: the flow's statuses, Jack's flight and steering, the stream placing and
/// removing its bars, the end of the track; and the HUD and button rules under them.
/// </summary>
public class LevelTests
{
    [Fact]
    public void LevelPlaysFromItsIntroToTheEndOfTheTrack()
    {
        var play = new Play("Level1").Seconds(3f);
        float u = Jack.Inst.u;
        play.Seconds(1f);
        Assert.InRange(Jack.Inst.u - u, 0.9f * Jack.Inst.speed, 1.1f * Jack.Inst.speed);
        play.Seconds(20f);
        string log = play.log.ToString();
        // The level's intro voice, 1.8 s into Jack's intro.
        Assert.True(At(log, "[1.93s] sfx JackWhaahoo2") < At(log, "GameFlow: StartingDelay"));
        Assert.True(At(log, "GameFlow: StartingDelay") < At(log, "GameFlow: GamePlay"));
        Assert.True(At(log, "GameFlow: GamePlay") < At(log, "GameFlow: EndGame completed"));
        Assert.True(At(log, "spawn ZCollectible") < At(log, "despawn ZCollectible"));
        play.NoExceptions();
    }

    [Fact]
    public void JackKeepsHisSideUntilSteered()
    {
        var play = new Play("Level1").Seconds(5f);
        float v = Jack.Inst.v;
        play.Seconds(1f);
        Assert.Equal(v, Jack.Inst.v, 4);
        play.Seconds(1f, "0 press LeftArrow");
        float left = MathUtil.DiffWrappedPlusMinusHalf(v, Jack.Inst.v);
        play.Seconds(1f, "0 release LeftArrow\n0 press RightArrow");
        float right = MathUtil.DiffWrappedPlusMinusHalf(v, Jack.Inst.v) - left;
        Assert.True(left * right < 0 && Mathf.Abs(left) > 0.05f, left + " " + right);
    }

    [Fact]
    public void EnergyLostIsWhatWasLeftAndRunningOutFailsTheLevel()
    {
        var play = new Play("Level1").Seconds(5f);
        Assert.Equal(0.25f, HudUI.Inst.LoseEnergy(0.25f), 4);
        HudUI.Inst.GainEnergy(1f);
        Assert.Equal(1f, HudUI.Inst.QueryEnergy(), 4);
        Assert.Equal(1f, HudUI.Inst.LoseEnergy(3f), 4);
        play.Seconds(3f);
        string log = play.log.ToString();
        Assert.True(At(log, "GameFlow: EndGame failed") < log.LastIndexOf("GameFlow: Intro"));
        Assert.Equal("Level1", Application.loadedLevelName);
    }

    [Fact]
    public void ADoubleTapRollsOnlyInsideItsWindow()
    {
        var play = new Play("Level1").Seconds(5f);
        int rolls = 0;
        GameEventMgr.Inst.ListenForEvent(GameEventType.DidBarrelRoll, (sender, type, data) => rolls++);
        play.Seconds(2f, "0 press LeftArrow\n0.1 release LeftArrow\n0.6 press LeftArrow\n0.7 release LeftArrow");
        Assert.Equal(0, rolls);
        play.Seconds(2f, "0 press LeftArrow\n0.07 release LeftArrow\n0.13 press LeftArrow\n0.2 release LeftArrow");
        Assert.Equal(1, rolls);
    }
}

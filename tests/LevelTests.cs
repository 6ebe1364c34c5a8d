/*
 * Plays Level1 through Play and checks the log, Jack's position and the HUD energy. Each test
 * makes a Play, which starts the scene with console output sent to its log, then moves time on
 * with Seconds, some calls with key scripts timed from that call. Order is checked by comparing
 * log positions from Play.At, which fails when a text is missing.
 */
using System.Collections.Generic;
using System.IO;
using Example;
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
        // Jack's u should grow by about his speed over one second; with speed 10 the accepted gain
        // is 9 to 11.
        Assert.InRange(Jack.Inst.u - u, 0.9f * Jack.Inst.speed, 1.1f * Jack.Inst.speed);
        play.Seconds(20f);
        string log = play.log.ToString();
        // The level's intro voice, 1.8 s into Jack's intro.
        Assert.True(At(log, "[1.93s] sfx JackWhaahoo2") < At(log, "GameFlow: StartingDelay"));
        Assert.True(At(log, "GameFlow: StartingDelay") < At(log, "GameFlow: GamePlay"));
        Assert.True(At(log, "GameFlow: GamePlay") < At(log, "GameFlow: EndGame completed"));
        Assert.True(At(log, "spawn ZCollectible") < At(log, "despawn ZCollectible"));
        play.NoExceptions();
        // A track whose length is not set plays on, to the fallback length.
        play = new Play("Level1");
        // Set before any Seconds call, so the scene runs from its first frame with no track
        // length.
        SceneMgr.Inst.trackerData.uScale = 0f;
        play.Seconds(10f);
        Assert.Equal("Level1", Application.loadedLevelName);
        Assert.Equal(GameFlowMgr.Status.GamePlay, GameFlowMgr.Inst.GetStatus());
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
        // Left is the move after holding LeftArrow a second; right is only the further move after
        // switching keys, so opposite directions give a negative product.
        float left = MathUtil.DiffWrappedPlusMinusHalf(v, Jack.Inst.v);
        play.Seconds(1f, "0 release LeftArrow\n0 press RightArrow");
        float right = MathUtil.DiffWrappedPlusMinusHalf(v, Jack.Inst.v) - left;
        Assert.True(left * right < 0 && Mathf.Abs(left) > 0.05f, left + " " + right);
    }

    [Fact]
    public void EnergyLostIsWhatWasLeftAndRunningOutFailsTheLevel()
    {
        var play = new Play("Level1").Seconds(5f);
        // With full energy the whole 0.25 is lost and returned.
        Assert.Equal(0.25f, HudUI.Inst.LoseEnergy(0.25f), 4);
        HudUI.Inst.GainEnergy(1f);
        Assert.Equal(1f, HudUI.Inst.QueryEnergy(), 4);
        // Asking for 3 with energy 1 returns only the 1 that was left, which empties it.
        Assert.Equal(1f, HudUI.Inst.LoseEnergy(3f), 4);
        play.Seconds(3f);
        string log = play.log.ToString();
        // The failure comes before the last Intro, and the scene name stays Level1.
        Assert.True(At(log, "GameFlow: EndGame failed") < log.LastIndexOf("GameFlow: Intro"));
        Assert.Equal("Level1", Application.loadedLevelName);
    }

    [Fact]
    public void ADoubleTapRollsOnlyInsideItsWindow()
    {
        var play = new Play("Level1").Seconds(5f);
        int rolls = 0;
        GameEventMgr.Inst.ListenForEvent(GameEventType.DidBarrelRoll, (sender, type, data) => rolls++);
        // Taps 0.5 s apart (release 0.1, next press 0.6) give no roll.
        play.Seconds(2f, "0 press LeftArrow\n0.1 release LeftArrow\n0.6 press LeftArrow\n0.7 release LeftArrow");
        Assert.Equal(0, rolls);
        // A 0.06 s gap rolls; rolls keeps counting from the first script, so 1 means exactly this
        // roll.
        play.Seconds(2f, "0 press LeftArrow\n0.07 release LeftArrow\n0.13 press LeftArrow\n0.2 release LeftArrow");
        Assert.Equal(1, rolls);
    }

    [Fact]
    public void BarsWithoutFieldsGiveTheFieldsSetBeforeForTheirPrefabThePrefabsValues()
    {
        var play = new Play("Level1");
        string path = Path.GetTempFileName();
        // Only the first Ring sets innerRadius, so the 5 read by the other two must come from
        // their prefab.
        File.WriteAllText(path, "uScale 1000\nRing u=0.1 innerRadius=4\nRing u=0.105\nRing u=0.175\n");
        SceneMgr.Inst.trackerData = LevelFile.Read(path, name => play.host.scenes.prefabs[name]);
        File.Delete(path);
        var rings = new List<Ring>();
        var inner = new List<float>();
        SpawnMgr.Inst.onWillSpawn += item => { if (item is Ring) rings.Add((Ring)item); };
        // Each one's value as it wakes, a frame after it is placed.
        for (int i = 0; i < 300; i++)
        {
            play.Seconds(1f / 30f);
            // A ring seen in this frame is read on a later pass of the loop, after it has woken.
            if (inner.Count < rings.Count)
                inner.Add(rings[inner.Count].innerRadius);
        }
        // The third is the first taken again from the pool.
        Assert.Equal(3, rings.Count);
        // The reused instance reads 5, not the 4 it had before, so pooling does not keep the old
        // field.
        Assert.Same(rings[0], rings[2]);
        Assert.Equal(new[] { 4f, 5f, 5f }, inner);
        play.NoExceptions();
    }
}

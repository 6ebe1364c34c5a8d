/*
 * Runs scripted plays of the Collectibles level, and once of Level1, through the Play helper. Each
 * test first advances simulated time by a chosen number of seconds so that Jack is just short of
 * the kind under test. It then checks results on the game's singletons (HudUI, Jack, UpdateMgr,
 * SceneMgr, GameFlowMgr, WeaponMgr) and on the play's log. Events are only recorded from the
 * moment their listener is added, so each test adds them after that first advance.
 * GameFlowMgr.Checkpoint is static and outlives a play, so the checkpoint test puts it back to 0
 * itself.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>
/// The kinds that levels/Collectibles.txt places, each met in a run of that level: tokens and
/// their chains, the magnet, music notes, dash rings, slow motion, weapons, obstacles, the level
/// events, the checkpoint and the loops; the tube's movers and geometry spawned in Level1.
/// </summary>
public class CollectibleTests
{
    /// <summary>
    /// Steps the play in 0.1 s slices until done holds or about the given seconds have passed. Done
    /// is checked before each step, so a condition already true costs no time. For example, seconds
    /// 4 allows up to about 40 steps. The final assert carries the play log as its message, so a
    /// timeout shows what happened in the run.
    /// </summary>
    static void Until(Play play, Func<bool> done, float seconds)
    {
        for (float t = 0f; t < seconds && !done(); t += 0.1f)
            play.Seconds(0.1f);
        Assert.True(done(), play.log.ToString());
    }

    /// <summary>
    /// Each type gets a listener on the GameEventMgr singleton. A listener appends the event type,
    /// followed by a space and the data when there is data, for example "GotWeapon Spread". The
    /// returned list fills as the play goes on and holds nothing from before this call.
    /// </summary>
    static List<string> Events(params GameEventType[] types)
    {
        var seen = new List<string>();
        foreach (GameEventType type in types)
            GameEventMgr.Inst.ListenForEvent(type, (sender, t, data) => seen.Add(t + (data != null ? " " + data : "")));
        return seen;
    }

    [Fact]
    public void TokensCountAndGiveEnergyAChainPaysItsComboAndAMissedTokenVoidsTheRest()
    {
        var play = new Play("Collectibles").Seconds(5f);
        var seen = Events(GameEventType.GotZCombo);
        // Halving the energy first leaves room for the tokens' energy to show, as checked below by
        // the rise above 0.6.
        HudUI.Inst.LoseEnergy(0.5f);
        play.Seconds(4f);
        // By 9 s the first three groups of 2, 3 and 5 tokens are in, and the one chain completed
        // pays 100 score and one GotZCombo.
        Assert.Equal(2 + 3 + 5, HudUI.Inst.collectedZCount);
        Assert.Equal(100, HudUI.Inst.score);
        Assert.Equal(new[] { "GotZCombo" }, seen);
        Assert.True(HudUI.Inst.QueryEnergy() > 0.6f);
        // Three seconds later only one more token has been taken, to 11. No second combo is
        // recorded, and the miss is heard as the ComboMiss sound.
        play.Seconds(3f);
        Assert.Equal(11, HudUI.Inst.collectedZCount);
        Assert.Single(seen);
        Assert.Contains("sfx ComboMiss", play.log.ToString());
        play.NoExceptions();
    }

    [Fact]
    public void TheMagnetsBombPullsInTokensOffJacksLine()
    {
        var play = new Play("Collectibles").Seconds(13f);
        Assert.Equal(11, HudUI.Inst.collectedZCount);
        play.Seconds(4f);
        // Three tokens off Jack's line are added between 13 s and 17 s, bringing the count from 11
        // to 14.
        Assert.Equal(14, HudUI.Inst.collectedZCount);
        play.NoExceptions();
    }

    [Fact]
    public void AMusicNoteSpeedsJackUpAndScores()
    {
        var play = new Play("Collectibles").Seconds(17f);
        Until(play, () => HudUI.Inst.extraScore == 20, 4f);
        // Beyond the 20 extra score from the note, the note must push Jack's speed more than 5
        // above capSpeed.
        Assert.True(Jack.Inst.speed > Jack.Inst.capSpeed + 5f, Jack.Inst.speed.ToString());
        play.NoExceptions();
    }

    [Fact]
    public void ADashRingChainGivesTheShieldAndSleepStreamForItsDuration()
    {
        var play = new Play("Collectibles").Seconds(19f);
        Until(play, () => Jack.Inst.HasShield && Jack.Inst.InSleepStream, 5f);
        // The 20 comes from the music note met earlier, and the rings add 3 × 100. Shield and
        // sleep stream must both end about 3 s after they began.
        Assert.Equal(20 + 3 * 100, HudUI.Inst.extraScore);
        float time = UpdateMgr.Inst.time;
        Until(play, () => !Jack.Inst.HasShield && !Jack.Inst.InSleepStream, 5f);
        Assert.InRange(UpdateMgr.Inst.time - time, 2.9f, 3.2f);
        play.NoExceptions();
    }

    [Fact]
    public void TheTriangleSlowsTimeForAWhile()
    {
        var play = new Play("Collectibles").Seconds(24f);
        // Slow motion is seen as scaled deltaTime below a fifth of the unscaled one. It is still
        // under half after 2.5 s more, and back equal to three decimal places after another 1.5 s.
        Until(play, () => UpdateMgr.Inst.deltaTime < 0.2f * UpdateMgr.Inst.unscaledDeltaTime, 8f);
        play.Seconds(2.5f);
        Assert.True(UpdateMgr.Inst.deltaTime < 0.5f * UpdateMgr.Inst.unscaledDeltaTime);
        play.Seconds(1.5f);
        Assert.Equal(UpdateMgr.Inst.unscaledDeltaTime, UpdateMgr.Inst.deltaTime, 3);
        play.NoExceptions();
    }

    [Fact]
    public void AWeaponPickupArmsJack()
    {
        var play = new Play("Collectibles").Seconds(24f);
        var seen = Events(GameEventType.GotWeapon);
        Until(play, () => seen.Count > 0, 15f);
        Assert.Equal("GotWeapon Spread", seen[0]);
        Assert.Equal("Spread", WeaponMgr.Inst.Primary.name);
        play.NoExceptions();
    }

    [Fact]
    public void RampsAndTrainsThrowJackUpWallsHurtHimAndStasisFreezesHim()
    {
        var play = new Play("Collectibles").Seconds(30f);
        var seen = Events(GameEventType.HitRamp, GameEventType.HitTrain, GameEventType.GotDamaged, GameEventType.GotHitByStasis);
        float highest = 0f;
        Until(play, () =>
        {
            // The highest distance above the ground is sampled every step, so the asserted range
            // of 5 to 8.8 covers the peak of the throws up the wall.
            highest = Mathf.Max(highest, Jack.Inst.ParametricTransform.GetDistanceAboveGround());
            return seen.Contains("HitTrain");
        }, 15f);
        Assert.Equal(new[] { "HitRamp", "HitRamp", "HitRamp", "GotDamaged", "HitTrain" }, seen);
        Assert.InRange(highest, 5f, 8.8f);
        float energy = HudUI.Inst.QueryEnergy();
        // The sixth event must be a second GotDamaged, caused by the train, which lowers both
        // energy and speed below idleSpeed.
        Until(play, () => seen.Count == 6, 4f);
        Assert.Equal("GotDamaged", seen[5]);
        Assert.True(HudUI.Inst.QueryEnergy() < energy && Jack.Inst.speed < Jack.Inst.idleSpeed);
        Until(play, () => Jack.Inst.stasisEffect.active, 4f);
        Assert.True(Jack.Inst.currentStasisSpeedMultiplier < 0.1f);
        Until(play, () => !Jack.Inst.stasisEffect.active, 5f);
        // Once stasis ends Jack must be back on the ground, within two decimal places.
        Assert.Equal(0f, Jack.Inst.ParametricTransform.GetDistanceAboveGround(), 2);
        play.NoExceptions();
    }

    [Fact]
    public void EachLevelEventHasItsEffect()
    {
        var play = new Play("Collectibles").Seconds(40f);
        var seen = Events(GameEventType.Achievement);
        var effects = new HashSet<string>();
        float gameTime = 0f;
        Until(play, () =>
        {
            Jack jack = Jack.Inst;
            // Every probe runs each 0.1 s step, and the set keeps each effect once however often
            // it is seen. The clock effect is a step in GamePlay where gameTime did not move. The
            // loop stops once Jack's u passes 1900.
            if (jack.GetComponentInChildren<CameraFX>().transform.localPosition.y == 2f)
                effects.Add("camera");
            if (jack.extraGravity.anyOn && jack.extraGravity.parametricForce.v == 4f)
                effects.Add("gravity");
            if (jack.gridCount == 4 && Mathf.Abs(jack.v - 0.125f) < 0.01f)
                effects.Add("lane");
            if (SceneMgr.Inst.primarySpline.Radius == 6f && jack.spline.GetRadiusAt(jack.u) > 5.9f)
                effects.Add("tube");
            if (HudUI.Inst.gameTime == gameTime && GameFlowMgr.Inst.GetStatus() == GameFlowMgr.Status.GamePlay)
                effects.Add("clock");
            gameTime = HudUI.Inst.gameTime;
            return jack.u > 1900f;
        }, 25f);
        Assert.Equal(new[] { "Achievement Collectibles" }, seen);
        Assert.Equal(new[] { "camera", "clock", "gravity", "lane", "tube" }, new SortedSet<string>(effects));
        // After the events, gravity, lane count and tube radius must be back (radius 4.4). The
        // bonus mech must be disabled with MechSuit as the secondary weapon.
        Assert.False(Jack.Inst.extraGravity.anyOn);
        Assert.Equal(1, Jack.Inst.gridCount);
        Assert.Equal(4.4f, SceneMgr.Inst.primarySpline.Radius);
        Assert.True(WeaponMgr.Inst.disableBonusMech);
        Assert.Equal("MechSuit", WeaponMgr.Inst.Secondary.name);
        Assert.Contains("sfx JackYeah", play.log.ToString());
        play.NoExceptions();
    }

    [Fact]
    public void MoversAndTubeGeometryFollowTheTube()
    {
        var play = new Play("Level1").Seconds(5f);
        float v = Jack.Inst.v;
        // Each mover is spawned 30 ahead of Jack on his v, so one second later all have been
        // updated while still in front of him.
        var floor = play.Spawn<UVFloor>("UVFloor", 30f, v);
        var ring = play.Spawn<Ring>("Ring", 30f, v);
        var spinner = play.Spawn<SpinningParametricTransform>("SpinningParametricTransform", 30f, v);
        var shipmate = play.Spawn<ParametricTransform>("Shipmate", 30f, v);
        var decoration = play.Spawn<PauseDecoration>("PauseDecoration", 30f, v);
        float shipmateU = shipmate.u, decorationU = decoration.u;
        play.Seconds(1f);
        Assert.Equal(16 * 16, floor.GetComponent<MeshFilter>().sharedMesh.vertices.Length);
        Assert.Equal(2 * 64, ring.GetComponent<MeshFilter>().sharedMesh.vertices.Length);
        Assert.NotEqual(v, spinner.v, 3);
        // In one second the shipmate must move 9 to 15 along u, while the pause decoration moves
        // back by exactly 1.
        Assert.InRange(shipmate.u - shipmateU, 9f, 15f);
        Assert.Equal(-1f, decoration.u - decorationU, 2);
        // The floor taken again from the pool by a bar that only turns its texture to a mask is
        // retiled.
        Vector2[] stretched = floor.GetComponent<MeshFilter>().sharedMesh.uv;
        SpawnMgr.Inst.Unspawn(floor);
        // The custom field is set through reflection on UVFloor.textureType. Assert.Same proves
        // the spawn reused the unspawned pooled floor rather than making a new one.
        var mask = new Dictionary<FieldInfo, object> { { typeof(UVFloor).GetField("textureType"), UVFloor.TextureType.Mask } };
        var prefab = play.host.scenes.prefabs["UVFloor"].GetComponent<UVFloor>();
        Assert.Same(floor, SpawnMgr.Inst.Spawn(prefab, Jack.Inst.spline, floor.coords, 10f, 0.2f, customFields: mask));
        Assert.NotEqual(stretched, floor.GetComponent<MeshFilter>().sharedMesh.uv);
        play.NoExceptions();
    }

    [Fact]
    public void ACheckpointIsRecordedAndAFailedRunRestartsThere()
    {
        // The finally block resets the static checkpoint even when an assert fails, so other tests
        // do not start from it.
        try
        {
            var play = new Play("Collectibles").Seconds(55f);
            Until(play, () => GameFlowMgr.Checkpoint == 1, 15f);
            int z = HudUI.Inst.collectedZCount;
            Assert.Equal(z, GameFlowMgr.Checkpoint_zCount);
            play.Seconds(1f);
            // Losing the whole energy ends the run as failed. Play must then go back to Intro with
            // Jack near the checkpoint, and the token count must be restored to the one recorded
            // there.
            HudUI.Inst.LoseEnergy(1f);
            play.Seconds(2f);
            Assert.Contains("GameFlow: EndGame failed", play.log.ToString());
            Assert.Equal(GameFlowMgr.Status.Intro, GameFlowMgr.Inst.GetStatus());
            // 0.52 × 4000 = 2080, so Jack's u must fall between 2075 and 2120.
            Assert.InRange(Jack.Inst.u, 0.52f * 4000f - 5f, 0.52f * 4000f + 40f);
            Assert.Equal(z, HudUI.Inst.collectedZCount);
            play.NoExceptions();
        }
        finally
        {
            GameFlowMgr.Checkpoint = 0;
        }
    }

    [Fact]
    public void LoopsPauseTheStreamUntilTheirTimeoutOrUnpauseEvent()
    {
        var play = new Play("Collectibles").Seconds(60f);
        var seen = Events(GameEventType.EnteredLoop, GameEventType.ExitedLoop);
        Until(play, () => SceneMgr.Inst.StreamsPaused, 10f);
        // While the streams are paused, logicalStreamU must not move. The first pause lasts about
        // 3 s, and Jack keeps taking tokens during it, more than 3.
        float logicalU = SceneMgr.Inst.logicalStreamU, time = UpdateMgr.Inst.time;
        int z = HudUI.Inst.collectedZCount;
        play.Seconds(2.5f);
        Assert.Equal(logicalU, SceneMgr.Inst.logicalStreamU);
        Until(play, () => !SceneMgr.Inst.StreamsPaused, 1f);
        Assert.InRange(UpdateMgr.Inst.time - time, 2.9f, 3.2f);
        Assert.True(HudUI.Inst.collectedZCount > z + 3);
        // A second pause follows and also ends within 15 s. Only one ExitedLoop is recorded, so
        // the second loop ends without raising that event.
        Until(play, () => SceneMgr.Inst.StreamsPaused, 5f);
        Until(play, () => !SceneMgr.Inst.StreamsPaused, 15f);
        Assert.Equal(new[] { "EnteredLoop", "ExitedLoop", "EnteredLoop" }, seen);
        play.NoExceptions();
    }
}

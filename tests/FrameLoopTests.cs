/*
 * Each test loads a level scene, spawns plain MovingParametricTransforms as subjects and checks
 * one rule of the frame loop by reading manager state between short runs. Movement and slow motion
 * are measured on UpdateMgr's clocks, sequences on a counter kept outside the coroutine, and
 * contacts on a callback count. The last two tests call the event manager and ChainOfCommand
 * directly.
 */
using System.Collections;
using Example;
using UnityEngine;
using Xunit;

/// <summary>
/// The frame loop's rules, in a level scene: movers on preCollisionUpdate, sequences and their
/// owners, collision contacts, slow motion, game events and the chain of command.
/// </summary>
public class FrameLoopTests
{
    [Fact]
    public void MoverAdvancesOnTheScaledClock()
    {
        var play = new Play("Level1").Seconds(0.5f);
        var mover = play.Spawn<MovingParametricTransform>("MovingParametricTransform", 30f);
        mover.speed = new Vector3(0f, 0f, 3f);
        float u = mover.u, time = UpdateMgr.Inst.time;
        play.Seconds(1f);
        // Distance is compared with UpdateMgr's own clock, not the host's second, so a speed of 3
        // over 1 s of game time gives exactly 3.
        Assert.Equal(3f * (UpdateMgr.Inst.time - time), mover.u - u, 3);
        Assert.True(mover.u > u);
    }

    /// <summary>
    /// An array box stands in for a ref parameter, which iterators cannot take; the count goes up
    /// once per step and never ends.
    /// </summary>
    static IEnumerator Count(int[] counter)
    {
        while (true)
        {
            counter[0]++;
            yield return null;
        }
    }

    [Fact]
    public void SequenceStartsNextUpdateAndStopsWhenItsOwnerSleeps()
    {
        var play = new Play("Level1").Seconds(0.5f);
        var owner = play.Spawn<MovingParametricTransform>("MovingParametricTransform", 30f);
        var counter = new int[1];
        UpdateMgr.Inst.StartSequence(owner, Count(counter), SequenceType.Normal, false);
        // Nothing runs inside StartSequence itself; the first step waits for the next update.
        Assert.Equal(0, counter[0]);
        play.Seconds(0.2f);
        int running = counter[0];
        Assert.True(running > 0);
        SpawnMgr.Inst.Unspawn(owner);
        play.Seconds(0.2f);
        // With its owner unspawned the sequence takes no more steps.
        Assert.Equal(running, counter[0]);
    }

    [Fact]
    public void ContactCallsBackOnceUntilReregistered()
    {
        var play = new Play("Level1").Seconds(0.5f);
        var a = play.Spawn<MovingParametricTransform>("MovingParametricTransform", 30f);
        var b = play.Spawn<MovingParametricTransform>("MovingParametricTransform", 30f);
        a.speed = b.speed = Vector3.zero;
        var bodyA = a.gameObject.AddComponent<CollisionBody>();
        var bodyB = b.gameObject.AddComponent<CollisionBody>();
        bodyA.layer = CollisionLayer.Player;
        // A Player body and a PlayerTrigger body at the same place with unit extents overlap the
        // whole time.
        bodyB.layer = CollisionLayer.PlayerTrigger;
        bodyA.extent = bodyB.extent = Vector3.one;
        int hits = 0;
        CollisionBody.SetupCallbacks(b, (other, self) => { Assert.Same(bodyA, other); Assert.Same(bodyB, self); hits++; });
        play.Seconds(0.5f);
        // The overlap lasts the whole half second, yet the callback comes once.
        Assert.Equal(1, hits);
        CollisionManager.Inst.ReregisterBody(bodyB);
        play.Seconds(0.5f);
        // Reregistering lets the same contact call back once more; the bodies still intersect.
        Assert.Equal(2, hits);
        Assert.True(bodyB.IsIntersectingSomething());
    }

    [Fact]
    public void SlowMotionScalesTheGameClockOnly()
    {
        var play = new Play("Level1").Seconds(0.5f);
        UpdateMgr.Inst.Slomo(0.1f, 1f, 0.9999995f, false);
        play.Seconds(0.1f);
        Assert.Equal(Host.FrameTime, UpdateMgr.Inst.unscaledDeltaTime, 4);
        // Slow motion shrinks only the scaled frame time, to a tenth here; the unscaled one stays
        // the host's frame time.
        Assert.Equal(0.1f * Host.FrameTime, UpdateMgr.Inst.deltaTime, 4);
        play.Seconds(3f);
        // Three seconds later the effect has worn off.
        Assert.Equal(Host.FrameTime, UpdateMgr.Inst.deltaTime, 4);
    }

    [Fact]
    public void EventsReachListenersOfTheirTypeAndData()
    {
        new Play("Level1").Seconds(0.1f);
        string heard = "";
        // The data filter means only MovedSideways events carrying "left" reach this listener.
        GameEventMgr.Inst.ListenForEvent(GameEventType.MovedSideways, (sender, type, data) => heard += data + ";", "left");
        GameEventMgr.Inst.TriggerEvent(null, GameEventType.MovedSideways, "right");
        GameEventMgr.Inst.TriggerEvent(null, GameEventType.MovedSideways, "left");
        GameEventMgr.Inst.TriggerEvent(null, GameEventType.DidBarrelRoll, "left");
        Assert.Equal("left;", heard);
    }

    [Fact]
    public void ChainOfCommandAsksTheHighestPriorityFirstUntilOneTakesIt()
    {
        var chain = new ChainOfCommand();
        string asked = "";
        chain.Subscribe(t => { asked += "low;"; return true; }, 1);
        chain.Subscribe(t => { asked += "high;"; return false; }, 5);
        chain.Subscribe(t => { asked += "mid;"; return true; }, 3);
        Assert.True(chain.Fire(null));
        // Priority 5 is asked first and declines, 3 takes it and stops the chain, so 1 is never
        // asked.
        Assert.Equal("high;mid;", asked);
    }
}

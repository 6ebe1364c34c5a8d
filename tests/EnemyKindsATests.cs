/*
 * Drives the EnemiesA level through the Play helper, hurting enemies by spawning Blaster bullets
 * next to them. Each kind's behaviour is checked through its state, HP, the enemy shots spawned
 * near it, sound lines counted in the log, and KilledEnemy or GotWeapon events. Reach is how most
 * tests get to a kind: it keeps playing and shoots every other enemy met, so a test relies on the
 * level's order of kinds. Shots, Events and EnemyTests.Watch all hook singletons for the rest of
 * the play and fill lists as it runs. A log length taken before a kill lets EnemyTests.Spawns
 * count only drops spawned after that point.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The kinds of the EnemiesA level, each reached with the ones before it shot down: the angler's
/// opening and path shots, the jelly's and vulture's leaving, the dragons' volleys and death, the
/// screeching flock's intro and dives, the weapon barrel's fly-by and pulled drop.
/// </summary>
public class EnemyKindsATests
{
    /// <summary>
    /// Plays on until a T is alive, shooting any other enemy met on the way.
    /// </summary>
    static T Reach<T>(Play play, List<Enemy> seen) where T : Enemy
    {
        // The 240 s guard fails the test if the kind never turns up. The ToList snapshot is needed
        // because Hit advances the play, which can add to seen mid-loop. Groups themselves are not
        // shot.
        while (!seen.OfType<T>().Any(e => e.IsAlive))
        {
            Assert.True(play.host.Time < 240f);
            foreach (Enemy other in seen.Where(e => e.IsAlive && !(e is EnemyGroup)).ToList())
                Hit(play, other);
            play.Seconds(0.5f);
        }
        return seen.OfType<T>().First(e => e.IsAlive);
    }

    static void Until(Play play, Func<bool> done, float seconds)
    {
        // Advances one frame (1/30 s) at a time, checking done before each frame. The assert fails
        // once host time reaches the deadline with done still false.
        for (float end = play.host.Time + seconds; !done(); play.Seconds(1f / 30f))
            Assert.True(play.host.Time < end);
    }

    /// <summary>
    /// A blaster shot spawned just behind the enemy, at its height.
    /// </summary>
    static void Hit(Play play, Enemy enemy)
    {
        var shot = play.host.scenes.prefabs["Blaster"].GetComponent<MovingBullet>();
        // The bullet starts one unit behind in u, at the enemy's v and r. Two frames are then
        // played so the hit can land before the caller checks HP or sounds.
        SpawnMgr.Inst.SpawnObject(shot, enemy.spline, new ParametricCoords(enemy.u - 1f, enemy.v, enemy.r));
        play.Seconds(2f / 30f);
    }

    /// <summary>
    /// Each enemy shot as it spawns, with the time, the given enemy nearest its start (the one
    /// whose gun it left), where that enemy was then and whether it was attacking.
    /// </summary>
    static List<(float time, ParametricCoords shot, Enemy by, ParametricCoords at, bool attacking)> Shots(Play play, params Enemy[] shooters)
    {
        var shots = new List<(float, ParametricCoords, Enemy, ParametricCoords, bool)>();
        SpawnMgr.Inst.onWillSpawn += item =>
        {
            // Picks the living shooter with the lowest score, where the score is |u − 1 − shot u|
            // + 30 × |wrapped v difference|. Because v is weighted 30 times over u, a shot at u
            // 99, v 0.2 goes to a shooter at u 100, v 0.2, with score 0. The handler is never
            // removed, so every later call adds another one that keeps filling its own list.
            Enemy by = shooters.Where(e => e.IsAlive).OrderBy(e => Mathf.Abs(e.u - 1f - item.u) + Mathf.Abs(MathUtil.DiffWrappedPlusMinusHalf(e.v, item.v)) * 30f).FirstOrDefault();
            if (item.name == "EnemyShot(Clone)" && by != null)
                shots.Add((play.host.Time, item.coords, by, by.coords, by.CurrentState == Enemy.State.Attack));
        };
        return shots;
    }

    /// <summary>
    /// Hits that clanked off (their sound), so far.
    /// </summary>
    static int Clanks(Play play)
    {
        // Split gives one more piece than there are matches. A log holding "] sfx Hit" twice
        // splits into 3 pieces, giving 2.
        return play.log.ToString().Split("] sfx Hit").Length - 1;
    }

    static List<string> Events(GameEventType type)
    {
        var names = new List<string>();
        // Records only each event's data, which for these types is the name compared in the
        // asserts.
        GameEventMgr.Inst.ListenForEvent(type, (s, t, name) => names.Add(name));
        return names;
    }

    static void FromItsGun(ParametricCoords shot, ParametricCoords at)
    {
        // A shot counts as from the gun when it spawned 0.9 to 1.1 behind the shooter in u, within
        // 0.01 of its v after wrapping.
        Assert.InRange(shot.u - at.u, -1.1f, -0.9f);
        Assert.InRange(MathUtil.DiffWrappedPlusMinusHalf(shot.v, at.v), -0.01f, 0.01f);
    }

    [Fact]
    public void TheAnglerClanksUntilItOpensThenShootsAlongItsSwoopAndDiesWithScoreAndItsDrop()
    {
        var play = new Play("EnemiesA");
        var seen = EnemyTests.Watch<Enemy>();
        var angler = Reach<AngryAngler>(play, seen);
        var killed = Events(GameEventType.KilledEnemy);
        var shots = Shots(play, angler);
        Hit(play, angler);
        // The first hit, made while the shield is up, clanks and leaves HP full. After the shield
        // goes, each hit takes a third, so three unshielded hits in all kill it.
        Assert.Equal(1, Clanks(play));
        Assert.Equal(1f, angler.GetDisplayHP());
        Until(play, () => !angler.shield.gameObject.activeSelf, 3f);
        Hit(play, angler);
        Assert.Equal(2f / 3f, angler.GetDisplayHP(), 3);
        Until(play, () => angler.CurrentState == Enemy.State.Attack, 6f);
        play.Seconds(2f);
        Assert.True(shots.Count >= 2);
        shots.ForEach(s => FromItsGun(s.shot, s.at));
        int from = play.log.ToString().Length;
        Hit(play, angler);
        Hit(play, angler);
        Assert.False(angler.IsAlive);
        Assert.Equal(new[] { "AngryAngler" }, killed);
        Assert.Equal(150, HudUI.Inst.extraScore);
        // The token must drop at the angler's own u, written as Example.Host.F formats it, and
        // only once after the log offset.
        Assert.Equal(1, EnemyTests.Spawns(play, "ZCollectible(Clone) u=" + Example.Host.F(angler.u), from));
        play.NoExceptions();
    }

    [Fact]
    public void TheJellyLeavesAfterFiveSecondsWithoutFiringAndTheVultureAfterTenHavingFiredAlongItsSwoops()
    {
        var play = new Play("EnemiesA");
        var seen = EnemyTests.Watch<Enemy>();
        var killed = Events(GameEventType.KilledEnemy);
        // Left alone, the first jelly's first attack comes after five seconds.
        Until(play, () => seen.OfType<Jelly>().Any(), 30f);
        var jelly = seen.OfType<Jelly>().First();
        var shots = Shots(play, jelly);
        float born = play.host.Time;
        bool onExit = false;
        Until(play, () => { onExit |= jelly.currentAttackPattern != null && jelly.currentAttackPattern.name == "exit"; return !jelly.IsAlive; }, 25f);
        // Its attack after five seconds follows its exit path, which takes over three.
        Assert.True(onExit && play.host.Time - born > 8f);
        Assert.Empty(shots);
        Assert.DoesNotContain("Jelly", killed);
        var vulture = Reach<Vulture>(play, seen);
        shots = Shots(play, vulture);
        born = play.host.Time;
        Until(play, () => !vulture.IsAlive, 30f);
        // The vulture must stay more than 13 s, and every shot it fires must come from its gun.
        Assert.True(play.host.Time - born > 13f);
        Assert.NotEmpty(shots);
        shots.ForEach(s => FromItsGun(s.shot, s.at));
        Assert.DoesNotContain("Vulture", killed);
        play.NoExceptions();
    }

    [Fact]
    public void TheDragonsFireOnEachBobPeakTheBigOneThreeAbreastAndItDiesInSlowMotionDroppingItsPrize()
    {
        var play = new Play("EnemiesA");
        var seen = EnemyTests.Watch<Enemy>();
        var dragon = Reach<BeardedDragon>(play, seen);
        var shots = Shots(play, dragon);
        play.Seconds(2f);
        // Its bob's volleys, apart from those of any attack begun meanwhile.
        var volleys = shots.Where(s => !s.attacking).GroupBy(s => s.time).ToList();
        Assert.True(volleys.Count >= 2);
        Assert.All(volleys, v => Assert.Equal(3, v.Select(s => s.shot.v).Distinct().Count()));
        Assert.InRange(volleys[1].Key - volleys[0].Key, 0.8f, 1f);
        // Ordering a volley by v makes ElementAt(1) the middle shot, which alone must leave the
        // gun; the other two sit either side of it.
        Assert.All(volleys, v => FromItsGun(v.OrderBy(s => s.shot.v).ElementAt(1).shot, v.First().at));
        // Its attack path stays on the side where it began.
        Until(play, () => dragon.currentAttackPattern != null, 10f);
        Assert.False(dragon.currentAttackPattern.lockVToJack);
        int from = play.log.ToString().Length;
        Until(play, () => { Hit(play, dragon); return !dragon.IsAlive; }, 5f);
        // Slow motion on the death is seen as deltaTime below half the unscaled capped one.
        Assert.True(UpdateMgr.Inst.deltaTime < 0.5f * UpdateMgr.Inst.unscaledCappedDeltaTime);
        string at = "(Clone) u=" + Example.Host.F(dragon.u);
        Assert.Equal(1, EnemyTests.Spawns(play, "BombDrop" + at, from));
        Assert.Equal(1, EnemyTests.Spawns(play, "ZCollectible" + at, from));

        var mini = Reach<BeardedDragonMini>(play, seen);
        shots = Shots(play, mini);
        play.Seconds(2f);
        Assert.True(shots.Count >= 2);
        // A distinct time for every shot means the mini fires single shots, never volleys.
        Assert.Equal(shots.Count, shots.Select(s => s.time).Distinct().Count());
        shots.ForEach(s => FromItsGun(s.shot, s.at));
        play.NoExceptions();
    }

    [Fact]
    public void TheFlockFliesInThenItsBirdsDiveInTurnFacingTheirWayFiringSpreadsAndTheLastDeathDrops()
    {
        var play = new Play("EnemiesA");
        var seen = EnemyTests.Watch<Enemy>();
        var flock = Reach<VultureScreechersGroup>(play, seen);
        Assert.Equal(Enemy.State.CustomIntro, flock.CurrentState);
        play.Seconds(0.5f);
        // The birds are taken from the group's children after half a second, once the group has
        // them.
        var birds = flock.children.Select(c => c.instance).ToArray();
        int clanks = Clanks(play);
        Hit(play, birds[0]);
        // A hit during the intro adds exactly one clank and leaves the bird at full HP. Once the
        // intro ends, a hit takes a third.
        Assert.Equal(clanks + 1, Clanks(play));
        Assert.Equal(1f, birds[0].GetDisplayHP());
        Until(play, () => flock.CurrentState != Enemy.State.CustomIntro, 6f);
        Hit(play, birds[0]);
        Assert.Equal(2f / 3f, birds[0].GetDisplayHP(), 3);

        var shots = Shots(play, birds);
        var dived = new Dictionary<string, float>();
        bool turned = false;
        Until(play, () =>
        {
            foreach (var child in flock.children.Where(c => c.instance.CurrentState == Enemy.State.Attack))
            {
                dived.TryAdd(child.name, play.host.Time);
                // TryAdd keeps each child's first Attack time. A rotor forward whose z falls below
                // 0.85 means the bird has turned more than about 32° off straight ahead.
                turned |= (child.instance.GetComponent<DirectionFX>().rotor.localRotation * Vector3.forward).z < 0.85f;
            }
            return dived.Count == 3;
        }, 10f);
        Assert.Equal(new[] { "back", "right", "left" }, dived.OrderBy(d => d.Value).Select(d => d.Key));
        Assert.InRange(dived["left"] - dived["back"], 0.9f, 1.2f);
        Assert.True(turned);
        play.Seconds(0.6f);
        // Each bird's first spread: five shots three frames apart from where its gun was.
        foreach (Enemy bird in birds)
        {
            // The five shots of a spread share one u, so grouping by u gathers them. Each bird's
            // first spread is the first group whose first shot is attributed to it. Four gaps of
            // three frames at 1/30 s give 0.4 s from first to last shot.
            var spread = shots.GroupBy(s => s.shot.u).First(g => g.First().by == bird).ToList();
            Assert.Equal(5, spread.Count);
            Assert.InRange(spread[4].time - spread[0].time, 0.39f, 0.41f);
            FromItsGun(spread[0].shot, spread[0].at);
        }

        var killed = Events(GameEventType.KilledEnemy);
        int from = play.log.ToString().Length;
        foreach (Enemy bird in birds)
            Until(play, () => { Hit(play, bird); return !bird.IsAlive; }, 2f);
        // Each bird dies, and then the group itself reports its death. One bomb drop follows the
        // last death.
        Assert.Equal(new[] { "VultureScreechers", "VultureScreechers", "VultureScreechers", "VultureScreechersGroup" }, killed);
        Assert.Equal(1, EnemyTests.Spawns(play, "BombDrop", from));
        play.NoExceptions();
    }

    [Fact]
    public void TheWeaponBarrelFliesByAndTheWeaponItDropsIsPulledToJackOrItLeavesUnshot()
    {
        var play = new Play("EnemiesA");
        var seen = EnemyTests.Watch<Enemy>();
        var barrel = Reach<weaponBarrel>(play, seen);
        var killed = Events(GameEventType.KilledEnemy);
        var got = Events(GameEventType.GotWeapon);
        Assert.Equal(Enemy.State.CustomIntro, barrel.CurrentState);
        // Waits until the barrel is more than 5 ahead of Jack in u before the first hit, which
        // takes a third of its HP.
        Until(play, () => barrel.GetUDistFromJack() > 5f, 3f);
        Hit(play, barrel);
        Assert.Equal(2f / 3f, barrel.GetDisplayHP(), 3);
        // Off to one side, out of Jack's way, a bomb brings it down.
        Until(play, () => Mathf.Abs(barrel.GetVDistFromJack()) > 0.15f, 4f);
        float v = Jack.Inst.v;
        int from = play.log.ToString().Length;
        // B is pressed at once and released 0.1 s later. The kill, the Spread drop and GotWeapon
        // must all follow, with Jack's v unchanged because the drop is pulled to him.
        play.Seconds(2.5f, "0 press B\n0.1 release B");
        Assert.Equal(new[] { "weaponBarrel" }, killed);
        Assert.Equal(1, EnemyTests.Spawns(play, "SpreadDrop", from));
        Assert.Equal(new[] { "Spread" }, got);
        Assert.Equal(v, Jack.Inst.v);

        barrel = Reach<weaponBarrel>(play, seen);
        // The second barrel is left unshot and must leave within 8 s, adding neither a kill nor a
        // weapon.
        Until(play, () => !barrel.IsAlive, 8f);
        Assert.Single(killed);
        Assert.Single(got);
        play.NoExceptions();
    }
}

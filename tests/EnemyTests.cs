using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The enemies of the Enemies level: spawned enemies taking their rows, attacking along their
/// paths and hurting Jack, hits that clank, flash and kill with score and drops, the stationary
/// turrets; then the roll and stasis rules under them.
/// </summary>
public class EnemyTests
{
    internal static List<T> Watch<T>() where T : ParametricTransform
    {
        var seen = new List<T>();
        SpawnMgr.Inst.onWillSpawn += item =>
        {
            if (item is T && !seen.Contains((T)item))
                seen.Add((T)item);
        };
        return seen;
    }

    /// <summary>
    /// The spawn lines starting with text printed since the given length of the log.
    /// </summary>
    internal static int Spawns(Play play, string text, int from = 0)
    {
        return play.log.ToString().Substring(from).Split("] spawn " + text).Length - 1;
    }

    [Fact]
    public void SpawnedEnemiesTakeTheirRowsThenAttackAlongTheirPathsAndHurtJack()
    {
        var play = new Play("Enemies").Seconds(1f);
        var galaxianoids = Watch<Galaxianoid>();
        var groups = Watch<GalaxianoidGroup>();
        play.Seconds(11.5f);
        Assert.Equal(4, galaxianoids.Count(g => g.IsAlive));
        // The lone one came last and takes the nearest row; the group's row is a depth further.
        float lone = galaxianoids.Last().GetUDistFromJack();
        Assert.InRange(lone, 10f, 12f);
        Assert.InRange(groups.Single().GetUDistFromJack() - lone, 1.5f, 2.5f);
        float closest = float.MaxValue;
        while (play.host.Time < 19f)
        {
            play.Seconds(0.1f);
            foreach (Galaxianoid g in galaxianoids.Where(g => g.IsAlive && g.CurrentState == Enemy.State.Attack))
                closest = Mathf.Min(closest, g.GetUDistFromJack());
        }
        // The swoop comes 7 nearer than the row.
        Assert.InRange(closest, 2f, 6f);
        Assert.True(HudUI.Inst.QueryEnergy() < 1f);
        // A group put away with its members still out takes them along; none counts as killed.
        var killed = new List<string>();
        GameEventMgr.Inst.ListenForEvent(GameEventType.KilledEnemy, (s, t, name) => killed.Add(name));
        var members = groups.Single().children.Select(c => c.instance).Where(m => m != null).ToList();
        Assert.True(members.Count > 1);
        SpawnMgr.Inst.Unspawn(groups.Single());
        Assert.Empty(killed);
        Assert.DoesNotContain(members, m => m.IsAlive);
        play.NoExceptions();
    }

    [Fact]
    public void HitsClankUntilTheEnemyOpensThenFlashAndKillWithScoreAndDrops()
    {
        var play = new Play("Enemies").Seconds(1f);
        var galaxianoids = Watch<Galaxianoid>();
        var killed = new List<string>();
        play.Seconds(12.5f);
        GameEventMgr.Inst.ListenForEvent(GameEventType.KilledEnemy, (s, t, name) => killed.Add(name));
        var regular = galaxianoids.ToDictionary(g => g, g => g.GetComponentInChildren<MeshRenderer>().sharedMaterial);
        // The laser picked up last fires at once; the enemies have not opened yet.
        play.Seconds(1.5f, "0 press Space\n0.1 release Space");
        Assert.All(galaxianoids, g => Assert.Equal(1f, g.GetDisplayHP()));
        Assert.Equal(0, HudUI.Inst.extraScore);
        bool flashed = false;
        play.Seconds(0.1f, "0 press Space\n0.05 release Space");
        for (int i = 0; i < 20; i++)
        {
            play.Seconds(1f / 30f);
            flashed |= galaxianoids.Any(g => g.IsAlive && g.GetComponentInChildren<MeshRenderer>().sharedMaterial != regular[g]);
        }
        int laserHits = galaxianoids.Sum(g => (int)Mathf.Round((1f - g.GetDisplayHP()) * 3f));
        Assert.True(flashed && laserHits > 0);
        // The bomb (selected and thrown by its key) sweeps the tube and kills them all.
        play.Seconds(3f, "0 press Alpha4\n0.1 release Alpha4");
        Assert.DoesNotContain(galaxianoids, g => g.IsAlive);
        Assert.Equal(4, killed.Count(name => name == "Galaxianoid"));
        Assert.Single(killed, "GalaxianoidGroup");
        Assert.Equal(50 * (laserHits + 4), HudUI.Inst.extraScore);
        Assert.Equal(4, Spawns(play, "ZCollectible"));
        Assert.Equal(1, Spawns(play, "RocketsDrop"));
        play.NoExceptions();
    }

    [Fact]
    public void EnemyBulletsHurtJackUnlessHeRollsThroughThem()
    {
        var play = new Play("Level1").Seconds(5f);
        play.Spawn<MovingBullet>("EnemyShot", 0.5f, Jack.Inst.v);
        play.Seconds(0.5f);
        float energy = HudUI.Inst.QueryEnergy();
        Assert.True(energy < 1f);
        play.Seconds(3f);
        play.Seconds(0.2f, "0 press E\n0.1 release E");
        Assert.True(Jack.Inst.IsRolling);
        var shot = play.Spawn<MovingBullet>("EnemyShot", 0.5f, Jack.Inst.v);
        play.Seconds(0.1f);
        Assert.True(shot.IsAlive);
        play.Seconds(0.2f);
        Assert.Equal(energy, HudUI.Inst.QueryEnergy());
        play.NoExceptions();
    }

    [Fact]
    public void TheStationaryTurretsFireEverySecondAndEachHitDrops()
    {
        var play = new Play("Level1").Seconds(5f);
        var turret = play.Spawn<StationaryEnemy>("StationaryEnemy", 130f, Jack.Inst.v);
        play.Seconds(1f);
        int from = play.log.ToString().Length;
        play.Seconds(2f);
        Assert.Equal(6, Spawns(play, "EnemyShot", from));
        WeaponMgr.Inst.PickupWeapon(WeaponMgr.Slot.Primary, "Blaster", 10);
        play.Seconds(1.5f, "0 press Space\n0.1 release Space\n0.3 press Space\n0.4 release Space\n0.6 press Space\n0.7 release Space");
        Assert.False(turret.IsAlive);
        Assert.Equal(3, Spawns(play, "ZCollectible(Clone) u=" + Example.Host.F(turret.u)));
        play.NoExceptions();
    }

    [Fact]
    public void AStasisBombFreezesEnemiesWithoutHarmForEightSeconds()
    {
        var play = new Play("Enemies").Seconds(1f);
        var galaxianoids = Watch<Galaxianoid>();
        play.Seconds(8.5f);
        Assert.Equal("StasisBomb", WeaponMgr.Inst.Secondary.name);
        play.Seconds(3f, "0 press B\n0.1 release B");
        Assert.All(galaxianoids, g => Assert.True(g.IsFrozen));
        Assert.All(galaxianoids, g => Assert.Equal(1f, g.GetDisplayHP()));
        play.Seconds(8f);
        Assert.All(galaxianoids.Where(g => g.IsAlive), g => Assert.False(g.IsFrozen));
        play.NoExceptions();
    }
}

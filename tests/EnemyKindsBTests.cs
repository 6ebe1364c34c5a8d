/*
 * Drives the first level with a spawner placed ahead of Jack and checks each enemy kind by what it
 * leaves behind: the name of the attack path it flies, shot and laser spawns, KilledEnemy events
 * and dropped items. Each recorder (Killed, Drops, a shot hook on SpawnMgr's will-spawn callback)
 * must be set up before Bring, or the early spawns go unseen. Frames samples state every thirtieth
 * of a second, so brief states such as a hop or both twins attacking at once are caught. Pattern
 * reduces an enemy to the path it is attacking on, or null, and most asserts compare against that.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The regular enemy kinds of share B, each brought in by a spawner ahead of Jack in the first
/// level: the snake ring's dragon intro, the lone snakes, the snake line on its group path, the
/// laser enemies, the twins, the galaga formation, the bat swarm's revival and the mini squid's
/// activator.
/// </summary>
public class EnemyKindsBTests
{
    /// <summary>
    /// Places a spawner of the kind just ahead of Jack, as a level bar does, with its intro on.
    /// </summary>
    static void Bring(Play play, string kind)
    {
        // The spawner takes Jack's current v, so the enemy comes in on his line around the tube.
        var spawner = play.Spawn<EnemySpawner>("EnemySpawner", 15f, Jack.Inst.v);
        // The kind must name a prefab in the loaded scene's prefab table that carries an Enemy
        // component; that component is what the spawner brings in.
        spawner.enemyToSpawn = play.host.scenes.prefabs[kind].GetComponent<Enemy>();
        spawner.enemyIntro = true;
    }

    /// <summary>
    /// The returned list fills as events arrive, so a test reads it only after running frames; it
    /// holds the name each KilledEnemy event carries.
    /// </summary>
    static List<string> Killed()
    {
        var killed = new List<string>();
        GameEventMgr.Inst.ListenForEvent(GameEventType.KilledEnemy, (s, t, name) => killed.Add(name));
        return killed;
    }

    /// <summary>
    /// The items enemies drop from now on.
    /// </summary>
    static List<ParametricTransform> Drops()
    {
        var drops = new List<ParametricTransform>();
        var seen = new HashSet<Enemy>();
        // Each Enemy about to spawn gets the drop hook once: seen.Add returns false when the same
        // instance spawns again, so its drops are never counted twice.
        SpawnMgr.Inst.onWillSpawn += item =>
        {
            var enemy = item as Enemy;
            if (enemy != null && seen.Add(enemy))
                enemy.onDroppedItem += drops.Add;
        };
        return drops;
    }

    /// <summary>
    /// Runs frame by frame, calling look after each.
    /// </summary>
    static void Frames(Play play, float seconds, System.Action look)
    {
        // The frame count is seconds times 30, rounded: 6 s gives 180 frames and 12.5 s gives 375.
        for (int i = 0; i < (int)Mathf.Round(seconds * 30f); i++)
        {
            play.Seconds(1f / 30f);
            look();
        }
    }

    static void Bomb(Play play)
    {
        WeaponMgr.Inst.PickupWeapon(WeaponMgr.Slot.Secondary, "Bomb", 1);
        // One bomb goes into the secondary slot and B fires it at once; the three seconds let the
        // blast land and the kills and drops be recorded.
        play.Seconds(3f, "0 press B\n0.1 release B");
    }

    static string Pattern(Enemy enemy)
    {
        // Dead enemies, idle ones and enemies in Attack with no pattern all give null, so a
        // non-null result means flying a path right now.
        return enemy.IsAlive && enemy.CurrentState == Enemy.State.Attack && enemy.currentAttackPattern != null ? enemy.currentAttackPattern.name : null;
    }

    [Fact]
    public void TheSnakeRingSendsEachSnakeOnADragonPathThatFiresInItsSecondHalfThenAllLeave()
    {
        // The level runs five seconds before the spawner is placed, and each test below starts the
        // same way.
        var play = new Play("Level1").Seconds(5f);
        var snakes = EnemyTests.Watch<ChameleonSnake>();
        var killed = Killed();
        var drops = Drops();
        var shotsAt = new List<float>();
        // At every enemy shot this stores the furthest progress cur among the snakes now
        // attacking, so shotsAt shows how far along its path each shot was fired.
        SpawnMgr.Inst.onWillSpawn += item =>
        {
            if (item.name.StartsWith("EnemyShot"))
                shotsAt.Add(snakes.Where(s => Pattern(s) != null).Max(s => s.currentAttackPattern.cur));
        };
        Bring(play, "ChameleonSnakeGroup");
        var paths = new HashSet<string>();
        // Over 180 frames each snake's pattern is added, nulls included; the asserts filter them
        // out.
        Frames(play, 6f, () => snakes.ForEach(s => paths.Add(Pattern(s))));
        Assert.Equal(4, snakes.Count);
        // Exactly one non-null path name over the whole ring, beginning with "dragon", means all
        // four snakes flew the same path.
        Assert.StartsWith("dragon", Assert.Single(paths.Where(p => p != null)));
        // More than four shots, every one fired after the path's progress passed 0.5.
        Assert.True(shotsAt.Count > 4 && shotsAt.Min() > 0.5f);
        Assert.DoesNotContain(snakes, s => s.IsAlive);
        // None was shot down; the emptied ring counts as killed, under its own name, and drops.
        Assert.Equal(new[] { "ChameleonSnakeGroup" }, killed);
        // The single drop is the one the ring makes as a whole.
        Assert.Single(drops);
        play.NoExceptions();
    }

    [Fact]
    public void LoneSnakesHopInTheirRowAndFireOnTheirPathsThenDieWithTheirDrop()
    {
        // Each kind gets a fresh Play, so kills, drops and watched enemies never mix between the
        // two.
        foreach (string kind in new[] { "ChameleonSnake", "GalaxianoidSnake" })
        {
            var play = new Play("Level1").Seconds(5f);
            var killed = Killed();
            var drops = Drops();
            var snakes = EnemyTests.Watch<Enemy>();
            var shots = new List<Enemy.State>();
            SpawnMgr.Inst.onWillSpawn += item =>
            {
                if (item.name.StartsWith("EnemyShot"))
                    shots.Add(snakes[0].CurrentState);
            };
            Bring(play, kind);
            bool hopped = false;
            // A hop is counted only off the attack path and more than 0.75 above the floor, so
            // climbing during an attack does not count.
            Frames(play, 11f, () => hopped |= snakes.Count > 0 && snakes[0].CurrentState != Enemy.State.Attack && snakes[0].GetRDistFromFloor() > 0.75f);
            // Single also proves nothing else spawned an Enemy; the name is the prefab's name with
            // Unity's "(Clone)" suffix.
            Assert.Equal(kind + "(Clone)", snakes.Single().name);
            Assert.True(hopped);
            Assert.Contains(Enemy.State.Attack, shots);
            // Only the bomb kills the snake, so the one kill name and one drop come from it.
            Bomb(play);
            Assert.Equal(new[] { kind }, killed);
            Assert.Single(drops);
            play.NoExceptions();
        }
    }

    [Fact]
    public void TheSnakeLineDriftsThenFliesItsGroupPathInFormationWithTheSnakesHopping()
    {
        var play = new Play("Level1").Seconds(5f);
        var groups = EnemyTests.Watch<SimpleGroupAI>();
        var snakes = EnemyTests.Watch<GalaxianoidSnake>();
        bool hopped = false;
        Bring(play, "SimpleGroupAI");
        // Three seconds let the group come in; Single then fails if none or more than one
        // appeared.
        play.Seconds(3f);
        var group = groups.Single();
        // v holds the previous frame's v, drift sums the turning before the weave, worst is the
        // largest slot error and nearest the closest approach to Jack.
        float v = group.v, drift = 0f, worst = 0f, nearest = float.MaxValue;
        Frames(play, 8f, () =>
        {
            // Until the group is on "weave", the wrapped per-frame change in v is added to drift
            // and nothing else is sampled.
            if (Pattern(group) != "weave")
            {
                drift += Mathf.Abs(MathUtil.DiffWrappedPlusMinusHalf(group.v, v));
                v = group.v;
                return;
            }
            nearest = Mathf.Min(nearest, group.GetUDistFromJack());
            for (int i = 0; i < snakes.Count; i++)
                worst = Mathf.Max(worst, Mathf.Abs(snakes[i].u - group.u - 1.5f * i));
            hopped |= snakes.Any(s => s.GetRDistFromFloor() > 0.75f);
        });
        // Idle, the line turns round the tube; its path brings it 7 nearer with each snake near its slot.
        Assert.InRange(drift, 0.1f, 10f);
        // Nearest must land between 3 and 5 units from Jack.
        Assert.InRange(nearest, 3f, 5f);
        Assert.InRange(worst, 0f, 2f);
        Assert.True(hopped);
        play.NoExceptions();
    }

    [Fact]
    public void LaserEnemiesFireOnTheirPathsTheLoneOnePassingJackAndLeavingTheGroupsSendingTwoOrOne()
    {
        var play = new Play("Level1").Seconds(5f);
        var lone = EnemyTests.Watch<SingleEnemy>();
        var killed = Killed();
        // The log's length before the spawn lets Spawns count only the lasers logged from here on.
        int from = play.log.ToString().Length;
        Bring(play, "SingleEnemy");
        float behind = 0f, ahead = 0f;
        // behind and ahead start at 0, so the assert needs the lone enemy both more than 9 behind
        // Jack and more than 40 ahead of him while alive.
        Frames(play, 6f, () => lone.Where(e => e.IsAlive).ToList().ForEach(e =>
        {
            behind = Mathf.Min(behind, e.GetUDistFromJack());
            ahead = Mathf.Max(ahead, e.GetUDistFromJack());
        }));
        Assert.True(behind < -9f && ahead > 40f);
        Assert.True(EnemyTests.Spawns(play, "EnemyLaser", from) >= 4);
        // It ends dead while no kill was recorded, so it left the level rather than being shot
        // down.
        Assert.False(lone.Single().IsAlive);
        Assert.Empty(killed);
        play.NoExceptions();

        // attackers is how many members of that group may be on an attack path at once.
        foreach (var (group, attackers) in new[] { ("CasoGroup", 2), ("LaserGunnerGroup", 1) })
        {
            play = new Play("Level1").Seconds(5f);
            var members = EnemyTests.Watch<Enemy>();
            Bring(play, group);
            int most = 0, lasers = 0;
            // A laser counts only once some member has attacked; most is read by this hook as the
            // frames raise it.
            SpawnMgr.Inst.onWillSpawn += item => lasers += item.name.StartsWith("EnemyLaser") && most > 0 ? 1 : 0;
            // The EnemyGroup itself is an Enemy and so is watched too, which is why it is left out
            // of the count.
            Frames(play, 10f, () => most = Mathf.Max(most, members.Count(m => !(m is EnemyGroup) && Pattern(m) != null)));
            Assert.Equal(attackers, most);
            Assert.True(lasers >= 4);
            play.NoExceptions();
        }
    }

    [Fact]
    public void TwinsAttackOnTheirSidesAtOnceAndTandemTwinsComeInTogetherAheadOfJackFirst()
    {
        var play = new Play("Level1").Seconds(5f);
        var twins = EnemyTests.Watch<TandemTwinAI>();
        Bring(play, "Twin");
        bool together = false;
        // The watch list keeps spawn order: the first twin must be on "leftAttack" and the second
        // on "rightAttack" in the same frame.
        Frames(play, 12.5f, () => together |= twins.Count == 2 && Pattern(twins[0]) == "leftAttack" && Pattern(twins[1]) == "rightAttack");
        Assert.True(together);
        play.NoExceptions();

        play = new Play("Level1").Seconds(5f);
        twins = EnemyTests.Watch<TandemTwinAI>();
        var pairs = EnemyTests.Watch<TandemTwins>();
        int shots = 0;
        // Counts every enemy shot from the pair's spawn on, to prove silence until the intro.
        SpawnMgr.Inst.onWillSpawn += item => shots += item.name.StartsWith("EnemyShot") ? 1 : 0;
        Bring(play, "TandemTwins");
        float introAt = 0f;
        bool blinked = false;
        together = false;
        Frames(play, 14f, () =>
        {
            // introAt at 0 means not yet set; the first frame the pair's intro flag is off records
            // its distance from Jack.
            if (introAt == 0f && pairs.Count > 0 && !pairs[0].enemyIntro)
            {
                // Silent until the intro, which shows both twins as one some 20 ahead of Jack.
                Assert.Equal(0, shots);
                introAt = pairs[0].GetUDistFromJack();
            }
            // A twin blinks when any renderer beneath it is turned off in some frame.
            blinked |= twins.Any(t => t.GetComponentsInChildren<Renderer>().Any(r => !r.enabled));
            together |= twins.Count == 2 && Pattern(twins[0]) == "leftAttack" && Pattern(twins[1]) == "rightAttack";
        });
        // The intro must come 20 to 24 ahead of Jack.
        Assert.InRange(introAt, 20f, 24f);
        Assert.True(blinked && together && shots > 0);
        play.NoExceptions();
    }

    [Fact]
    public void TheGalagaBossesDiveLeftThenRightWithTheirEscortsAndWithoutThemTheRestGoOneByOne()
    {
        var play = new Play("Level1").Seconds(5f);
        var groups = EnemyTests.Watch<GalagaGroup>();
        var killed = Killed();
        var drops = Drops();
        Bring(play, "GalagaGroup");
        play.Seconds(3f);
        var galaga = groups.Single();
        // The first two children are taken as the bosses; the cast fails if either is not a
        // GalagaBoss.
        var bosses = new[] { (GalagaBoss)galaga.children[0].instance, (GalagaBoss)galaga.children[1].instance };
        // Told to attack as EnemyMgr does every few seconds, forced so the test need not wait for its row.
        galaga.Attack(string.Empty, true);
        float leftEnd = 0f, rightStart = 0f;
        bool escorted = false;
        Frames(play, 8.5f, () =>
        {
            // While the left boss dives, all its escorts must be attacking too and the right boss
            // must not be, so the two never dive together.
            if (Pattern(bosses[0]) == "Left")
            {
                escorted |= bosses[0].children.All(c => c.instance.CurrentState == Enemy.State.Attack);
                Assert.Null(Pattern(bosses[1]));
            }
            else if (escorted && leftEnd == 0f && bosses[0].CurrentState == Enemy.State.Idle)
                leftEnd = play.host.Time;
            if (rightStart == 0f && Pattern(bosses[1]) == "Right")
                rightStart = play.host.Time;
        });
        Assert.True(escorted);
        // The right dive starts one to one and a half seconds after the left boss comes back.
        Assert.InRange(rightStart - leftEnd, 1f, 1.5f);

        // With both bosses' escorts gone the bosses go too; the next attack sends the rest one by one.
        foreach (var boss in bosses)
            boss.children.ToList().ForEach(c => SpawnMgr.Inst.Unspawn(c.instance));
        // Unspawning the escorts kills both bosses, each recorded as GalagaBoss with its own drop.
        Assert.Equal(new[] { "GalagaBoss", "GalagaBoss" }, killed);
        Assert.Equal(2, drops.Count);
        // Half a second passes before the second attack is ordered.
        play.Seconds(0.5f);
        galaga.Attack(string.Empty, true);
        play.Seconds(1f);
        // Only the third child is on a path a second after the order; the fourth is still waiting
        // its turn.
        Assert.NotNull(Pattern(galaga.children[2].instance));
        Assert.Null(Pattern(galaga.children[3].instance));
        play.NoExceptions();
    }

    [Fact]
    public void TheMiniSquidActivatorMakesTheNextMiniSquidFightInFull()
    {
        var play = new Play("EnemiesB");
        // The flag is set by hand; within a second the activator in this scene must clear it.
        SquidMini.killedOnce = true;
        play.Seconds(1f);
        Assert.False(SquidMini.killedOnce);
        play.NoExceptions();
    }

    [Fact]
    public void TheBatSwarmRevivesItsDeadOnceFewAreLeftAndSendsOneBatAtATimeThatLeavesWhenOld()
    {
        var play = new Play("Level1").Seconds(5f);
        var bats = EnemyTests.Watch<Bat>();
        var killed = Killed();
        Bring(play, "BatGroup");
        play.Seconds(3f);
        // Removing two bats leaves few enough that the swarm brings them back; the same instances
        // are alive again half a second later.
        SpawnMgr.Inst.Unspawn(bats[0]);
        SpawnMgr.Inst.Unspawn(bats[1]);
        play.Seconds(0.5f);
        Assert.True(bats[0].IsAlive && bats[1].IsAlive);
        int most = 0;
        var paths = new HashSet<string>();
        Frames(play, 12f, () =>
        {
            // most is the largest number of bats attacking in any one frame, which must stay 1.
            most = Mathf.Max(most, bats.Count(b => Pattern(b) != null));
            bats.ForEach(b => paths.Add(Pattern(b)));
        });
        Assert.Equal(1, most);
        // Bats older than 7 seconds fly the exit path instead (and are gone at its end, unkilled).
        Assert.Contains("exit", paths);
        // No bat was killed, so those on the exit path left unkilled.
        Assert.Empty(killed);
        play.NoExceptions();
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using Xunit;

/// <summary>
/// The Scorpion's level: the foreshadow walking by, then the fight in its stages up to the death,
/// played as a player would, with no help between steps.
/// </summary>
public class BossScorpionTests
{
    // Rolls (Q, E) through the claw shots (the ram's charge keeps its forward gap, so it stops short
    // of Jack), a step aside (an arrow) off the line of each laser, and steering back onto the weak
    // points while they are exposed. The first round takes two rams, so the boss is gone and the toy
    // unlocked, but not yet popped, at 160 s: "key@press-release".
    const string Moves =
        "Q@21.06-21.16 E@25.06-25.16 Q@32.00-32.10 E@33.50-33.60 LeftArrow@46.93-47.30 " +
        "E@50.66-50.76 E@54.00-54.10 RightArrow@58.80-59.06 RightArrow@60.03-60.16 " +
        "LeftArrow@61.36-61.66 Q@61.56-61.66 RightArrow@64.60-64.97 E@67.93-68.03 E@71.23-71.33 " +
        "Q@74.46-74.56 E@77.36-77.46 Q@78.73-78.83 LeftArrow@80.03-80.53 E@81.27-81.37 " +
        "LeftArrow@85.33-85.66 Q@86.30-86.40 LeftArrow@88.70-89.20 E@89.20-89.30 " +
        "LeftArrow@94.43-94.76 Q@95.50-95.60 RightArrow@95.63-96.13 Q@96.67-96.77 Q@98.40-98.50 " +
        "RightArrow@99.60-99.90 E@99.90-100.00 RightArrow@101.40-101.76 E@103.97-104.07 " +
        "E@105.20-105.30 E@108.46-108.56 Q@111.70-111.80 RightArrow@113.23-113.50 " +
        "LeftArrow@113.83-114.06 E@114.60-114.70 LeftArrow@115.90-116.25 Q@117.20-117.30 " +
        "E@118.40-118.50 RightArrow@119.86-120.33 LeftArrow@120.40-121.10 RightArrow@121.13-121.36 " +
        "E@121.36-121.46 RightArrow@122.56-122.70 E@122.70-122.80 LeftArrow@123.90-126.13 " +
        "Q@126.13-126.23 E@128.40-128.50 Q@131.63-131.73 RightArrow@134.47-134.80 E@134.70-134.80 " +
        "Q@136.57-136.67 E@137.93-138.03 LeftArrow@139.46-140.56 RightArrow@140.73-140.83 " +
        "E@140.83-140.96 LeftArrow@142.03-142.33 Q@142.33-142.46 LeftArrow@143.43-143.80 " +
        "RightArrow@144.20-144.70 Q@145.10-145.20 ";

    [Fact]
    public void TheScorpionFightsItsThreeRoundsThenFallsApartDroppingItsPrizeAndTheAchievement()
    {
        var script = new StringBuilder();
        for (int i = 0; 0.5f + i * 0.2f < 160f; i++)
            script.Append(FormattableString.Invariant($"{0.5f + i * 0.2f:0.00} press Space\n{0.6f + i * 0.2f:0.00} release Space\n"));
        foreach (string move in Moves.Split(' ', StringSplitOptions.RemoveEmptyEntries))
        {
            string[] parts = move.Split('@', '-');
            script.Append(parts[1] + " press " + parts[0] + "\n" + parts[2] + " release " + parts[0] + "\n");
        }
        var play = new Play("BossScorpion");
        var scorpions = new List<Scorpion>();
        var foreshadows = new List<bool>();
        var entered = new List<string>();
        int drops = 0;
        SpawnMgr.Inst.onWillSpawn += item =>
        {
            var scorpion = item as Scorpion;
            // The prize drops where the Scorpion is; the level's tokens spawn far ahead of it.
            if (item is ZCollectible && scorpions.Count == 2 && Mathf.Abs(item.u - scorpions[1].u) < 1f)
                drops++;
            if (scorpion == null)
                return;
            scorpions.Add(scorpion);
            foreshadows.Add(scorpion.foreShadow);
            if (!scorpion.foreShadow)
            {
                foreach (var state in scorpion.GetComponent<ScorpionFX>().player[0].GetComponents<RegisteredState>())
                    state.onEnter += s => entered.Add(s.stateName);
            }
        };
        var chargeGaps = new List<float>();
        UpdateMgr.Inst.postCollisionUpdate += () =>
        {
            if (scorpions.Count == 2 && scorpions[1].leftClawCollision.layer == CollisionLayer.EnemyBullet)
                chargeGaps.Add(scorpions[1].GetUDistFromJack());
        };
        int hits = 0;
        GameEventMgr.Inst.ListenForEvent(GameEventType.GotDamaged, (s, t, name) => hits++);
        play.Seconds(160f, script.ToString());
        Assert.Equal(new[] { true, false }, foreshadows);
        Assert.False(scorpions[1].IsAlive);
        string[] stages = { "breakIntoTube", "showTime", "Move", "ramAttack", "retreat", "hitReaction", "recover1", "Laser",
            "ramAttack", "retreat", "recover2", "breakIntoTube", "ramAttack", "retreat", "Laser", "recover1", "finalDeath" };
        int next = 0;
        foreach (string name in entered)
            if (next < stages.Length && name.StartsWith(stages[next]))
                next++;
        Assert.Equal(stages.Length, next);
        // The weak points take hits only once a retreat has shown them.
        Assert.True(entered.IndexOf("retreat") < entered.FindIndex(n => n.StartsWith("hitReaction")));
        // Each ram's charge keeps the forward gap it began with, well ahead of Jack.
        Assert.NotEmpty(chargeGaps);
        Assert.All(chargeGaps, gap => Assert.True(gap > 10f, gap.ToString()));
        // Every laser and claw shot was dodged.
        Assert.Equal(0, hits);
        Assert.Contains("Scorpion anim finalDeath, in pieces", play.log.ToString());
        Assert.Equal(1, drops);
        Assert.Equal(FBAchievement.State.Unlocked, FBAchievement.Inst.DB.Single(a => a.ID == "ScorpionToy").state);
        Assert.False(HudUI.Inst.IsWatching);
        play.NoExceptions();
    }
}

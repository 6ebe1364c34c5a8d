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
    // Rolls (Q, E) through each ram's charge and the claw shots, a step aside (an arrow) off the
    // line of each laser, and steering back onto the weak points while they are exposed: "key@press-release".
    const string Moves =
        "Q@21.06-21.16 E@25.06-25.16 LeftArrow@26.60-26.90 RightArrow@27.20-27.43 " +
        "LeftArrow@27.96-28.16 LeftArrow@36.43-36.80 E@40.16-40.26 E@43.50-43.60 Q@46.76-46.86 " +
        "RightArrow@48.30-48.56 LeftArrow@48.90-49.13 RightArrow@49.53-49.66 E@49.66-49.76 " +
        "LeftArrow@50.86-51.16 Q@51.16-51.26 RightArrow@53.66-54.03 E@57.43-57.53 E@60.73-60.83 " +
        "Q@63.96-64.06 RightArrow@65.50-65.76 LeftArrow@66.10-66.33 E@66.86-66.96 Q@75.80-75.90 " +
        "E@78.70-78.80 Q@85.00-85.10 RightArrow@86.53-87.73 LeftArrow@87.86-87.90 Q@87.90-88.00 " +
        "RightArrow@89.10-89.40 E@89.40-89.50 RightArrow@90.90-91.26 E@94.70-94.80 E@97.96-98.06 " +
        "Q@101.20-101.30 RightArrow@102.73-103.00 LeftArrow@103.33-103.56 RightArrow@104.03-104.10 " +
        "E@104.10-104.20 LeftArrow@105.30-105.60 Q@105.60-105.70 LeftArrow@107.10-107.46 " +
        "RightArrow@109.36-109.83 LeftArrow@109.90-110.60 RightArrow@110.63-110.86 E@110.86-110.96 " +
        "RightArrow@112.06-112.20 E@112.20-112.30 LeftArrow@113.40-115.63 Q@115.63-115.73 " +
        "E@117.90-118.00 Q@121.13-121.23 E@127.43-127.53 LeftArrow@128.96-130.06 " +
        "RightArrow@130.23-130.33 E@130.33-130.46 LeftArrow@131.53-131.83 Q@131.83-131.96 " +
        "LeftArrow@133.33-133.70 Q@137.13-137.26 Q@140.40-140.53 E@143.63-143.76 " +
        "LeftArrow@145.16-145.23 ";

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
        // Every ram, laser and claw shot was dodged.
        Assert.Equal(0, hits);
        Assert.Contains("Scorpion anim finalDeath, in pieces", play.log.ToString());
        Assert.Equal(1, drops);
        Assert.Equal(FBAchievement.State.Unlocked, FBAchievement.Inst.DB.Single(a => a.ID == "ScorpionToy").state);
        Assert.False(HudUI.Inst.IsWatching);
        play.NoExceptions();
    }
}

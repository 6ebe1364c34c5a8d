using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The Scorpion's level: the foreshadow walking by, then the fight in its stages up to the death.
/// </summary>
public class BossScorpionTests
{
    [Fact]
    public void TheScorpionFightsItsThreeRoundsThenFallsApartDroppingItsPrizeAndTheAchievement()
    {
        var play = new Play("BossScorpion").Seconds(1f);
        var scorpions = new List<Scorpion>();
        var foreshadows = new List<bool>();
        var entered = new List<string>();
        SpawnMgr.Inst.onWillSpawn += item =>
        {
            var scorpion = item as Scorpion;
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
        play.Seconds(9f);
        Assert.Equal(new[] { true }, foreshadows);
        Assert.False(scorpions[0].IsAlive);
        // Jack stays in line and shoots steadily; his energy is topped up so that he lasts the fight.
        const string shots = "0 press Space\n0.1 release Space\n0.25 press Space\n0.35 release Space\n0.5 press Space\n0.6 release Space\n0.75 press Space\n0.85 release Space";
        while (play.host.Time < 200f && (scorpions.Count < 2 || scorpions[1].IsAlive))
        {
            play.Seconds(1f, shots);
            HudUI.Inst.zEnergy = 1f;
        }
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
        Assert.True(hits > 0);
        string log = play.log.ToString();
        Assert.Contains("Scorpion anim finalDeath, in pieces", log);
        Assert.Contains("spawn ZCollectible(Clone)", log);
        Assert.Equal(FBAchievement.State.Unlocked, FBAchievement.Inst.DB.Single(a => a.ID == "ScorpionToy").state);
        Assert.False(HudUI.Inst.IsWatching);
        play.NoExceptions();
    }
}

using System;
using System.Text;
using Xunit;

/// <summary>
/// The Robotank's fight in its level, with Jack tapping the blaster and rolling.
/// </summary>
public class BossRobotankTests
{
    [Fact]
    public void TheRobotankPassesByThenFightsItsRoundsInOrderAndDiesWhileItsShotsHurtJack()
    {
        var script = new StringBuilder();
        for (float t = 0.5f; t < 110f; t += 0.25f)
            script.Append(FormattableString.Invariant($"{t:0.00} press Space\n{t + 0.1f:0.00} release Space\n"));
        for (int i = 0; 3f + i * 0.35f < 110f; i++)
            script.Append(FormattableString.Invariant($"{3.2f + i * 0.35f:0.00} press {(i % 2 == 0 ? "E" : "Q")}\n{3.28f + i * 0.35f:0.00} release {(i % 2 == 0 ? "E" : "Q")}\n"));
        var play = new Play("BossRobotank").Seconds(113f, script.ToString());
        string log = play.log.ToString();
        int at = 0;
        // The foreshadow pass; Round1 (legs kneel); the minions; Round2 (legs blown off); the tank
        // and its core; the death, the drop, the toy, the boss bar off.
        foreach (string step in new[]
        {
            "Robotank anim Base, passing by",
            "Robotank anim Intro", "boss bar on", "event GotDamaged", "Robotank anim OnKnee", "Robotank anim OnKnee",
            "Robotank anim Summon", "spawn GalaxianoidGroup", "KilledEnemy Galaxianoid",
            "Robotank anim ExplosionUpper, left leg off", "Robotank anim ExplosionUpper, left leg off, right leg off",
            "Robotank anim Transform,", "tank form, boss bar on", "Robotank anim TransformHit",
            "Robotank anim FinalExplosion, zap", "upper body off", "exploding, boss bar on", "spawn RocketsDrop",
            "achievement RobotankToy Unlocked", "exploding\n",
        })
        {
            at = log.IndexOf(step, at);
            Assert.True(at >= 0, step + " missing or out of order:\n" + log);
        }
        Assert.Equal(0, play.host.LiveEnemies());
        Assert.True(HudUI.Inst.QueryEnergy() < 1f);
        play.NoExceptions();
    }
}

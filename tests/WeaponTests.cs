/*
 * Runs scripted play sessions against the weapon manager singleton and checks ammo counts, slot
 * contents, game events and the spawn log after timed key presses. Each test opens a Play on a
 * named scene and lets it run a few seconds. It then alternates input scripts with asserts on
 * Primary and Secondary and ends with NoExceptions. Each script line is a time offset, press or
 * release, and a key name.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

/// <summary>
/// Jack's weapons: shots from the keys spending ammo, charged releases, switching and selecting,
/// bombs, and the mech suit from a hack; then the pickup and ammo rules under them.
/// </summary>
public class WeaponTests
{
    /// <summary>
    /// A single tap presses a key at the start of a step and releases it 0.1 s later, well before
    /// the 0.5 s charge threshold.
    /// </summary>
    const string Tap = "0 press Space\n0.1 release Space";

    /// <summary>
    /// Read anew on every access rather than cached, so it always follows WeaponMgr.Inst.
    /// </summary>
    static WeaponMgr Weapons
    {
        get { return WeaponMgr.Inst; }
    }

    [Fact]
    public void TapsAndAHoldFireThePickedUpWeaponTillItRunsDry()
    {
        // The Blaster with 5 shots is already held after 5.4 s in this scene; no test step picks
        // it up.
        var play = new Play("Enemies").Seconds(5.4f);
        Assert.Equal("Blaster", Weapons.Primary.name);
        Assert.Equal(5, Weapons.Primary.ammoCount);
        play.Seconds(0.3f, Tap);
        Assert.Equal(4, Weapons.Primary.ammoCount);
        // Held, it fires every 0.2 s until charging would start at 0.5 s; the Blaster does not charge.
        play.Seconds(1.5f, "0 press Space\n1.4 release Space");
        // The 1.4 s hold fires at 0, 0.2 and 0.4 s, three shots, taking 4 down to 1.
        Assert.Equal(1, Weapons.Primary.ammoCount);
        play.Seconds(0.3f, Tap);
        // Firing the last shot empties the slot instead of keeping a weapon at zero, and with
        // nothing held GetLastFullWeaponSlot gives Slot.Max.
        Assert.Null(Weapons.Primary);
        Assert.Equal(WeaponMgr.Slot.Max, Weapons.GetLastFullWeaponSlot());
        play.NoExceptions();
    }

    [Fact]
    public void AChargedReleaseFiresEveryShotOfTheChargeWeapons()
    {
        var play = new Play("Level1").Seconds(5f);
        var charged = new List<string>();
        // Collects the weapon names from charged-shot events, so the order of charged releases can
        // be checked at the end.
        GameEventMgr.Inst.ListenForEvent(GameEventType.FireChargedShot, (s, t, name) => charged.Add(name));
        foreach (var (name, shots) in new[] { ("Spread", 5), ("Rockets", 4), ("Laser", 9) })
        {
            Weapons.PickupWeapon(WeaponMgr.Slot.Primary, name, 20);
            // The tap fires one ordinary shot, taking 20 down to 19.
            play.Seconds(0.7f, Tap);
            Assert.Equal(19, Weapons.Primary.ammoCount);
            play.Seconds(2.1f, "0 press Space");
            // Ammo is read after the long hold, so the difference measures only the release; for
            // the Laser that is 19 held minus 9 spent.
            int held = Weapons.Primary.ammoCount;
            play.Seconds(0.7f, "0 release Space");
            Assert.Equal(shots, held - Weapons.Primary.ammoCount);
        }
        Assert.Equal(new[] { "Spread", "Rockets", "Laser" }, charged);
        play.NoExceptions();
    }

    [Fact]
    public void KeysSwitchAndSelectWeaponsAndBombs()
    {
        var play = new Play("Level1").Seconds(5f);
        foreach (string name in new[] { "Blaster", "Spread", "Laser" })
            Weapons.PickupWeapon(WeaponMgr.Slot.Primary, name, 10);
        // Bombs picked up with the weapon slots full are still selected.
        Weapons.PickupWeapon(WeaponMgr.Slot.Secondary, "Bomb", 1);
        // The bomb picked up last becomes the selected secondary.
        Weapons.PickupWeapon(WeaponMgr.Slot.Secondary, "StasisBomb", 1);
        Assert.Equal("Laser", Weapons.Primary.name);
        Assert.Equal("StasisBomb", Weapons.Secondary.name);
        // Alpha1 selects the Blaster, C then moves to Spread, and V moves the secondary from
        // StasisBomb to Bomb.
        play.Seconds(0.3f, "0 press Alpha1\n0.1 release Alpha1");
        Assert.Equal("Blaster", Weapons.Primary.name);
        play.Seconds(0.3f, "0 press C\n0.1 release C");
        Assert.Equal("Spread", Weapons.Primary.name);
        play.Seconds(0.3f, "0 press V\n0.1 release V");
        Assert.Equal("Bomb", Weapons.Secondary.name);
        // A bomb's select key also throws it; the emptied slot hands over to the bomb left.
        play.Seconds(0.3f, "0 press Alpha5\n0.1 release Alpha5");
        Assert.Contains("spawn StasisBomb(Clone)", play.log.ToString());
        Assert.Equal("Bomb", Weapons.Secondary.name);
        play.NoExceptions();
    }

    [Fact]
    public void BombsAreThrownOnlyAfterTheirCooldownAndTheLastEmptiesTheSlot()
    {
        var play = new Play("Level1").Seconds(5f);
        Weapons.PickupWeapon(WeaponMgr.Slot.Secondary, "Bomb", 2);
        // The first throw takes 2 to 1, and a second throw 0.3 s later is refused by the cooldown.
        // A throw at 1.8 s into the next step spends the last bomb.
        play.Seconds(0.3f, "0 press B\n0.1 release B");
        Assert.Equal(1, Weapons.Secondary.ammoCount);
        play.Seconds(0.3f, "0 press B\n0.1 release B");
        Assert.Equal(1, Weapons.Secondary.ammoCount);
        play.Seconds(2.5f, "1.8 press B\n1.9 release B");
        Assert.Null(Weapons.Secondary);
        string log = play.log.ToString();
        // Splitting on a marker yields one more piece than it has occurrences, so this counts
        // exactly two bomb spawns.
        Assert.Equal(2, log.Split("spawn Bomb(Clone)").Length - 1);
        Assert.Contains("spawn BombGhost(Clone)", log);
        play.NoExceptions();
    }

    [Fact]
    public void TheMechFromAHackFiresByItselfUntilItsTimeRunsOut()
    {
        var play = new Play("Level1").Seconds(5f);
        play.Spawn<HackEvent>("HackEvent", 5f).giveMechNow = true;
        play.Seconds(0.5f);
        Assert.Equal("MechSuit", Weapons.Secondary.name);
        var shots = new List<string>();
        GameEventMgr.Inst.ListenForEvent(GameEventType.FireWeapon, (s, t, name) => shots.Add(name));
        // Pressing B while the mech is the secondary puts Jack in it and empties the slot. Its
        // HandL and BackL weapons then fire with no Space input.
        play.Seconds(8f, "0 press B\n0.1 release B");
        Assert.True(Jack.Inst.HasMech);
        Assert.Null(Weapons.Secondary);
        Assert.Contains("HandL", shots);
        Assert.Contains("BackL", shots);
        // Five more seconds pass the mech's running time, so Jack no longer has it.
        play.Seconds(5f);
        Assert.False(Jack.Inst.HasMech);
        play.NoExceptions();
    }
}

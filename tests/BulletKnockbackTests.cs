/*
 * Tests the knockback mod against the stub game by pairing it with a fake console and INI. Each
 * test starts with Start, which writes the INI, redirects console input and output, and registers
 * a ped before building the mod. Typed answers come from the input string, and results are read
 * from the ped's velocity or the captured output.
 */
using System;
using System.IO;
using System.Windows.Forms;
using GTA;
using GTA.Math;
using Xunit;

public class BulletKnockbackTests
{
    private StringWriter output = new StringWriter();
    private Ped ped = new Ped();
    private BulletKnockback mod;

    /// <summary>
    /// A null ini copies the repository's INI. The console is redirected before the mod is built so
    /// that any prompt the mod makes reads from the given input string. World.Peds is static, so
    /// peds added by earlier tests stay in the list.
    /// </summary>
    private void Start(string input, string ini = null)
    {
        Directory.CreateDirectory("scripts");
        File.WriteAllText("scripts/BulletKnockback.ini", ini ?? File.ReadAllText("../../../../scripts/BulletKnockback.ini"));
        Console.SetOut(output);
        Console.SetIn(new StringReader(input));
        World.Peds.Add(ped);
        Game.Player = new Player();
        mod = new BulletKnockback();
    }

    /// <summary>
    /// Stub natives report the ped as damaged by the player until something clears LastDamagedBy,
    /// and the tick is what lets the mod see it.
    /// </summary>
    private void Shoot()
    {
        ped.LastDamagedBy = Game.Player.Character;
        mod.RaiseTick();
    }

    [Fact]
    public void ReadsTheIni()
    {
        // "lots" is not a number, which is what the "~r~Error" check relies on.
        Start("20", "[Configuration]\nEnableScript=F2\nSlowMoAim=H\nDefaultForce=lots\nPistol=5");
        mod.PressKey(Keys.H);
        Shoot();
        mod.PressKey(Keys.F2);
        Shoot();
        Assert.Equal(200, ped.Velocity.Y);
        Assert.Contains("~r~Error", output.ToString());
    }

    [Fact]
    public void AsksAgainAfterANonNumber()
    {
        Start("abc\n30");
        mod.RaiseTick();
        Shoot();
        Assert.Equal(30, ped.Velocity.Y);
    }

    [Fact]
    public void PushesShotPedsAlongTheFacing()
    {
        Start("20");
        Game.Player.Character.ForwardVector = new Vector3(0, 0, 2);
        Shoot();
        mod.RaiseTick();
        mod.PressKey(Keys.G);
        Shoot();
        Game.Player.Character.Weapons.Current.Hash = WeaponHash.Unarmed;
        Shoot();
        Assert.Equal(new Vector3(0, 0, 220), ped.Velocity);
    }

    [Fact]
    public void SkipForceInputUsesWeaponForces()
    {
        // With the default facing (0, 1, 0), the pistol shot and the SMG shot add 7 + 9 = 16 along
        // Y.
        Start("", "[Configuration]\nSkipForceInput=true\nPistol=7\nSMG=9");
        Shoot();
        Game.Player.Character.Weapons.Current.Hash = WeaponHash.SMG;
        Shoot();
        Assert.Equal(16, ped.Velocity.Y);
        // Exactly one line of output may contain "Activated".
        Assert.Single(output.ToString().Split('\n'), line => line.Contains("Activated"));
    }

    [Fact]
    public void EnableScriptTurnsOffAndOnAgain()
    {
        // The shot fired while deactivated must not push the ped. The only push expected is 30,
        // the second input line, after F11 is pressed again.
        Start("20\n30");
        mod.RaiseTick();
        mod.PressKey(Keys.F11);
        mod.PressKey(Keys.G);
        Shoot();
        Assert.Contains("Deactivated", output.ToString());
        mod.PressKey(Keys.F11);
        mod.RaiseTick();
        Assert.Equal(30, ped.Velocity.Y);
    }

    [Fact]
    public void SlowMoAimTogglesSlowMotion()
    {
        Start("20");
        Game.Player.IsAiming = true;
        mod.RaiseTick();
        Assert.Equal(1, Game.TimeScale);
        mod.PressKey(Keys.G);
        mod.RaiseTick();
        Assert.Equal(0.25, Game.TimeScale);
        Game.Player.IsAiming = false;
        mod.RaiseTick();
        Assert.Equal(1, Game.TimeScale);
    }
}

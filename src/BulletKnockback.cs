/*
 * Pushes peds the player has damaged along the player's facing direction, with optional slow
 * motion while aiming. Each tick while enabled, it sets the time scale, prompts once for a force
 * (or uses per-weapon ini values when SkipForceInput is on), then pushes every ped the player
 * damaged and clears that damage record. Key-up toggles the mod and slow motion. Disabling resets
 * the prompt flags, so the prompt or notice shows again when the mod is re-enabled.
 */
using System;
using System.Windows.Forms;
using GTA;
using GTA.Math;
using GTA.Native;
using System.Collections;

public class BulletKnockback : Script
{
    private bool enabled = true;
    private bool debugrelease = false;
    private ArrayList pedsAlreadyForced = new ArrayList();

    private ScriptSettings config;
    private Keys enableScript;
    private Keys sloAim;

    private bool forceSet = false;
    private bool inForceMenu = false;
    private bool skipForceSet = false;

    private int force;
    private int sloForce;

    private bool skipForce;
    private bool slomo = false;

    public BulletKnockback()
    {
        Tick += OnTick;
        KeyDown += OnKeyDown;
        KeyUp += OnKeyUp;

        // An interval of zero makes OnTick run as often as the script host allows, so hits are
        // checked every tick.
        Interval = 0;

        config = ScriptSettings.Load("scripts//BulletKnockback.ini");

        // Try to load everything, if an exception occurs, it means that the user screwed up the .ini somewhere and
        // it needs to be redownloaded
        try
        {
            enableScript = config.GetValue<Keys>("Configuration", "EnableScript", Keys.F11);
            sloAim = config.GetValue<Keys>("Configuration", "SlowMoAim", Keys.G);
            // This value is replaced by the in-game prompt unless SkipForceInput is true.
            force = config.GetValue<int>("Configuration", "DefaultForce", 15);
            skipForce = config.GetValue<bool>("Configuration", "SkipForceInput", false);
        }
        catch(Exception)
        {
            UI.Notify("~r~Error~w~: BulletKnockback.ini didn't load... Did you screw the formatting up? Ask on the forums about this.");
        }
    }

    private void OnTick(object sender, EventArgs e)
    {
        if (enabled)
        {
            if(slomo && Game.Player.IsAiming)
            {
                Game.TimeScale = 0.25f;
            }
            else
            {
                Game.TimeScale = 1;
            }

            if(!skipForce)
            {
                if (!forceSet && !inForceMenu)
                {
                    inForceMenu = true;
                    UI.ShowSubtitle("BulletKnockback Mod Activated! Enter your desired Knockback force above. 15 is the default value.", 8000);
                    // If the input is not an integer, TryParse leaves force at 0 and forceSet
                    // false, so the prompt shows again on the next tick.
                    forceSet = int.TryParse(Game.GetUserInput("", 10), out force);
                    inForceMenu = false;
                }
            }
            else if(skipForce && !skipForceSet)
            {
                UI.ShowSubtitle("BulletKnockback Mod Activated! SkipForceInput is enabled. Force values are copied from the ini file.", 5000);
                skipForceSet = true;
            }
            
            WeaponHash currentWeapon = Game.Player.Character.Weapons.Current.Hash;

            foreach (Ped ped in World.GetAllPeds())
            {
                // A weapon with no nonzero ini entry pushes nobody, even when the prompted force
                // is used.
                int configForce = getConfigForce(currentWeapon);
                if(configForce != 0)
                {
                    if (Function.Call<bool>(Hash.HAS_ENTITY_BEEN_DAMAGED_BY_ENTITY, ped, Game.Player.Character, true))
                    {
                        Vector3 forceApplication = new Vector3(0, 0, 0);

                        if(!skipForce)
                        {
                            // With a force of 15 and slow motion on, the push is a vector of
                            // length 150 along the player's facing, which offsets the quarter time
                            // scale.
                            forceApplication = Vector3.Normalize(Game.Player.Character.ForwardVector) * (slomo ? force * 10 : force);
                        }
                        else if (skipForce)
                        {
                            forceApplication = Vector3.Normalize(Game.Player.Character.ForwardVector) * (slomo ? configForce * 10 : configForce);
                        }
                        
                        ped.ApplyForce(forceApplication);
                        // Clearing the last damage source keeps the damage check from matching the
                        // same hit again on later ticks.
                        Function.Call(Hash.CLEAR_ENTITY_LAST_DAMAGE_ENTITY, ped);
                    }
                }
            }
        }
    }

    private void OnKeyDown(object sender, KeyEventArgs e)
    {
    }

    private void OnKeyUp(object sender, KeyEventArgs e)
    {
        if (e.KeyCode == enableScript)
        {
            enabled = !enabled;

            if (enabled)
            {
                
            }
            else
            {
                UI.ShowSubtitle("BulletKnockback Mod Deactivated!");
                forceSet = false;
                inForceMenu = false;
                skipForceSet = false;

            }
        }

        // A SlowMoAim key of W is ignored, so W never toggles slow motion.
        if (e.KeyCode == sloAim && sloAim != Keys.W)
        {
            if (debugrelease)
            {
                World.CreateRandomPed(Game.Player.Character.Position + (Game.Player.Character.ForwardVector * 5));
            }

            if(enabled)
            {
                UI.ShowSubtitle("BulletKnockback Slowmo Aim Toggled");
                slomo = !slomo;
            }
        }
    }

    // Checks the .ini value of the specfic given weapon's hash and returns it if found, otherwise returns 0
    private int getConfigForce(WeaponHash hash)
    {
        // The ini key is the WeaponHash enum name. The default of 0 marks the weapon as
        // unconfigured and turns off its knockback.
        return config.GetValue<int>("Configuration", hash.ToString(), 0);
    }

}

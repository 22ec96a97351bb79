// A plain stand-in for GTA V and ScriptHookVDotNet: the game's API and the host that runs the mod
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using GTA.Math;

namespace GTA
{
    /// <summary>
    /// The stub's tick and key events are raised only by RaiseTick, PressKey and Main. PressKey
    /// sends KeyDown and then KeyUp straight away, unlike the game, where scripts are ticked on
    /// their Interval.
    /// </summary>
    public class Script
    {
        public event EventHandler Tick;
        public event KeyEventHandler KeyDown, KeyUp;
        public int Interval;

        public void RaiseTick() => Tick?.Invoke(this, EventArgs.Empty);

        public void PressKey(Keys key)
        {
            KeyDown?.Invoke(this, new KeyEventArgs(key));
            KeyUp?.Invoke(this, new KeyEventArgs(key));
        }

        private static void Main()
        {
            List<Script> scripts = Directory.GetFiles("scripts", "*.dll").SelectMany(file => System.Reflection.Assembly.LoadFrom(file).GetTypes())
                .Where(type => type.IsSubclassOf(typeof(Script))).Select(type => (Script)Activator.CreateInstance(type)).ToList();
            World.CreateRandomPed(new Vector3(0, 5, 0));
            World.CreateRandomPed(new Vector3(0, 10, 0));
            float timeScale = 1;
            for (string line = ""; line != null; line = Console.ReadLine())
            {
                Game.Player.IsAiming ^= line == "aim";
                if (line == "shoot")
                {
                    World.Peds.ForEach(ped => ped.LastDamagedBy = Game.Player.Character);
                }
                else if (line.StartsWith("weapon "))
                {
                    Enum.TryParse(line.Substring(7), out Game.Player.Character.Weapons.Current.Hash);
                }
                else if (Enum.TryParse(line, out Keys key))
                {
                    scripts.ForEach(script => script.PressKey(key));
                }
                scripts.ForEach(script => script.RaiseTick());
                if (Game.TimeScale != timeScale)
                {
                    Console.WriteLine("Time scale: " + (timeScale = Game.TimeScale));
                }
            }
        }
    }

    public class ScriptSettings : Dictionary<string, string>
    {
        public static ScriptSettings Load(string path)
        {
            ScriptSettings settings = new ScriptSettings();
            string section = "";
            foreach (string line in File.Exists(path) ? File.ReadAllLines(path) : new string[0])
            {
                section = line.StartsWith("[") ? line.Trim('[', ']') : section;
                settings[section + line.Split('=')[0].Trim()] = line.Split('=').Last().Trim();
            }
            return settings;
        }

        public T GetValue<T>(string section, string name, T defaultValue) => !TryGetValue(section + name, out string value) ? defaultValue
            : (T)(typeof(T).IsEnum ? Enum.Parse(typeof(T), value) : Convert.ChangeType(value, typeof(T)));
    }

    public static class UI
    {
        public static void Notify(string text) => Console.WriteLine(text);
        public static void ShowSubtitle(string text, int duration = 0) => Console.WriteLine(text);
    }

    public static class Game
    {
        public static Player Player = new Player();
        public static float TimeScale = 1;
        /// <summary>
        /// The stub ignores defaultText and maxLength and reads one console line. The real call
        /// opens the game's on-screen keyboard, pre-filled with defaultText.
        /// </summary>
        public static string GetUserInput(string defaultText, int maxLength) => Console.ReadLine();
    }

    public class Player
    {
        public bool IsAiming;
        public Ped Character = new Ped();
    }

    public class Ped
    {
        public Vector3 Position, Velocity, ForwardVector = new Vector3(0, 1, 0);
        public WeaponCollection Weapons = new WeaponCollection();
        public Ped LastDamagedBy;

        public void ApplyForce(Vector3 force)
        {
            Velocity += force;
            Console.WriteLine($"Ped at {Position} pushed by {force}");
        }
    }

    public class WeaponCollection
    {
        public Weapon Current = new Weapon();
    }

    public class Weapon
    {
        public WeaponHash Hash = WeaponHash.Pistol;
    }

    public enum WeaponHash
    {
        Unarmed, Pistol, SMG, MG
    }

    public static class World
    {
        public static List<Ped> Peds = new List<Ped>();
        public static List<Ped> GetAllPeds() => Peds;
        public static void CreateRandomPed(Vector3 position) => Peds.Add(new Ped { Position = position });
    }
}

namespace GTA.Native
{
    public enum Hash
    {
        HAS_ENTITY_BEEN_DAMAGED_BY_ENTITY, CLEAR_ENTITY_LAST_DAMAGE_ENTITY
    }

    public static class Function
    {
        /// <summary>
        /// The stub ignores the native hash and only compares the first argument's LastDamagedBy
        /// with the second, unlike the real call, which runs the named native.
        /// </summary>
        public static T Call<T>(Hash hash, params object[] args) => (T)(object)(((Ped)args[0]).LastDamagedBy == args[1]);
        /// <summary>
        /// The stub ignores the hash and always clears LastDamagedBy.
        /// </summary>
        public static void Call(Hash hash, params object[] args) => ((Ped)args[0]).LastDamagedBy = null;
    }
}

namespace GTA.Math
{
    public struct Vector3
    {
        public float X, Y, Z;

        public Vector3(float x, float y, float z) => (X, Y, Z) = (x, y, z);
        public static Vector3 Normalize(Vector3 v) => v * (1 / (float)System.Math.Sqrt(v.X * v.X + v.Y * v.Y + v.Z * v.Z));
        public static Vector3 operator *(Vector3 v, float f) => new Vector3(v.X * f, v.Y * f, v.Z * f);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public override string ToString() => $"({X}, {Y}, {Z})";
    }
}

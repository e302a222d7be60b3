using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using HugsLib;
using StandIn;
using Verse;

namespace Example
{
    /// <summary>
    /// The start: does the game's part. Loads the core data, the three mods and any mod folders
    /// given as arguments, drives GunMod's settings, then starts a game and fires both projectiles.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            string root = AppContext.BaseDirectory;
            // Climbs from the build folder until a parent holds stubs/Core, so the core and mod
            // folders below can be found from it.
            while (!Directory.Exists(Path.Combine(root, "stubs", "Core")))
            {
                root = Path.GetDirectoryName(root);
            }
            // Folders given as arguments come after the built-in ones and are used as given,
            // without being joined to root.
            LoadedModManager.LoadMods(new[] { "stubs/Core", "001_AntiMateriel", "002_GunMod", "003_SmokeTrails" }.Select(x => Path.Combine(root, x)).Concat(args).ToArray());
            HugsLibController.SettingsFilePath = Path.Combine(Path.GetTempPath(), "GunModExampleSettings.xml");
            // Removing the file first makes every run start from default settings; File.Delete
            // does nothing when the file is absent.
            File.Delete(HugsLibController.SettingsFilePath);
            HugsLibController.Start();

            HugsLibController.OpenModSettings();
            Console.WriteLine("== Settings page ==\n" + Host.Screen());
            Host.Click("Open weapon list");
            Console.WriteLine("\n== Weapon list opened ==\n" + Host.Screen());
            // A closed category node draws its label as "+ " plus the name, so this click opens
            // the Ranged node.
            Host.Click("+ Ranged");
            Host.Click("Bolt-action rifle");
            Console.WriteLine("\n== Ranged weapons opened, bolt-action rifle disallowed ==\n" + Host.Screen());
            // CloseTopWindow removes the last window added, so the first call closes the weapon
            // list and the second closes the settings page.
            Host.CloseTopWindow();
            Host.CloseTopWindow();
            ThingDef rifle = DefDatabase<ThingDef>.GetNamed("Gun_BoltActionRifle");
            RecipeDef recipe = DefDatabase<RecipeDef>.GetNamed("Make_Gun_BoltActionRifle");
            Console.WriteLine($"\n{rifle.LabelCap}: generation chance {rifle.generateAllowChance}, tradeability {rifle.tradeability}, {recipe.defName} benches: [{string.Join(", ", recipe.recipeUsers)}]");

            Map map = Host.StartGame();
            Console.WriteLine("\n== Anti-materiel bullet ==");
            foreach (Thing target in new[] { Host.Spawn("Wall", new IntVec3(30, 0, 10), map), Host.Spawn("Human", new IntVec3(30, 0, 20), map) })
            {
                int before = target.HitPoints;
                Projectile bullet = Host.Fire("Bullet_AntiMateriel", new IntVec3(10, 0, target.Position.z), target.Position, map);
                // These motes already exist right after Fire. Destroying them means the second
                // target's line lists only its own puffs.
                Console.WriteLine($"dust puffs at {bullet.Position}, scales {string.Join(", ", map.listerThings.AllThings.OfType<Mote>().Select(x => x.Scale))}");
                map.listerThings.AllThings.OfType<Mote>().ToList().ForEach(x => x.Destroy());
                while (!bullet.Destroyed)
                {
                    Host.Tick();
                }
                Console.WriteLine($"{target.def.label}: {before} -> {target.HitPoints} hit points");
            }

            Console.WriteLine("\n== Smoke-trail shell ==");
            Projectile shell = Host.Fire("Shell_SmokeTrail", new IntVec3(5, 0, 40), new IntVec3(45, 0, 40), map);
            // Everything already on the map goes into seen, and seen.Add is true only for a thing
            // not yet in the set. Each puff made in flight is therefore printed once, on the tick
            // it appears.
            HashSet<Thing> seen = new HashSet<Thing>(map.listerThings.AllThings);
            for (int tick = 1; !shell.Destroyed; tick++)
            {
                Host.Tick();
                foreach (Mote puff in map.listerThings.AllThings.OfType<Mote>().Where(seen.Add))
                {
                    Console.WriteLine($"tick {tick}: smoke puff scale {puff.Scale:0.00} at {puff.exactPosition}, shell at {shell.ExactPosition}");
                }
            }
            Console.WriteLine($"shell landed at {shell.Position}");
        }
    }
}

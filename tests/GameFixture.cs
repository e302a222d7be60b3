/*
 * Builds the one game that every test in the "Game" collection shares. It finds the repository
 * root, loads the core data and the mods in a fixed order, and points HugsLib at a fresh settings
 * file before starting it. The assembly attribute stops xUnit from running tests in parallel,
 * because the tests act on shared static state such as Find, Log and HugsLibController.
 */
using System;
using System.IO;
using System.Linq;
using HugsLib;
using StandIn;
using Verse;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Loads the core data, the three mods and the test mod once, and starts HugsLib.
    /// </summary>
    public class GameFixture
    {
        public GameFixture()
        {
            string root = AppContext.BaseDirectory;
            // This walks up from the test binary's folder until a folder containing stubs/Core
            // appears; if no ancestor has one, GetDirectoryName eventually gives null and
            // Path.Combine throws.
            while (!Directory.Exists(Path.Combine(root, "stubs", "Core")))
            {
                root = Path.GetDirectoryName(root);
            }
            // Load order matters: tests/TestMod comes last, and the rule tests expect it to be
            // named as the mod that holds Gun_Autopistol and the Pistols category.
            LoadedModManager.LoadMods(new[] { "stubs/Core", "001_AntiMateriel", "002_GunMod", "003_SmokeTrails", "tests/TestMod" }.Select(x => Path.Combine(root, x)).ToArray());
            // A new file name on each run means File.Exists is false in Start, so settings saved
            // by an earlier run are never read back.
            HugsLibController.SettingsFilePath = Path.Combine(Path.GetTempPath(), $"GunModTests-{Guid.NewGuid()}.xml");
            HugsLibController.Start();
            DefDatabase<ThingCategoryDef>.AllDefs.ToList().ForEach(x => x.treeNode.SetOpen(1, true));
        }

        public static ThingDef Thing(string defName) => DefDatabase<ThingDef>.GetNamed(defName);

        public static ThingCategoryDef Category(string defName) => DefDatabase<ThingCategoryDef>.GetNamed(defName);

        public static void OpenGunList()
        {
            HugsLibController.OpenModSettings();
            // OpenModSettings must come first, because it pushes the settings window that holds
            // the button being clicked.
            Host.Click("Open weapon list");
        }

        /// <summary>
        /// Closes every window, top first, as a player would.
        /// </summary>
        public static void CloseAll()
        {
            // This ends only if every CloseTopWindow call removes a window from the stack.
            while (Find.WindowStack.Windows.Count > 0)
            {
                Host.CloseTopWindow();
            }
        }
    }

    /// <summary>
    /// xUnit creates GameFixture once and hands the same instance to every class marked
    /// [Collection("Game")].
    /// </summary>
    [CollectionDefinition("Game")]
    public class GameCollection : ICollectionFixture<GameFixture>
    {
    }
}

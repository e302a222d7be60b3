// Stand-in for the HugsLib library: the mod base class and the start call that the host makes
// once the mods are loaded.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using HugsLib.Settings;
using Verse;

namespace HugsLib
{
    public abstract class ModBase
    {
        public abstract string ModIdentifier { get; }

        public ModSettingsPack Settings { get; internal set; }

        public ModContentPack ModContentPack { get; internal set; }

        public bool ModIsActive => ModContentPack != null;

        public virtual void Initialize()
        {
        }

        public virtual void DefsLoaded()
        {
        }

        public virtual void SettingsChanged()
        {
        }
    }

    public static class HugsLibController
    {
        /// <summary>
        /// The XML file that holds every mod's saved settings; the host sets it.
        /// </summary>
        public static string SettingsFilePath;

        public static List<ModBase> Mods = new List<ModBase>();

        /// <summary>
        /// Host call, after the mods are loaded: creates every ModBase subclass of their
        /// assemblies, reads the saved settings, then runs Initialize and DefsLoaded on each.
        /// </summary>
        public static void Start()
        {
            XElement saved = File.Exists(SettingsFilePath) ? XDocument.Load(SettingsFilePath).Root : new XElement("SettingsData");
            Mods = LoadedModManager.RunningMods.SelectMany(pack => pack.assemblies.SelectMany(x => x.GetTypes())
                .Where(x => x.IsSubclassOf(typeof(ModBase)) && !x.IsAbstract)
                .Select(x => (ModBase)Activator.CreateInstance(x))
                .Select(mod =>
                {
                    mod.ModContentPack = pack;
                    mod.Settings = new ModSettingsPack(saved.Element(mod.ModIdentifier));
                    return mod;
                })).ToList();
            Mods.ForEach(x => x.Initialize());
            Mods.ForEach(x => x.DefsLoaded());
        }

        /// <summary>
        /// Host call: opens the settings window of every mod.
        /// </summary>
        public static void OpenModSettings()
        {
            Find.WindowStack.Add(new Dialog_ModSettings());
        }

        /// <summary>
        /// Writes every saved handle of every mod to the settings file.
        /// </summary>
        internal static void SaveSettings()
        {
            XElement root = new XElement("SettingsData", Mods.Select(mod => new XElement(mod.ModIdentifier,
                mod.Settings.Handles.Where(x => x.ShouldBeSaved).Select(x => new XElement(x.Name, x.StringValue)))));
            new XDocument(root).Save(SettingsFilePath);
        }
    }
}

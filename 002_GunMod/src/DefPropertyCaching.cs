/*
 * Takes a snapshot of selected ThingDef fields and the name of the first running mod that holds
 * each def, storing one snapshot per def in a map keyed by def.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RimWorld;
using Verse;

namespace GunMod
{
    public struct DefPreviousProperties
    {
        public Tradeability tradeability;
        public List<ThingDef> recipeUsers;
        public float generateCommonality;
        public float generateAllowChance;
        public EquipmentType equipmentType;
        public bool destroyOnDrop;
        public bool isSaveable;
        public bool menuHidden;
        public List<ThingDefCountClass> smeltProducts;
        public List<ThingDefCountClass> costList;
        public string modName;

        public DefPreviousProperties(ThingDef def)
        {
            if (def == null) throw new ArgumentException();
            destroyOnDrop = def.destroyOnDrop;
            generateCommonality = def.generateCommonality;
            generateAllowChance = def.generateAllowChance;
            isSaveable = def.isSaveable;
            menuHidden = def.menuHidden;
            tradeability = def.tradeability.DeepCopy();
            equipmentType = def.equipmentType.DeepCopy();
            // The lists go into new list objects, or null when the def has none, so adding or
            // removing entries on the def afterwards leaves the snapshot's lists unchanged.
            smeltProducts = def.smeltProducts.ListFullCopyOrNull();
            costList = def.costList.ListFullCopyOrNull();
            // recipeUsers stays null both when there is no recipeMaker and when its user list is
            // null or empty, so those cases are not told apart.
            if (def.recipeMaker != null && !def.recipeMaker.recipeUsers.NullOrEmpty())
            {
                recipeUsers = def.recipeMaker.recipeUsers.ListFullCopyOrNull();
            }
            else
            {
                recipeUsers = null;
            }
            // First throws if no running mod holds the def, and an empty mod name becomes "???".
            modName = LoadedModManager.RunningMods.Where(x => x.AllDefs.Contains(def)).Select(x => x.Name).First();
            if (modName.NullOrEmpty())
            {
                modName = "???";
            }
        }

        public void Initialize(ThingDef def)
        {

        }
    }

    public static class DefPropertyCaching
    {
        public static DefMap<ThingDef, DefPreviousProperties> AllProperties = new DefMap<ThingDef, DefPreviousProperties>();

        public static DefPreviousProperties GetDef(ThingDef def)
        {
            return AllProperties[def];
        }

        public static void PrepareFor(IEnumerable<ThingDef> defList)
        {
            // All only forces every def to be visited; a def listed twice keeps its latest
            // snapshot.
            defList.All(x =>
            {
                AllProperties[x] = new DefPreviousProperties(x);
                return true;
            });
        }
    }
}

/*
 * Records the name of the first running mod whose defs include each category that the given defs
 * sit in, plus every ancestor of those categories, in a map keyed by category.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RimWorld;
using Verse;

namespace GunMod
{
    public struct CatPreviousProperties
    {
        public string modName;

        public CatPreviousProperties(ThingCategoryDef def)
        {
            if (def == null) throw new ArgumentException();
            // First throws if no running mod holds the def; an empty mod name becomes "???".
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

    public static class CatPropertyCaching
    {
        public static DefMap<ThingCategoryDef, CatPreviousProperties> AllProperties = new DefMap<ThingCategoryDef, CatPreviousProperties>();

        public static CatPreviousProperties GetDef(ThingCategoryDef def)
        {
            return AllProperties[def];
        }

        public static void PrepareFor(IEnumerable<ThingDef> defList)
        {
            // All only forces the lazy query to run, since the lambda always returns true; a
            // category reached from several defs is rebuilt each time.
            defList.SelectMany(x => !x.thingCategories.NullOrEmpty() ? x.thingCategories.SelectMany(y => y.ThisAndParents()) : new List<ThingCategoryDef>()).All(x =>
            {
                AllProperties[x] = new CatPreviousProperties(x);
                return true;
            });
        }
    }
}

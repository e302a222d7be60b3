using System;
using System.Collections.Generic;
using System.Linq;
using HugsLib.Settings;
using Verse;

namespace GunMod
{
    /// <summary>
    /// The disallowed weapons, saved with the settings as their defNames. Every weapon not in
    /// inactiveDefs is allowed.
    /// </summary>
    public class FuzzyGunList : SettingHandleConvertible
    {
        /// <summary>
        /// The weapons the list manages, set once the defs are loaded.
        /// </summary>
        public static List<ThingDef> cacheParentList = new List<ThingDef>();
        /// <summary>
        /// Weapons of cacheParentList under each category.
        /// </summary>
        public static DefMap<ThingCategoryDef, int> catCountCache = new DefMap<ThingCategoryDef, int>();

        public HashSet<ThingDef> inactiveDefs = new HashSet<ThingDef>();
        /// <summary>
        /// Allowed weapons under each category.
        /// </summary>
        public DefMap<ThingCategoryDef, int> catCount = new DefMap<ThingCategoryDef, int>();
        private List<string> savedDefNames = new List<string>();

        /// <summary>
        /// Keeps the weapons and takes the snapshots of their defs and categories, so that later
        /// changes can be undone.
        /// </summary>
        public static void Initialize(IEnumerable<ThingDef> defs)
        {
            cacheParentList = defs.ToList();
            DefPropertyCaching.PrepareFor(cacheParentList);
            CatPropertyCaching.PrepareFor(cacheParentList);
        }

        public static void UpdateCatCountCache()
        {
            catCountCache = CountUnderCategories(x => true);
        }

        public void RecalculateCatCount()
        {
            catCount = CountUnderCategories(Allows);
        }

        private static DefMap<ThingCategoryDef, int> CountUnderCategories(Func<ThingDef, bool> predicate)
        {
            DefMap<ThingCategoryDef, int> counts = new DefMap<ThingCategoryDef, int>();
            foreach (ThingCategoryDef cat in DefDatabase<ThingCategoryDef>.AllDefs)
            {
                HashSet<ThingDef> descendants = new HashSet<ThingDef>(cat.DescendantThingDefs);
                counts[cat] = cacheParentList.Count(x => predicate(x) && descendants.Contains(x));
            }
            return counts;
        }

        public bool Allows(ThingDef def) => !inactiveDefs.Contains(def);

        public bool Allows(ThingDef def, IEnumerable<ThingDef> list) => list.Contains(def) && Allows(def);

        public bool Disallows(ThingDef def, IEnumerable<ThingDef> list) => list.Contains(def) && !Allows(def);

        /// <summary>
        /// Allowing gives the weapon's tags back to the pawn kinds; disallowing takes them away,
        /// and with SkipNonRemovable happens only when every pawn kind keeps a weapon.
        /// </summary>
        public void SetAllow(ThingDef def, bool allow, WeaponTagRemoveMode mode)
        {
            ChangeAllowance(def, allow, mode);
            RecalculateCatCount();
        }

        public void SetAllow(ThingCategoryDef cat, IEnumerable<ThingDef> list, bool allow, WeaponTagRemoveMode mode)
        {
            HashSet<ThingDef> descendants = new HashSet<ThingDef>(cat.DescendantThingDefs);
            foreach (ThingDef def in list.Where(descendants.Contains))
            {
                ChangeAllowance(def, allow, mode);
            }
            RecalculateCatCount();
        }

        private void ChangeAllowance(ThingDef def, bool allow, WeaponTagRemoveMode mode)
        {
            if (allow && !Allows(def))
            {
                inactiveDefs.Remove(def);
                WeaponTagCaching.Add(def);
            }
            else if (!allow && Allows(def) && (WeaponTagCaching.AttemptRemove(def, mode) || mode == WeaponTagRemoveMode.ForceRemove))
            {
                inactiveDefs.Add(def);
            }
        }

        public void SetAllowAll(IEnumerable<ThingDef> list)
        {
            foreach (ThingDef def in list)
            {
                ChangeAllowance(def, true, WeaponTagRemoveMode.ForceRemove);
            }
            RecalculateCatCount();
        }

        /// <summary>
        /// Returns false when some weapons were kept because the mode would not remove them.
        /// </summary>
        public bool SetDisallowAll(IEnumerable<ThingDef> list, WeaponTagRemoveMode mode)
        {
            List<ThingDef> toRemove = list.Where(Allows).ToList();
            bool result = WeaponTagCaching.AttemptRemove(ref toRemove, mode);
            inactiveDefs.UnionWith(toRemove);
            RecalculateCatCount();
            return result;
        }

        public MultiCheckboxState AllowanceStateOf(ThingCategoryDef cat)
        {
            if (catCount[cat] == 0)
            {
                return MultiCheckboxState.Off;
            }
            return catCount[cat] == catCountCache[cat] ? MultiCheckboxState.On : MultiCheckboxState.Partial;
        }

        /// <summary>
        /// Turns the saved defNames into inactiveDefs, once the defs are loaded.
        /// </summary>
        public void PressChangesIntoDefs()
        {
            inactiveDefs.UnionWith(savedDefNames.Select(x => DefDatabase<ThingDef>.GetNamedSilentFail(x)).Where(x => x != null));
            savedDefNames.Clear();
        }

        public override void FromString(string settingValue)
        {
            savedDefNames = settingValue.Split(',').Where(x => !x.NullOrEmpty()).ToList();
        }

        public override string ToString() => string.Join(",", inactiveDefs.Select(x => x.defName).Concat(savedDefNames));
    }
}

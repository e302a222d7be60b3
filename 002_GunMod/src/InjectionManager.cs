using HugsLib;
using HugsLib.Settings;
using RimWorld;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Verse;

namespace GunMod
{
    /// <summary>
    /// Class which manages internal categorization
    /// </summary>
    public static class InjectionManager
    {
        /// <summary>
        /// Quick function to update the labels of a given def
        /// </summary>
        /// <param name="def"> def with label to modify </param>
        /// <param name="label"> label to push into def </param>
        public static void UpdateLabel(this Def def, string label)
        {
            // An empty translation is logged and the old label kept, so a def is never left
            // unlabelled.
            if (label.NullOrEmpty())
            {
                Log.Error($"ERROR: GunMod.UpdateLabel(this Def def, string label) was called with label.NullOrEmpty() for def \"{def.defName}\"");
            }
            else
            {
                def.label = label;
                // reset cached label so it will update, uses reflection to access private variable
                cachedLabelCapInfo.SetValue(def, TaggedString.Empty);
            }
        }

        private static readonly FieldInfo cachedLabelCapInfo = typeof(Def).GetField("cachedLabelCap", BindingFlags.NonPublic | BindingFlags.Instance);
        /// <summary>
        /// Marker for the mod's own parallel categories, e.g. "GunModMCM_WeaponsRanged" shadows
        /// "WeaponsRanged", and for the weapon tags that request them.
        /// </summary>
        private static readonly string categoryIdentifier = "GunModMCM_";

        // prevent changes to category counts during category fold/unfold
        private static HashSet<ThingCategoryDef> categorizables = new HashSet<ThingCategoryDef>();
        public static bool modsCategorized = false;
        public static bool overallCategorization = false;

        public static void ResetEmptyCategoryList()
        {
            // Every hidden child is reattached to the parent recorded for it before the map is
            // cleared.
            hiddenCategories.All(x =>
            {
                CategoryHandler.ShowCategories(x.Value, x.Key);
                return true;
            });
            hiddenCategories.Clear();
        }

        private static bool initialCategorization = false;
        /// <summary>
        /// Maps each hidden child category to the parent it was removed from, so it can be restored
        /// exactly.
        /// </summary>
        public static Dictionary<ThingCategoryDef, ThingCategoryDef> hiddenCategories = new Dictionary<ThingCategoryDef, ThingCategoryDef>();
        public static void HideEmptyCategories(Func<ThingDef, bool> predicate)
        {
            categorizables.All(x =>
            {
                // cycle through every effective category using predicate (disregarding categorized defs), skipping over anything in categorizable which is the actual category per weapon
                IEnumerable<ThingCategoryDef> effectiveCategories = x.EffectiveCategoryDefs(predicate, y => !y.defName.Contains(categoryIdentifier));

                effectiveCategories.All(effectiveParent =>
                {
                    // Children that hold no effective things are hidden; for each, the reverse
                    // loop records its parent.
                    var hide = effectiveParent.childCategories.Except(effectiveCategories).ToList();
                    for (int i = hide.Count() - 1; i >= 0; i--)
                    {
                        CategoryHandler.HideCategories(effectiveParent, hide[i]);
                        // Dictionary.Add throws on a duplicate key, so this relies on
                        // ResetEmptyCategoryList having run first.
                        hiddenCategories.Add(hide[i], effectiveParent);
                    }
                    return true;
                });
                return true;
            });
        }

        public static void ToggleCategorization(bool displayCategorized)
        {
            ToggleCategorization(displayCategorized, x => true);
        }

        /// <summary>
        /// Allows or prevents quantum weapons from using categorization
        /// </summary>
        /// <param name="displayCategorized"> whether or not to display categorized weapons, false is vanilla uncategorized mode</param>
        /// <param name="predicate"> encapsulates things which are not disallowed </param>
        public static void ToggleCategorization(bool displayCategorized, Func<ThingDef, bool> predicate)
        {
            // Skips the costly tree moves when the requested mode is already active.
            var needsChange = !(displayCategorized == overallCategorization);
            // Empty categories are shown and hidden anew on every call, since the predicate decides
            // which are empty.
            ResetEmptyCategoryList();
            if (needsChange)
            {
                categorizables.All(coreCategory =>
                {
                    // GetNamed logs an error if the shadow category is missing;
                    // ResetCategorizables only adds cores that have a shadow, so one is expected
                    // here.
                    ThingCategoryDef secondaryCategory = DefDatabase<ThingCategoryDef>.GetNamed($"{categoryIdentifier}{coreCategory.defName}");
              
                    // A) don't need to iterate through things making handling a lot easier since can't worry about parent ordering
                    // B) don't need lists since only an extension array of things which are actually there
                    var secondaryChildren = secondaryCategory.childCategories.Where(c => !c.defName.Contains(categoryIdentifier));

                    // first handle the defs themselves
                    foreach (var child in secondaryChildren)
                    {
                        CategoryHandler.ChangeCategoryVisibility(coreCategory, child, displayCategorized);
                    }

                    // handle weapons, just move all them over since they should already be cataloged no reason to get recursive
                    secondaryCategory.DescendantThingDefs(y => y.thingCategories.Contains(coreCategory), z => !z.defName.Contains(categoryIdentifier)).All(descendantThingDef =>
                    {
                        // A weapon goes under the core category when categorization is off and
                        // back under the subcategories when it is on.
                        CategoryHandler.ChangeDefVisibility(descendantThingDef, coreCategory, !displayCategorized);
                        return true;
                    });
                    // reset nest depth
                    ThingCategoryNodeDatabase_Extension.SetNestLevelRecursive(coreCategory.treeNode, coreCategory.treeNode.nestDepth);
                    return true;
                });
                overallCategorization = displayCategorized;
            }
            HideEmptyCategories(predicate);
            // Category counts are built on the first call even when no mode change occurred.
            if (needsChange || !initialCategorization)
            {
                FuzzyGunList.UpdateCatCountCache();
                GunModMenu.gunList.Value.RecalculateCatCount();
                initialCategorization = true;
            }
        }

        public static void ApplyTranslations(string prefix)
        {
            // Only defs with a key for this scheme are relabelled; all others keep their current
            // label.
            var translated = DefDatabase<ThingDef>.AllDefs.Where(x => Translator.CanTranslate($"{prefix}_{x.defName}"));
            foreach (ThingDef weapon in translated)
            {
                var translation = $"{prefix}_{weapon.defName}".Translate().ToString();
                weapon.UpdateLabel(translation);
                RecipeDef makeRecipe = DefDatabase<RecipeDef>.GetNamed($"Make_{weapon.defName}", false);
                if (makeRecipe != null)
                {
                    makeRecipe.UpdateLabel("RecipeMake".Translate(translation));
                    makeRecipe.jobString = "RecipeMakeJobString".Translate(translation);
                }
            }
            // Clears the label cache, so cached item names pick up the new labels.
            GenLabel.ClearCache();
        }

        public static void WeaponTagInterpreter()
        {
            if (!modsCategorized)
            {   // grab everythign with the identifier in its weaponTags
                var guns = DefDatabase<ThingDef>.AllDefs.Where(x => (!x.weaponTags.NullOrEmpty()) && x.weaponTags.Any(y => y.Contains(categoryIdentifier))).ToList();

                List<String> removeList = new List<string>();
                for (int i = 0; i < guns.Count; i++)
                {
                    // cycle through weapon tags to grab relevant ones
                    foreach (var newCategory in guns[i].weaponTags.Where(x => x.Contains(categoryIdentifier)).Select(x => x.Substring(categoryIdentifier.Length)))
                    {
                        // The tag suffix is the core category name, e.g. the tag
                        // "GunModMCM_Pistols" targets "Pistols".
                        var category = ThingCategoryDef.Named(newCategory);
                        if (category == null)
                        {
                            Log.Error($"GunMod :: InjectCategorizationIntoMods :: In {guns[i].defName}, could not find ThingCategoryDef named {newCategory} from weaponTag {categoryIdentifier}{newCategory}");
                        }
                        else
                        {
                            CategoryHandler.AssociateDefAndCategory(guns[i], category);
                            removeList.Add(categoryIdentifier + newCategory);
                        }
                        
                    }
                    // cleanup
                    guns[i].weaponTags.RemoveAll(removeList.Contains);
                    removeList.Clear();
                }
                PawnWeaponGenerator.Reset();

                // backwards compatibility
                var manual = DefDatabase<ThingDef>.GetNamedSilentFail("RF_Settings");
                if (manual != null)
                {
                    var compat = manual as RFTDef;
                    if (compat != null)
                    {
                        if (compat.CategoryLoader.Count > 0)
                        {
                            foreach (var entry in compat.CategoryLoader)
                            {
                                var category = DefDatabase<ThingCategoryDef>.GetNamedSilentFail(entry.category);
                                if (category != null && !entry.targets.NullOrEmpty())
                                {
                                    foreach (var newWeapon in entry.targets)
                                    {
                                        var weapon = DefDatabase<ThingDef>.GetNamedSilentFail(newWeapon);
                                        if (weapon != null)
                                        {
                                            CategoryHandler.AssociateDefAndCategory(weapon, category);
                                        }
                                    }
                                }
                            }

                        }
                    }
                }
                // Set even when no guns carry tags, so the pass runs only once per DefsLoaded.
                modsCategorized = true;
            }
        }

        // reset and recatalog all categorizable categories
        public static void ResetCategorizables()
        {
            // Rebuilt on every DefsLoaded, because the mods that are loaded can add shadow
            // categories.
            categorizables.Clear();
            DefDatabase<ThingCategoryDef>.AllDefs.All(x =>
            {

                if (x.defName.Contains(categoryIdentifier))
                {
                    // Only shadows whose core category exists are kept; orphans are ignored
                    // silently.
                    var coreCategory = DefDatabase<ThingCategoryDef>.GetNamed(x.defName.Substring(categoryIdentifier.Length), errorOnFail: false);
                    if (coreCategory != null) categorizables.Add(coreCategory);
                }
                return true;
            });
        }
    }
}

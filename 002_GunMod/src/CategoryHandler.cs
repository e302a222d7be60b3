/*
 * Adds and removes links between defs and categories by editing the categories' child lists, and
 * can link a def to a category in both directions.
 */
using System;
using Verse;

namespace GunMod
{
    public static class CategoryHandler
    {
        public static void ShowDef(ThingDef def, ThingCategoryDef cat)
        {
            // Checks by reference first, so the same def is never added twice.
            if (!cat.childThingDefs.Contains(def)) cat.childThingDefs.Add(def);
        }

        public static void HideDef(ThingDef def, ThingCategoryDef cat)
        {
            // Removal matches by defName, so every entry sharing that name goes, not only the
            // given instance.
            cat.childThingDefs.RemoveAll(x => x.defName == def.defName);
        }

        public static void ChangeDefVisibility(ThingDef def, ThingCategoryDef cat, bool display)
        {
            if (display) ShowDef(def, cat);
            else HideDef(def, cat);
        }

        public static void HideCategories(ThingCategoryDef parent, ThingCategoryDef child)
        {
            parent.childCategories.RemoveAll(x => x.defName == child.defName);
        }

        public static void ShowCategories(ThingCategoryDef parent, ThingCategoryDef child)
        {
            // Does nothing when the parent has no child list.
            if (parent.childCategories != null && !parent.childCategories.Contains(child)) parent.childCategories.Add(child);
        }

        public static void ChangeCategoryVisibility(ThingCategoryDef parent, ThingCategoryDef child, bool display)
        {
            if (display) ShowCategories(parent, child);
            else HideCategories(parent, child);
        }

        /// <summary>
        /// Both sides are updated, each guarded by Contains, so repeated calls leave a single link;
        /// def.thingCategories must be non-null.
        /// </summary>
        public static void AssociateDefAndCategory(ThingDef def, ThingCategoryDef cat)
        {
            if (!def.thingCategories.Contains(cat))
            {
                def.thingCategories.Add(cat);
            }
            if (!cat.childThingDefs.Contains(def))
            {
                cat.childThingDefs.Add(def);
            }
        }
    }
}

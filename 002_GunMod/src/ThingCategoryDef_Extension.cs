/*
 * Lazy depth-first walks over the category tree, yielding categories or the defs listed directly
 * in them, where a category predicate prunes whole branches and a def predicate filters the defs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Verse;

namespace GunMod
{
    public static class ThingCategoryDef_Extension
    {
        public static IEnumerable<ThingCategoryDef> DescendantCategoryDefs(this ThingCategoryDef def, Func<ThingCategoryDef, bool> predicate)
        {
            // The root itself is excluded; a child that fails the predicate is dropped with
            // everything beneath it.
            foreach (var cat in def.childCategories.Where(predicate).SelectMany(x => ThisAndDescendantCategoryDefs(x, predicate)))
            {
                yield return cat;
            }
        }

        public static IEnumerable<ThingDef> DescendantThingDefs(this ThingCategoryDef def, Func<ThingDef, bool> defPredicate, Func<ThingCategoryDef, bool> categoryPredicate)
        {
            // Defs directly in the root are left out, because DescendantCategoryDefs skips the
            // root.
            foreach (var thingDef in def.DescendantCategoryDefs(categoryPredicate).SelectMany(x => x.childThingDefs.Where(defPredicate)))
            {
                yield return thingDef;
            }
        }

        public static IEnumerable<ThingCategoryDef> ThisAndDescendantCategoryDefs(this ThingCategoryDef def, Func<ThingCategoryDef, bool> predicate)
        {
            // The root is yielded without testing the predicate, then each passing child in
            // pre-order.
            yield return def;
            foreach (var cat in def.childCategories.Where(predicate).SelectMany(x => x.ThisAndDescendantCategoryDefs(predicate)))
            {
                yield return cat;
            }
        }

        public static IEnumerable<ThingCategoryDef> ThisAndParents(this ThingCategoryDef def)
        {
            yield return def;
            // The def comes first, followed by whatever its Parents property yields.
            foreach (var cat in def.Parents)
            {
                yield return cat;
            }
        }

        public static IEnumerable<ThingDef> ThisAndDescendantThingDefs(this ThingCategoryDef def, Func<ThingDef, bool> defPredicate, Func<ThingCategoryDef, bool> categoryPredicate)
        {
            // Defs sitting directly in the root are included, since the root is never tested
            // against categoryPredicate.
            foreach (var thingDef in def.ThisAndDescendantCategoryDefs(categoryPredicate).SelectMany(x => x.childThingDefs.Where(defPredicate)))
            {
                yield return thingDef;
            }
        }

        /// <summary>
        /// Keeps only branches that pass categoryPredicate and hold a matching def below. The root is
        /// still yielded even when empty. Each child re-walks its whole subtree, so cost grows with
        /// tree depth.
        /// </summary>
        public static IEnumerable<ThingCategoryDef> EffectiveCategoryDefs(this ThingCategoryDef def, Func<ThingDef, bool> defPredicate, Func<ThingCategoryDef, bool> categoryPredicate)
        {
            // The test runs on each child before recursion, so a failing child hides deeper
            // categories even if they would pass.
            foreach (var cat in def.ThisAndDescendantCategoryDefs(x => categoryPredicate(x) && x.ThisAndDescendantThingDefs(defPredicate, categoryPredicate).Any()))
            {
                yield return cat;
            }
        }
    }
}

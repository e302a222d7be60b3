/*
 * Clears ThingDef's private recipe cache through reflection so the next read of AllRecipes
 * rebuilds it. When asked to, and only during play, it also deletes bills on colonists' buildings
 * of that def whose recipes are no longer in the rebuilt list. The FieldInfo is looked up once and
 * kept in a static field.
 */
using RimWorld;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Verse;

namespace GunMod
{
    public static class ThingDef_Extensions
    {
        internal static FieldInfo _allRecipesCached;

        public static void RecacheRecipes(this ThingDef thingDef, bool validateBills)
        {
            if (_allRecipesCached == null)
            {
                _allRecipesCached = typeof(ThingDef).GetField("allRecipesCached", BindingFlags.NonPublic | BindingFlags.Instance);
            }
            _allRecipesCached.SetValue(thingDef, null);

            if (validateBills && Current.ProgramState == ProgramState.Playing)
            {
                // AllRecipes is read after the cache is cleared, so the bills are checked against
                // a freshly built list.
                List<RecipeDef> recipes = thingDef.AllRecipes;
                foreach (Building building in Find.Maps.SelectMany(x => x.listerBuildings.AllBuildingsColonistOfDef(thingDef)))
                {
                    IBillGiver thingWithBills = building as IBillGiver;
                    if (thingWithBills != null)
                    {
                        for (int i = 0; i < thingWithBills.BillStack.Count; i++)
                        {
                            Bill bill = thingWithBills.BillStack[i];
                            // Bills whose recipe is no longer offered by this building are
                            // deleted; the index steps back after a delete, so the following
                            // bill, shifted into the slot just checked, is checked too.
                            if (!recipes.Exists(r => bill.recipe == r))
                            {
                                thingWithBills.BillStack.Delete(bill);
                                i--;
                            }
                        }
                    }
                }
            }
        }
    }
}

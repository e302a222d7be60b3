/*
 * Registers this mod's settings and applies them to the game's weapon definitions. Initialize
 * creates the setting handles and wires their change callbacks. DefsLoaded then gathers the
 * candidate weapons: primary equipment with no stuff or ingestible properties, minus butchered
 * body parts and turret guns. It hands them to FuzzyGunList and pushes the saved settings into the
 * defs through InitializeChanges. ApplyWeaponDisplacement and ApplyCraftability restore each
 * weapon from its DefPropertyCaching snapshot when allowed, or strip it when disallowed.
 * SettingsChanged reruns everything and, if the one-shot reset toggle was armed, destroys existing
 * instances of inactive weapons.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Verse;
using RimWorld;
using HugsLib.Settings;
using HugsLib;

namespace GunMod
{
    /// <summary>
    /// Class to manage main gun displacement
    /// </summary>
    public class GunModMenu : ModBase
    {
        // identifier on load
        public static bool fullyInitialized;

        // saved settings
        public static SettingHandle<bool> removeInactive;
        public static SettingHandle<bool> canBeCrafted;
        public static SettingHandle<bool> categorize;
        /// <summary>
        /// The enum member's name is used as a translation key prefix, so renaming a member changes
        /// which keys are looked up.
        /// </summary>
        private static SettingHandle<TranslationEnum> selectedTranslation;
        public static SettingHandle<bool> nukeDisallowed;
        public static SettingHandle<FuzzyGunList> gunList;
        public static Vector2 scrollPosition;
        /// <summary>
        /// When true, the gun list drawer reports a change once and clears the flag.
        /// </summary>
        public static bool anyChanges;
        public static ThingDef inFocus;

        /// <summary>
        /// Option labels are translated with the "RF_DesignationType_" prefix plus the member name.
        /// </summary>
        private enum TranslationEnum
        {
            ANine,
            Simple,
            Short,
            Long,
            AEight
        }
        public override string ModIdentifier
            => "GunMod";
        public override void Initialize()
        {
            // set up settings
            base.Initialize();
            removeInactive = Settings.GetHandle("removeInactive", "RF_RemoveInactive".Translate(), "RF_RemoveInactive_Description".Translate(), false);
            canBeCrafted = Settings.GetHandle("canBeCrafted", "RF_ToggleRecipes".Translate(), "RF_ToggleRecipes_Description".Translate(), true);
            // Toggling recomputes every make recipe's users at once.
            canBeCrafted.OnValueChanged = ApplyCraftability;

            categorize = Settings.GetHandle("categorize", "RF_ToggleCategorize".Translate(), "RF_ToggleCategorize_Description".Translate(), true);
            // The single-argument overload passes a predicate that accepts every def, so hidden
            // weapons are not excluded here, unlike in ApplyChanges.
            categorize.OnValueChanged = InjectionManager.ToggleCategorization;

            selectedTranslation = Settings.GetHandle("selectedTranslation", "RF_DesignationType".Translate(), "RF_DesignationType_Description".Translate(), TranslationEnum.ANine, null, "RF_DesignationType_");
            // The enum name becomes the prefix; for example Short makes ApplyTranslations look up
            // "Short_<defName>" for each def.
            selectedTranslation.OnValueChanged = (val) => InjectionManager.ApplyTranslations(val.ToString());

            // reset setting
            nukeDisallowed = Settings.GetHandle("nukeDisallowed", "RF_ToggleClearDisallowed".Translate(), "RF_ToggleClearDisallowed_Description".Translate(), false);
            // Unsaved, so the value never persists and acts only as a trigger for SettingsChanged.
            nukeDisallowed.Unsaved = true;
            // Shown only in a running game, since the reset searches maps and world pawns.
            nukeDisallowed.VisibilityPredicate = () => Current.ProgramState == ProgramState.Playing;
            // Draws a button instead of a checkbox; it turns red while armed and returns true on a
            // click so the handle counts as changed.
            nukeDisallowed.CustomDrawer = delegate (Rect rect)
            {
                bool wasClicked = false;
                Color originalColor = GUI.color;
                if (nukeDisallowed)
                {
                    GUI.color = Color.red;
                }
                if (Widgets.ButtonText(rect, nukeDisallowed ? "RF_ToggleClearDisallowed_Warning".Translate() : "RF_Nuke".Translate()))
                {
                    nukeDisallowed.Value = !nukeDisallowed.Value;
                    wasClicked = true;
                }
                GUI.color = originalColor;
                return wasClicked;
            };

            // gun list
            gunList = Settings.GetHandle<FuzzyGunList>("disabledGunList", "RF_GunListPopup_Label".Translate(), "RF_GunListPopup_Description".Translate(), null, null);
            // A null default is replaced by the callback below, so Value is not left null after a
            // change.
            gunList.DefaultValue = null;
            gunList.OnValueChanged = delegate (FuzzyGunList newValue)
            {
                if (newValue == null)
                {
                    gunList.Value = new FuzzyGunList();
                }
            };
            // Returns true for a single draw after anyChanges is set, which marks the settings as
            // modified.
            gunList.CustomDrawer = (rect) =>
            {
                // draw button, open new window when clicked
                if (Widgets.ButtonText(rect, "RF_GunListPopup".Translate()))
                {
                    Find.WindowStack.Add(new Dialog_GunList());
                }
                // when selections made, reset weapon generation
                if (anyChanges)
                {
                    anyChanges = false;
                    return true;
                }
                return false;
            };
            // Covers a first run with no saved list.
            if (gunList.Value == null) gunList.Value = new FuzzyGunList();
        }
        public override void DefsLoaded()
        {
            base.DefsLoaded();
            if (ModIsActive)
            {
                // re-retrieve lists in case changes are made after core
                InjectionManager.ResetCategorizables();
                // Cleared so WeaponTagInterpreter runs again instead of returning early.
                InjectionManager.modsCategorized = false;

                // initialize stuff
                InjectionManager.WeaponTagInterpreter();

                // fill out the list that relies on core everything defaults to true, so don't have to add everything to the list
                var rangedWeapons = DefDatabase<ThingDef>.AllDefs.Where(x => (x.equipmentType == EquipmentType.Primary) && (x.stuffProps == null) && (x.ingestible == null));
                // Collects, per pawn kind, the distinct things butchered from its life stages;
                // these are removed from the candidate list below.
                var naturalWeapons = DefDatabase<PawnKindDef>.AllDefs.Where(x => !x.lifeStages.NullOrEmpty()).SelectMany(x =>
                {
                    HashSet<ThingDef> levelParts = new HashSet<ThingDef>();
                    foreach (var level in x.lifeStages.Where(y => (y.butcherBodyPart != null) && (y.butcherBodyPart.thing != null)))
                    {
                        levelParts.Add(level.butcherBodyPart.thing);
                    }
                    return levelParts.Count > 0 ? levelParts : Enumerable.Empty<ThingDef>();
                });
                // Guns mounted on turret buildings are excluded too.
                var turretWeapons = DefDatabase<ThingDef>.AllDefs.Where(x => (x.building != null) && (x.building.turretGunDef != null)).Select(x => x.building.turretGunDef);

                // initialize
                FuzzyGunList.Initialize(rangedWeapons.Except(naturalWeapons).Except(turretWeapons));
                // Must be false before InitializeChanges, which sets it back to true only after
                // all steps have run in order.
                fullyInitialized = false;
                InitializeChanges();

                // refresh all the things
                PawnWeaponGenerator.Reset();
            }
        }

        /// <summary>
        /// Changes recipeUsers of make recipes to (not) allow crafting of non-disallowed weapons.
        /// </summary>
        /// <param name="shouldBeCraftable">actual value of setting</param>
        public static void ApplyCraftability(bool shouldBeCraftable)
        {
            // Only weapons whose def still lists recipe users are considered.
            var parentList = FuzzyGunList.cacheParentList.Where(x => (x.recipeMaker != null) && !x.recipeMaker.recipeUsers.NullOrEmpty());
            HashSet<ThingDef> recacheList = new HashSet<ThingDef>();
            foreach (var parent in parentList)
            {
                // The snapshot holds the weapon's original properties and is the source for every
                // restore.
                var previousProperties = DefPropertyCaching.GetDef(parent);
                // Recipes are found by the "Make_" plus defName convention; a missing recipe
                // returns null without an error and is skipped.
                RecipeDef makeRecipe = DefDatabase<RecipeDef>.GetNamed($"Make_{parent.defName}", false);
                if (makeRecipe != null)
                {
                    // Users are restored only if the setting is on, the weapon is not disallowed
                    // and the snapshot has users; the list is copied so the Clear below never
                    // empties the snapshot.
                    if (shouldBeCraftable && !gunList.Value.Disallows(parent, parentList) && !previousProperties.recipeUsers.NullOrEmpty())
                    {
                        makeRecipe.recipeUsers = previousProperties.recipeUsers.ListFullCopyOrNull();
                        // A set keeps each bench once even when it makes several affected weapons.
                        previousProperties.recipeUsers.ForEach(x => recacheList.Add(x));
                    }
                    else if (!previousProperties.recipeUsers.NullOrEmpty())
                    {
                        // Clears the recipe's own list in place rather than assigning null.
                        makeRecipe.recipeUsers.Clear();
                        previousProperties.recipeUsers.ForEach(x => recacheList.Add(x));
                    }
                }
            }
            // refresh things using recipes (specifically, smithies and such)
            foreach (var curUser in recacheList)
            {
                // Benches rebuild their cached recipe lists so the change shows immediately.
                curUser.RecacheRecipes(true);
            }
        }

        /// <summary>
        /// Changes properties of ancestors to remove or restore weapon which are disallowed;
        /// </summary>
        /// <param name="shouldRemoveInactive"></param>
        public static void ApplyWeaponDisplacement(bool shouldRemoveInactive)
        {
            var parentList = FuzzyGunList.cacheParentList;
            foreach (var parent in parentList)
            {
                var previousProperties = DefPropertyCaching.GetDef(parent);
                // Allowed weapons get every field back from the snapshot, with lists copied.
                if (gunList.Value.Allows(parent, parentList))
                {
                    parent.tradeability = previousProperties.tradeability;
                    parent.generateAllowChance = previousProperties.generateAllowChance;
                    parent.destroyOnDrop = previousProperties.destroyOnDrop;
                    parent.isSaveable = previousProperties.isSaveable;
                    parent.menuHidden = previousProperties.menuHidden;
                    parent.equipmentType = previousProperties.equipmentType;
                    parent.smeltProducts = previousProperties.smeltProducts.ListFullCopyOrNull();
                    parent.costList = previousProperties.costList.ListFullCopyOrNull();
                }
                else
                {
                    // Disallowed weapons never generate, whether or not removeInactive is set.
                    parent.generateAllowChance = 0;
                    // With removeInactive off, these four fields keep their snapshot values; with
                    // it on, the weapon is dropped-and-destroyed, unsaved, hidden and no longer
                    // equippable.
                    parent.destroyOnDrop = shouldRemoveInactive || previousProperties.destroyOnDrop;
                    parent.isSaveable = !shouldRemoveInactive && previousProperties.isSaveable;
                    parent.menuHidden = shouldRemoveInactive || previousProperties.menuHidden;
                    parent.equipmentType = shouldRemoveInactive ? EquipmentType.None : previousProperties.equipmentType;
                    if (shouldRemoveInactive)
                    {
                        parent.tradeability = Tradeability.None;
                        // Lists are cleared in place only when they have entries.
                        if (!parent.smeltProducts.NullOrEmpty()) parent.smeltProducts.Clear();
                        if (!parent.costList.NullOrEmpty()) parent.costList.Clear();
                    }
                    else
                    { 
                        // Caps tradeability at Sellable; for example a snapshot value of All
                        // becomes Sellable, while None or Sellable stay unchanged.
                        parent.tradeability = previousProperties.tradeability > Tradeability.Sellable ? Tradeability.Sellable : previousProperties.tradeability;
                        parent.smeltProducts = previousProperties.smeltProducts.ListFullCopyOrNull();
                        parent.costList = previousProperties.costList.ListFullCopyOrNull();   
                    }
                }
            }
        }

        /// <summary>
        /// Code which will be run when mod options are committed
        /// </summary>
        public override void SettingsChanged()
        {
            // Runs before the reset check, so weapon flags are current when inactive defs are
            // destroyed.
            ApplyChanges();
            // reset setting after use, complications with using HugsLib static creation
            if (nukeDisallowed)
            {
                // Cleared before the reset runs, so the next commit does not repeat it.
                nukeDisallowed.Value = false;
                NukeDisallowed();
            }
        }

        /// <summary>
        /// Function that applies all necessary changes based off of settings. Updates weapons to use selected translations, allow/disallow recipes, and update menu options
        /// </summary>
        public static void ApplyChanges()
        {
            InjectionManager.ApplyTranslations(selectedTranslation.StringValue);
            ApplyWeaponDisplacement(removeInactive.Value);
            // Must follow ApplyWeaponDisplacement, because the predicate reads the menuHidden
            // values just set there.
            InjectionManager.ToggleCategorization(categorize.Value, x => !x.menuHidden);
            ApplyCraftability(canBeCrafted.Value);
          
            // Rebuilds the weapon pool so the new generateAllowChance values take effect.
            PawnWeaponGenerator.Reset();
        }

        /// <summary>
        /// Custom function that is called instead of at start to ensure ordering is correct for catCountCache. Must set fullyInitialized = false; first for list updating order
        /// </summary>
        public static void InitializeChanges()
        {
            // Unlike ApplyChanges, the list is first pressed into the defs, craftability runs
            // before displacement, and categorization uses the accept-all overload.
            gunList.Value.PressChangesIntoDefs();
            InjectionManager.ApplyTranslations(selectedTranslation.StringValue);
            ApplyCraftability(canBeCrafted.Value);
            ApplyWeaponDisplacement(removeInactive.Value);
            InjectionManager.ToggleCategorization(categorize.Value);
            PawnWeaponGenerator.Reset();
            // Set last, so anything that checks it sees initialization only once every step above
            // has finished.
            fullyInitialized = true;
        }

        /// <summary>
        /// Function that destroys all physical sightings of inactive weapon, to prevent hidden weapon spamming.
        /// </summary>
        private void NukeDisallowed()
        {
            // Remembers the global flag and enables it so Destroy also works on non-destroyable
            // things; it is restored at the end.
            bool previous = Thing.allowDestroyNonDestroyable;
            Thing.allowDestroyNonDestroyable = true;
            var listerThingsDestroyed = 0;
            var inventoryThingsDestroyed = 0;
            var equipmentThingsDestroyed = 0;
            // The lambda always returns true, so All visits every inactive def like a foreach.
            gunList.Value.inactiveDefs.All(x =>
            {
                // destroy things on ground                    
                List<Thing> toDestroy = Find.Maps.SelectMany(y => y.listerThings.AllThings.Where(z => z.def == x)).ToList();
                // The list is a ToList copy, so destroying items does not alter the collection
                // being read.
                for (int i = toDestroy.Count - 1; i >= 0; i--)
                {
                    toDestroy[i].Destroy();
                    listerThingsDestroyed += 1;
                }

                // destroy things in other's inventory and equipment
                List<Pawn> toSearch = Find.WorldPawns.AllPawnsAliveOrDead.Concat(Find.Maps.SelectMany(y => y.mapPawns.AllPawns)).ToList();
                foreach (Pawn pawn in toSearch)
                {
                    if ((pawn.inventory != null) && (pawn.inventory.innerContainer != null) && pawn.inventory.innerContainer.Contains(x))
                    {
                        // The counter rises once per pawn, not per item; a pawn carrying three
                        // copies counts as one.
                        pawn.inventory.innerContainer.RemoveAll(t => t.def == x);
                        inventoryThingsDestroyed += 1;
                    }
                    // equipment
                    if ((pawn.equipment != null) && (pawn.equipment.Primary != null) && (pawn.equipment.Primary.def != null) && (pawn.equipment.Primary.def == x))
                    {
                        // Destroys all of the pawn's equipment, not only the matching primary, and
                        // counts one per pawn.
                        pawn.equipment.DestroyAllEquipment();
                        equipmentThingsDestroyed+=1;
                    }
                }
                return true;
            });
                
            // Logs the total followed by the ground, inventory and equipment counts.
            Log.Message("RF_ToggleClearDisallowed_Report".Translate(listerThingsDestroyed + inventoryThingsDestroyed + equipmentThingsDestroyed, listerThingsDestroyed, inventoryThingsDestroyed, equipmentThingsDestroyed).ToString());
            Thing.allowDestroyNonDestroyable = previous;
        }
    }
}

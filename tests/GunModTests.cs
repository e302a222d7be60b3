/*
 * Tests drive GunMod the way a player would, through a host that opens the mod settings and the
 * weapon list, clicks labelled controls and closes windows. After each step they check the game's
 * defs, recipes, categories, bills, pawn weapon pool, messages and log lines. All tests share one
 * game in the "Game" collection, so state left by one test would carry into the next. The weapon
 * list only changes defs when its window closes, while the settings toggles take effect on the
 * click itself.
 */
using System;
using System.IO;
using System.Linq;
using GunMod;
using HugsLib;
using RimWorld;
using StandIn;
using UnityEngine;
using Verse;
using Xunit;
using static Tests.GameFixture;

namespace Tests
{
    /// <summary>
    /// GunMod's jobs, driven as a player would through the settings page and the weapon list.
    /// Each test leaves every weapon allowed and the settings as they were.
    /// </summary>
    [Collection("Game")]
    public class GunModTests : IDisposable
    {
        /// <summary>
        /// Closing everything first makes the weapon list open fresh. The list is then closed again
        /// because "Allow all" only reaches the defs on close. Settings toggles are not reset here:
        /// each test that flips one flips it back itself.
        /// </summary>
        public void Dispose()
        {
            CloseAll();
            OpenGunList();
            Host.Click("Allow all");
            CloseAll();
            Host.EndGame();
        }

        [Fact]
        public void StartRegistersTheSettingsAndSortsTheListedWeapons()
        {
            HugsLibController.OpenModSettings();
            string screen = Host.Screen();
            // The settings page shows each setting together with its starting value.
            foreach (string setting in new[] { "Remove disallowed weapons: False", "Weapons can be crafted: True", "Sort weapons into categories: True", "Weapon names: As the game names them", "Weapon list" })
            {
                Assert.Contains(setting, screen);
            }

            ThingDef autopistol = Thing("Gun_Autopistol");
            Assert.Contains(Category("Pistols"), autopistol.thingCategories);
            Assert.Equal(new[] { "SimpleGun" }, autopistol.weaponTags);
            // Start logs an error naming GunModMCM_Nowhere, but the other weapons are still
            // sorted.
            Assert.Contains(Log.Lines, x => x.StartsWith("Error") && x.Contains("GunModMCM_Nowhere"));
            // The rocket ends up in two categories, WeaponsRanged and Launchers, in that order.
            Assert.Equal(new[] { Category("WeaponsRanged"), Category("Launchers") }, Thing("Gun_Rocket").thingCategories);
            // The names are ordered before comparing, so the check does not depend on the order of
            // the list.
            Assert.Equal(new[] { "Gun_Autopistol", "Gun_BoltActionRifle", "Gun_ChargeRifle", "Gun_Revolver", "Gun_Rocket" }, FuzzyGunList.cacheParentList.Select(x => x.defName).OrderBy(x => x));
        }

        [Fact]
        public void GunListShowsCountedCategoriesAndTogglesAWeaponAppliedOnClose()
        {
            HugsLibController.OpenModSettings();
            Assert.True(Host.Click("Open weapon list"));
            // The label counts allowed weapons over listed weapons in the category.
            Assert.Contains("Ranged (5/5)", Host.Screen());
            // Tooltips name the mod that defines each category, in brackets.
            Assert.Contains(Host.Tips, x => x.Text == "[Core]: Ranged");
            Assert.Contains(Host.Tips, x => x.Text == "[TestMod]: Pistols");
            // Collapsing Ranged hides its rows, and expanding it again is needed so that the
            // weapon rows below can be clicked.
            Host.Click("- Ranged");
            Assert.DoesNotContain("Revolver", Host.Screen());
            Host.Click("+ Ranged");

            // The click shows at once in the count and the row colour, but generateAllowChance
            // stays 1 until the window closes.
            Host.Click("Bolt-action rifle");
            Assert.Contains("Ranged (4/5)", Host.Screen());
            Assert.Contains(Host.Drawn, x => x.Text == "Bolt-action rifle" && x.Color == Dialog_GunList.InactiveColor);
            Assert.Equal(1f, Thing("Gun_BoltActionRifle").generateAllowChance);
            Host.CloseTopWindow();
            Assert.Equal(0f, Thing("Gun_BoltActionRifle").generateAllowChance);
            // Once applied, the rifle is also gone from the pool that pawns draw their weapons
            // from.
            Assert.DoesNotContain(Thing("Gun_BoltActionRifle"), PawnWeaponGenerator.allWeapons);
        }

        [Fact]
        public void GunListClicksOnCategoriesClearAllAndAllowAllKeepPawnKindsArmedOrWarn()
        {
            OpenGunList();
            // Clicking a category label toggles every weapon in it, and a second click allows them
            // again.
            Host.Click("Pistols");
            Assert.False(GunModMenu.gunList.Value.Allows(Thing("Gun_Autopistol")));
            Host.Click("Pistols");
            Assert.True(GunModMenu.gunList.Value.Allows(Thing("Gun_Autopistol")));

            // Clear all does not empty the list. It keeps the charge rifle and revolver so that
            // pawn kinds stay armed, and it posts this message.
            Host.Click("Clear all");
            Assert.Contains("Some weapons were kept so that every kind of pawn keeps a weapon.", Messages.Shown);
            Assert.Equal(new[] { "Gun_ChargeRifle", "Gun_Revolver" }, FuzzyGunList.cacheParentList.Where(GunModMenu.gunList.Value.Allows).Select(x => x.defName).OrderBy(x => x));
            Host.Click("Allow all");
            Assert.Empty(GunModMenu.gunList.Value.inactiveDefs);

            // The autopistol still carries the SimpleGun tag, so disallowing these two draws
            // nothing in red.
            Host.Click("Revolver");
            Host.Click("Bolt-action rifle");
            Assert.DoesNotContain(Host.Drawn, x => x.Color == Color.red);
            // With the autopistol gone too, SimpleGun has no weapon left, so a red warning line
            // appears and the Revolver row turns red.
            Host.Click("Autopistol");
            Assert.Contains(Host.Drawn, x => x.Text.StartsWith("No weapon is left for the weapon tag SimpleGun;") && x.Color == Color.red);
            Assert.Contains(Host.Drawn, x => x.Text == "Revolver" && x.Color == Color.red);
        }

        [Fact]
        public void DisallowedWeaponIsLimitedOrRemovedAndAllowingRestoresIt()
        {
            ThingDef rifle = Thing("Gun_BoltActionRifle");
            OpenGunList();
            Host.Click("Bolt-action rifle");
            CloseAll();
            // With removal off, disallowing only stops generation: the rifle stays sellable,
            // visible in menus and keeps its cost.
            Assert.Equal((0f, Tradeability.Sellable, false, 1), (rifle.generateAllowChance, rifle.tradeability, rifle.menuHidden, rifle.costList.Count));

            HugsLibController.OpenModSettings();
            // With removal on, the disallowed rifle is stripped: hidden, not saveable, destroyed
            // on drop, not equippable, not tradeable, with empty cost and smelt lists.
            Host.Click("Remove disallowed weapons");
            CloseAll();
            Assert.Equal((true, false, true, EquipmentType.None, Tradeability.None, 0, 0), (rifle.menuHidden, rifle.isSaveable, rifle.destroyOnDrop, rifle.equipmentType, rifle.tradeability, rifle.costList.Count, rifle.smeltProducts.Count));

            OpenGunList();
            Host.Click("Bolt-action rifle");
            // Closing only the list returns to the settings page, where removal is then turned
            // off.
            Host.CloseTopWindow();
            Host.Click("Remove disallowed weapons");
            CloseAll();
            // Allowing the rifle and turning removal off restores every value, including one cost
            // entry of 60 and one smelt product of 20.
            Assert.Equal((1f, false, true, false, EquipmentType.Primary, Tradeability.All, 60, 20), (rifle.generateAllowChance, rifle.menuHidden, rifle.isSaveable, rifle.destroyOnDrop, rifle.equipmentType, rifle.tradeability, rifle.costList.Single().count, rifle.smeltProducts.Single().count));
        }

        [Fact]
        public void CraftingFollowsTheListAndTheSettingAndWithdrawnBillsAreDeleted()
        {
            ThingDef tableDef = Thing("TableMachining");
            RecipeDef makeRifle = DefDatabase<RecipeDef>.GetNamed("Make_Gun_BoltActionRifle");
            RecipeDef makeRevolver = DefDatabase<RecipeDef>.GetNamed("Make_Gun_Revolver");
            // StartGame returns the map, and the machining table is spawned on it so that bills
            // can be added.
            Building_WorkTable table = (Building_WorkTable)Host.Spawn("TableMachining", new IntVec3(3, 0, 3), Host.StartGame());
            // The two rifle bills check that every bill for a withdrawn recipe is deleted, not
            // just the first.
            foreach (RecipeDef recipe in new[] { makeRifle, makeRifle, makeRevolver })
            {
                table.BillStack.AddBill(new Bill { recipe = recipe });
            }
            Assert.Contains(makeRifle, tableDef.AllRecipes);

            OpenGunList();
            Host.Click("Bolt-action rifle");
            Host.CloseTopWindow();
            // Disallowing the rifle removes its recipe from the table and deletes both rifle
            // bills, which leaves the revolver bill alone at index 0.
            Assert.Empty(makeRifle.recipeUsers);
            Assert.DoesNotContain(makeRifle, tableDef.AllRecipes);
            Assert.Equal(makeRevolver, table.BillStack[0].recipe);
            Assert.Equal(1, table.BillStack.Count);

            // Turning crafting off empties the table's recipes. Turning it on again brings back
            // only allowed weapons, so the rifle recipe stays off.
            Host.Click("Weapons can be crafted");
            Assert.Empty(makeRevolver.recipeUsers);
            Assert.Empty(tableDef.AllRecipes);
            Host.Click("Weapons can be crafted");
            Assert.Equal(new[] { tableDef }, makeRevolver.recipeUsers);
            Assert.Empty(makeRifle.recipeUsers);

            // The settings page is still open, so the list is opened from it directly, and
            // CloseAll applies the re-allowed rifle.
            Host.Click("Open weapon list");
            Host.Click("Bolt-action rifle");
            CloseAll();
            Assert.Equal(new[] { tableDef }, makeRifle.recipeUsers);
            Assert.Contains(makeRifle, tableDef.AllRecipes);
        }

        [Fact]
        public void CategorizationSortsOrFlattensAndHidesCategoriesOfHiddenWeapons()
        {
            ThingCategoryDef ranged = Category("WeaponsRanged");
            ThingCategoryDef pistols = Category("Pistols");
            ThingDef autopistol = Thing("Gun_Autopistol");
            // By default Pistols sits under Ranged, and the autopistol is listed only in Pistols.
            Assert.Equal((true, false, true), (ranged.childCategories.Contains(pistols), ranged.childThingDefs.Contains(autopistol), pistols.childThingDefs.Contains(autopistol)));

            HugsLibController.OpenModSettings();
            // Turning sorting off flattens the tree, moving the autopistol up into Ranged. Turning
            // it back on reverses that.
            Host.Click("Sort weapons into categories");
            Assert.Equal((false, true), (ranged.childCategories.Contains(pistols), ranged.childThingDefs.Contains(autopistol)));
            Host.Click("Sort weapons into categories");
            Assert.Equal((true, false), (ranged.childCategories.Contains(pistols), ranged.childThingDefs.Contains(autopistol)));

            // With removal on, disallowing the only pistol drops Pistols from under Ranged.
            Host.Click("Remove disallowed weapons");
            Host.Click("Open weapon list");
            Host.Click("Autopistol");
            Host.CloseTopWindow();
            Assert.DoesNotContain(pistols, ranged.childCategories);
            // Merely opening the list puts Pistols back under Ranged, before anything is allowed.
            Host.Click("Open weapon list");
            Assert.Contains(pistols, ranged.childCategories);
            Host.Click("Autopistol");
            Host.CloseTopWindow();
            // After the autopistol is allowed again and removal is turned off, Pistols stays in
            // place.
            Host.Click("Remove disallowed weapons");
            Assert.Contains(pistols, ranged.childCategories);
        }

        [Fact]
        public void DesignationSchemeRelabelsWeaponsAndRecipesAndKeepsLabelsWithoutText()
        {
            ThingDef revolver = Thing("Gun_Revolver");
            Assert.Equal("Revolver", revolver.LabelCap);
            HugsLibController.OpenModSettings();
            // Each click moves to the next naming scheme, and the first click gives Simple.
            Host.Click("Weapon names");
            Assert.Contains("Weapon names: Simple", Host.Screen());
            Assert.Equal("Simple revolver", revolver.LabelCap);
            RecipeDef makeRevolver = DefDatabase<RecipeDef>.GetNamed("Make_Gun_Revolver");
            // Recipe labels and job strings follow the renamed weapon.
            Assert.Equal(("Make simple revolver", "Making simple revolver."), (makeRevolver.LabelCap.ToString(), makeRevolver.jobString));
            // The scheme has no text for the autopistol, so it keeps the game's label and an error
            // naming it is logged.
            Assert.Equal("autopistol", Thing("Gun_Autopistol").label);
            Assert.Contains(Log.Lines, x => x.StartsWith("Error") && x.Contains("\"Gun_Autopistol\""));

            // Four more clicks make five in all, bringing the names back to the game's own.
            for (int i = 0; i < 4; i++)
            {
                Host.Click("Weapon names");
            }
            Assert.Equal("Revolver", revolver.LabelCap);
        }

        [Fact]
        public void PurgeIsShownInPlayArmedByAClickAndDestroysDisallowedWeaponsOnClose()
        {
            ThingDef chargeRifle = Thing("Gun_ChargeRifle");
            HugsLibController.OpenModSettings();
            // The purge control is missing from the settings page until a game is running.
            Assert.DoesNotContain("Destroy disallowed weapons", Host.Screen());
            Map map = Host.StartGame();
            // Four charge rifles are placed: one on the ground, one in a world pawn's inventory,
            // one equipped by a world pawn and one equipped by a spawned colonist.
            Thing onGround = Host.Spawn("Gun_ChargeRifle", new IntVec3(4, 0, 4), map);
            Pawn carrier = (Pawn)ThingMaker.MakeThing(Thing("Human"));
            carrier.inventory.innerContainer.Add(ThingMaker.MakeThing(chargeRifle));
            Pawn wielder = (Pawn)ThingMaker.MakeThing(Thing("Human"));
            wielder.equipment.Primary = (ThingWithComps)ThingMaker.MakeThing(chargeRifle);
            Find.WorldPawns.AllPawnsAliveOrDead.AddRange(new[] { carrier, wielder });
            Pawn colonist = (Pawn)Host.Spawn("Human", new IntVec3(5, 0, 5), map);
            colonist.equipment.Primary = (ThingWithComps)ThingMaker.MakeThing(chargeRifle);

            Host.Click("Open weapon list");
            Host.Click("Charge rifle");
            Host.CloseTopWindow();
            Assert.Contains("Destroy disallowed weapons", Host.Screen());
            // Clicking only arms the purge, shown by the red "Armed" label. Closing the settings
            // window carries it out.
            Host.Click("Destroy");
            Assert.Contains(Host.Drawn, x => x.Text.StartsWith("Armed") && x.Color == Color.red);
            Host.CloseTopWindow();

            Assert.Equal((true, 0, null, null), (onGround.Destroyed, carrier.inventory.innerContainer.Count, wielder.equipment.Primary, colonist.equipment.Primary));
            // Both equipped rifles count as equipped, world pawn and colonist alike, so the total
            // is 1 + 1 + 2 = 4.
            Assert.Equal("Message: Destroyed 4 disallowed weapons: 1 on maps, 1 in inventories, 2 equipped.", Log.Lines.Last());
            HugsLibController.OpenModSettings();
            // After running once, the purge is disarmed.
            Assert.DoesNotContain("Armed", Host.Screen());
        }

        [Fact]
        public void DisallowedWeaponsAreSavedAndDisallowedAgainAtTheNextStart()
        {
            ThingDef chargeRifle = Thing("Gun_ChargeRifle");
            OpenGunList();
            Host.Click("Charge rifle");
            CloseAll();
            // On close, the defNames of disallowed weapons are written to the settings file.
            Assert.Contains("Gun_ChargeRifle", File.ReadAllText(HugsLibController.SettingsFilePath));

            // A new start finds the defs as the game loads them.
            GunModMenu.gunList.Value.inactiveDefs.Clear();
            // Applying an empty list puts generateAllowChance back to 1, as a fresh load would
            // have it.
            GunModMenu.ApplyChanges();
            Assert.Equal(1f, chargeRifle.generateAllowChance);
            // Start reads the saved list back and disallows the charge rifle again.
            HugsLibController.Start();

            Assert.False(GunModMenu.gunList.Value.Allows(chargeRifle));
            Assert.Equal(0f, chargeRifle.generateAllowChance);
        }
    }
}

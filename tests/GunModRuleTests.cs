/*
 * Checks GunMod's rules against the shared fixture's defs: weapon tag counts and removal modes,
 * recursive category walks with pruning predicates, two-way def and category links, and the
 * snapshots used to undo changes. The tests share the static WeaponTagCaching state and the
 * fixture's def database, so each test sets up what it asserts on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GunMod;
using RimWorld;
using Verse;
using Xunit;
using static Tests.GameFixture;

namespace Tests
{
    /// <summary>
    /// The rules that GunMod's jobs rest on: weapon tag counts, category walks and edits, and
    /// the snapshots that undo changes.
    /// </summary>
    [Collection("Game")]
    public class GunModRuleTests
    {
        [Fact]
        public void WeaponTagRemovalKeepsEveryPawnKindArmedUnlessForcedAndNamesMissingTags()
        {
            WeaponTagCaching.Initialize(Enumerable.Empty<ThingDef>());
            ThingDef charge = Thing("Gun_ChargeRifle");
            ThingDef revolver = Thing("Gun_Revolver");
            List<ThingDef> list = new List<ThingDef> { charge, revolver };

            // CheckRemovability only reports and leaves the counts alone: Villager stays at 3 and
            // Mercenary at 1.
            Assert.False(WeaponTagCaching.AttemptRemove(ref list, WeaponTagRemoveMode.CheckRemovability));
            Assert.Equal((3, 1), (WeaponTagCaching.ParentCounts["Villager"], WeaponTagCaching.ParentCounts["Mercenary"]));
            // SkipNonRemovable is expected to leave the list holding just the revolver, dropping
            // Villager from 3 to 2 while Mercenary stays at 1.
            Assert.False(WeaponTagCaching.AttemptRemove(ref list, WeaponTagRemoveMode.SkipNonRemovable));
            Assert.Equal(new[] { revolver }, list);
            Assert.Equal((2, 1), (WeaponTagCaching.ParentCounts["Villager"], WeaponTagCaching.ParentCounts["Mercenary"]));
            Assert.True(WeaponTagCaching.AttemptRemove(Thing("Gun_Rocket"), WeaponTagRemoveMode.SkipNonRemovable));
            Assert.Empty(WeaponTagCaching.MissingTags);

            List<ThingDef> forced = new List<ThingDef> { charge };
            // ForceRemove still returns false for the charge rifle but records its tag as missing.
            Assert.False(WeaponTagCaching.AttemptRemove(ref forced, WeaponTagRemoveMode.ForceRemove));
            Assert.Equal("SpacerGun", WeaponTagCaching.MissingTagString());
            forced = new List<ThingDef> { Thing("Gun_BoltActionRifle"), Thing("Gun_Autopistol") };
            WeaponTagCaching.AttemptRemove(ref forced, WeaponTagRemoveMode.ForceRemove);
            // Missing tags accumulate across calls and are joined with " and ".
            Assert.Equal("SpacerGun and SimpleGun", WeaponTagCaching.MissingTagString());
            // An undefined mode value must throw rather than fall through silently.
            Assert.Throws<ArgumentException>(() => WeaponTagCaching.AttemptRemove(ref forced, (WeaponTagRemoveMode)7));

            // Adding the weapons back is expected to clear every missing tag.
            WeaponTagCaching.Add(forced.Concat(new[] { charge, revolver }));
            Assert.Empty(WeaponTagCaching.MissingTags);
        }

        [Fact]
        public void CategoryWalksPruneAtAFailingChildButAlwaysYieldTheRoot()
        {
            ThingCategoryDef weapons = Category("Weapons");
            ThingCategoryDef ranged = Category("WeaponsRanged");
            ThingCategoryDef pistols = Category("Pistols");
            ThingCategoryDef launchers = Category("Launchers");

            // Descendant walks exclude the category they start from.
            Assert.Equal(new[] { launchers, pistols, ranged }, weapons.DescendantCategoryDefs(x => true).OrderBy(x => x.defName));
            // A false predicate on WeaponsRanged prunes that branch, so Pistols and Launchers
            // below it are never reached.
            Assert.Empty(weapons.DescendantCategoryDefs(x => x != ranged));
            // The root is yielded even when the predicate rejects everything.
            Assert.Equal(new[] { weapons }, weapons.ThisAndDescendantCategoryDefs(x => false));
            // Pistols' parent is the mod's GunModMCM_WeaponsRanged category, not WeaponsRanged.
            Assert.Equal(new[] { pistols, Category("GunModMCM_WeaponsRanged") }, pistols.ThisAndParents());
            Assert.Equal(new[] { Thing("Gun_Autopistol") }, ranged.DescendantThingDefs(x => true, x => x == pistols));
            // Only categories on a path to a matching thing are kept: WeaponsRanged and Pistols,
            // for the autopistol.
            Assert.Equal(new[] { ranged, pistols }, ranged.EffectiveCategoryDefs(x => x.defName == "Gun_Autopistol", x => true));
            // The start category is returned even when no thing matches.
            Assert.Equal(new[] { launchers }, launchers.EffectiveCategoryDefs(x => false, x => true));
            Assert.Equal(new[] { weapons }, weapons.EffectiveCategoryDefs(x => true, x => x != ranged));
        }

        [Fact]
        public void CategoryHandlerLinksBothSidesOnceAndHidesByDefName()
        {
            // These defs are built locally, so the links made here never touch the fixture's
            // database.
            ThingCategoryDef cat = new ThingCategoryDef { defName = "TestCategory" };
            ThingCategoryDef child = new ThingCategoryDef { defName = "TestChild" };
            ThingDef def = new ThingDef { defName = "TestGun", thingCategories = new List<ThingCategoryDef>() };

            CategoryHandler.AssociateDefAndCategory(def, cat);
            // The second call must not add a duplicate link on either side.
            CategoryHandler.AssociateDefAndCategory(def, cat);
            CategoryHandler.ChangeDefVisibility(def, cat, true);
            Assert.Equal((1, 1), (def.thingCategories.Count, cat.childThingDefs.Count));
            // A different ThingDef object with the same defName is removed, so hiding matches by
            // defName rather than by reference.
            CategoryHandler.ChangeDefVisibility(new ThingDef { defName = "TestGun" }, cat, false);
            Assert.Empty(cat.childThingDefs);

            CategoryHandler.ChangeCategoryVisibility(cat, child, true);
            CategoryHandler.ChangeCategoryVisibility(cat, child, true);
            Assert.Equal(new[] { child }, cat.childCategories);
            CategoryHandler.ChangeCategoryVisibility(cat, new ThingCategoryDef { defName = "TestChild" }, false);
            Assert.Empty(cat.childCategories);
            cat.childCategories = null;
            // ShowCategories on a null childCategories list leaves it null instead of creating
            // one.
            CategoryHandler.ShowCategories(cat, child);
            Assert.Null(cat.childCategories);
        }

        [Fact]
        public void SnapshotsCopyTheDefsListsAndNameTheModThatHoldsThem()
        {
            ThingDef rifle = Thing("Gun_BoltActionRifle");
            DefPreviousProperties snapshot = new DefPreviousProperties(rifle);
            Assert.Equal(("Core", 1f, Tradeability.All), (snapshot.modName, snapshot.generateAllowChance, snapshot.tradeability));
            // The snapshot's lists must be new objects, so later edits to the def cannot alter the
            // values that an undo restores.
            Assert.NotSame(rifle.costList, snapshot.costList);
            Assert.NotSame(rifle.recipeMaker.recipeUsers, snapshot.recipeUsers);
            Assert.Equal(new[] { Thing("TableMachining") }, snapshot.recipeUsers);
            // The charge rifle has no recipe users, so its snapshot keeps null.
            Assert.Null(new DefPreviousProperties(Thing("Gun_ChargeRifle")).recipeUsers);
            Assert.Equal("TestMod", DefPropertyCaching.GetDef(Thing("Gun_Autopistol")).modName);
            Assert.Equal(("TestMod", "Core"), (CatPropertyCaching.GetDef(Category("Pistols")).modName, CatPropertyCaching.GetDef(Category("Weapons")).modName));

            Assert.Throws<ArgumentException>(() => new DefPreviousProperties(null));
            // A def that belongs to no loaded mod cannot be snapshotted.
            Assert.Throws<InvalidOperationException>(() => new DefPreviousProperties(new ThingDef { defName = "FromNoMod" }));
            Assert.Throws<ArgumentException>(() => ((Tradeability)9).DeepCopy());
            Assert.Throws<ArgumentException>(() => ((EquipmentType)9).DeepCopy());
        }
    }
}

// Stand-in for the game's def classes (Verse): the data types that mod XML fills, their
// databases, and what the game derives from them after loading.
using System;
using System.Collections.Generic;
using System.Linq;
using RimWorld;
using UnityEngine;

namespace Verse
{
    public class Def
    {
        public string defName;
        public string label;
        private TaggedString cachedLabelCap;

        public TaggedString LabelCap
        {
            get
            {
                // The game's LabelCap returns null for a def without a label; this stub
                // capitalizes whatever label holds.
                if (cachedLabelCap.RawText.NullOrEmpty())
                {
                    cachedLabelCap = label.CapitalizeFirst();
                }
                return cachedLabelCap;
            }
        }

        public override string ToString() => defName;
    }

    public enum EquipmentType
    {
        None,
        Primary
    }

    public class ThingDef : Def
    {
        public Type thingClass;
        public int maxHitPoints = 100;
        public bool destroyable = true;
        public float altitude;
        public EquipmentType equipmentType;
        public Tradeability tradeability = Tradeability.All;
        public float generateAllowChance = 1f;
        public float generateCommonality = 1f;
        public bool destroyOnDrop;
        public bool isSaveable = true;
        public bool menuHidden;
        public List<string> weaponTags;
        public List<ThingCategoryDef> thingCategories;
        public List<ThingDefCountClass> smeltProducts;
        public List<ThingDefCountClass> costList;
        public ProjectileProperties projectile;
        public StuffProperties stuffProps;
        public IngestibleProperties ingestible;
        public BuildingProperties building;
        public RecipeMakerProperties recipeMaker;
        private List<RecipeDef> allRecipesCached;

        public float Altitude => altitude;

        /// <summary>
        /// No graphics are loaded, so there is no icon material.
        /// </summary>
        public Material DrawMatSingle => null;

        /// <summary>
        /// The recipes whose users include this def, cached until the private field is cleared.
        /// </summary>
        public List<RecipeDef> AllRecipes
        {
            get
            {
                // Only the recipeUsers of RecipeDefs are searched. The game's AllRecipes also adds
                // the def's own recipes list, which this ThingDef lacks.
                if (allRecipesCached == null)
                {
                    allRecipesCached = DefDatabase<RecipeDef>.AllDefs.Where(x => x.recipeUsers != null && x.recipeUsers.Contains(this)).ToList();
                }
                return allRecipesCached;
            }
        }
    }

    public class ThingDefCountClass
    {
        public ThingDef thingDef;
        public int count;
    }

    public class ProjectileProperties
    {
        public DamageDef damageDef;
        public int damageAmountBase = 10;
        public float armorPenetrationBase;
        public float explosionRadius;
        /// <summary>
        /// Hundredths of a cell a tick.
        /// </summary>
        public float speed = 100f;
    }

    public class StuffProperties
    {
    }

    public class IngestibleProperties
    {
    }

    public class BuildingProperties
    {
        public ThingDef turretGunDef;
    }

    public class RecipeMakerProperties
    {
        public List<ThingDef> recipeUsers;
    }

    public class RecipeDef : Def
    {
        public string jobString;
        public List<ThingDef> recipeUsers;
    }

    public class DamageDef : Def
    {
    }

    public class SoundDef : Def
    {
    }

    public class PawnKindDef : Def
    {
        public List<string> weaponTags;
        public List<PawnKindLifeStage> lifeStages;
    }

    public class PawnKindLifeStage
    {
        public BodyPartToDrop butcherBodyPart;
    }

    public class BodyPartToDrop
    {
        public ThingDef thing;
    }

    public class ThingCategoryDef : Def
    {
        public ThingCategoryDef parent;
        public List<ThingCategoryDef> childCategories = new List<ThingCategoryDef>();
        public List<ThingDef> childThingDefs = new List<ThingDef>();
        public TreeNode_ThingCategory treeNode;

        public IEnumerable<ThingCategoryDef> Parents
        {
            get
            {
                for (ThingCategoryDef cat = parent; cat != null; cat = cat.parent)
                {
                    yield return cat;
                }
            }
        }

        /// <summary>
        /// Reads the child lists as they are now, so a def listed twice in the tree comes twice.
        /// </summary>
        public IEnumerable<ThingDef> DescendantThingDefs => childThingDefs.Concat(childCategories.SelectMany(x => x.DescendantThingDefs));

        public static ThingCategoryDef Named(string defName) => DefDatabase<ThingCategoryDef>.GetNamed(defName);
    }

    public class TreeNode
    {
        public int nestDepth;
        public int openBits;

        public virtual string LabelCap => "";

        public bool IsOpen(int mask) => (openBits & mask) != 0;

        public void SetOpen(int mask, bool open)
        {
            openBits = open ? openBits | mask : openBits & ~mask;
        }
    }

    public class TreeNode_ThingCategory : TreeNode
    {
        public ThingCategoryDef catDef;

        public TreeNode_ThingCategory(ThingCategoryDef def)
        {
            catDef = def;
        }

        public IEnumerable<TreeNode_ThingCategory> ChildCategoryNodes => catDef.childCategories.Select(x => x.treeNode);

        public override string LabelCap => catDef.LabelCap;
    }

    public static class DefDatabase<T> where T : Def
    {
        private static readonly List<T> defsList = new List<T>();
        private static readonly Dictionary<string, T> defsByName = new Dictionary<string, T>();

        public static IEnumerable<T> AllDefs => defsList;

        public static void Add(T def)
        {
            defsList.Add(def);
            defsByName[def.defName] = def;
        }

        public static T GetNamedSilentFail(string defName) => defsByName.TryGetValue(defName, out T def) ? def : null;

        public static T GetNamed(string defName, bool errorOnFail = true)
        {
            T def = GetNamedSilentFail(defName);
            if (def == null && errorOnFail)
            {
                Log.Error($"Failed to find {typeof(T).Name} named {defName}.");
            }
            return def;
        }
    }

    /// <summary>
    /// A value a def; a def never set reads as default(V).
    /// </summary>
    public class DefMap<D, V> where D : Def
    {
        /// <summary>
        /// Keyed by the def itself, so it accepts any def, even one added after the map was built.
        /// The game's DefMap is a list indexed by def index and sized to the def count when
        /// constructed.
        /// </summary>
        private readonly Dictionary<D, V> values = new Dictionary<D, V>();

        public V this[D def]
        {
            get => values.TryGetValue(def, out V value) ? value : default(V);
            set => values[def] = value;
        }
    }
}

// Stand-in for the game's mod loading (Verse): reads each mod folder's XML defs and keyed
// strings, resolves def references by defName, then builds what the game derives from them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace Verse
{
    public class ModContentPack
    {
        public string Name;
        public List<Def> AllDefs = new List<Def>();
        public List<Assembly> assemblies = new List<Assembly>();
    }

    public static class LoadedModManager
    {
        public static List<ModContentPack> RunningMods = new List<ModContentPack>();

        private static readonly List<Action> resolvers = new List<Action>();

        /// <summary>
        /// Host call: loads the mod folders in order. A folder's assembly is the one named like
        /// its .csproj, when the running program has it. Each XML element under Defs/ is one def,
        /// typed by its Class attribute or element name; Languages/English/Keyed/ holds strings.
        /// </summary>
        public static void LoadMods(params string[] folders)
        {
            foreach (string folder in folders)
            {
                ModContentPack pack = new ModContentPack { Name = Path.GetFileName(Path.GetFullPath(folder).TrimEnd('/')) };
                RunningMods.Add(pack);
                // The assembly is loaded by the name of each .csproj from the running program,
                // unlike the game, which loads a mod's compiled assemblies from its Assemblies
                // folder.
                foreach (string project in Directory.GetFiles(folder, "*.csproj"))
                {
                    pack.assemblies.Add(Assembly.Load(Path.GetFileNameWithoutExtension(project)));
                }
                foreach (XElement element in ReadAll(Path.Combine(folder, "Defs")))
                {
                    Def def = (Def)Activator.CreateInstance(ResolveType(element.Attribute("Class")?.Value ?? element.Name.LocalName));
                    Fill(def, element);
                    pack.AllDefs.Add(def);
                    Database(def.GetType()).GetMethod("Add").Invoke(null, new object[] { def });
                }
                // Only English keyed strings are read in this stub; the game reads the keyed
                // folder of the active language.
                foreach (XElement element in ReadAll(Path.Combine(folder, "Languages", "English", "Keyed")))
                {
                    Translator.keyed[element.Name.LocalName] = element.Value;
                }
            }
            resolvers.ForEach(x => x());
            resolvers.Clear();
            BuildImpliedData();
        }

        private static IEnumerable<XElement> ReadAll(string folder)
        {
            if (!Directory.Exists(folder))
            {
                return Enumerable.Empty<XElement>();
            }
            return Directory.GetFiles(folder, "*.xml", SearchOption.AllDirectories).OrderBy(x => x).SelectMany(x => XDocument.Load(x).Root.Elements());
        }

        /// <summary>
        /// Category tree and tree nodes, thing lists of categories, and a Make_ recipe with its
        /// own copy of the users for each def with a recipe maker.
        /// </summary>
        private static void BuildImpliedData()
        {
            foreach (ThingCategoryDef cat in DefDatabase<ThingCategoryDef>.AllDefs)
            {
                cat.treeNode = new TreeNode_ThingCategory(cat) { nestDepth = cat.Parents.Count() };
                cat.parent?.childCategories.Add(cat);
            }
            // Only Make_ recipes are generated here, unlike the game, which also generates other
            // implied defs such as corpses, meat, blueprints and frames.
            foreach (ThingDef def in DefDatabase<ThingDef>.AllDefs.ToList())
            {
                def.thingCategories?.ForEach(x => x.childThingDefs.Add(def));
                if (def.recipeMaker != null)
                {
                    DefDatabase<RecipeDef>.Add(new RecipeDef
                    {
                        defName = $"Make_{def.defName}",
                        label = "RecipeMake".Translate(def.label),
                        jobString = "RecipeMakeJobString".Translate(def.label),
                        recipeUsers = def.recipeMaker.recipeUsers.ListFullCopyOrNull()
                    });
                }
            }
        }

        /// <summary>
        /// The database of the def type that directly extends Def.
        /// </summary>
        private static Type Database(Type defType)
        {
            while (defType.BaseType != typeof(Def))
            {
                defType = defType.BaseType;
            }
            return typeof(DefDatabase<>).MakeGenericType(defType);
        }

        private static Type ResolveType(string name)
        {
            foreach (string candidate in new[] { name, "Verse." + name, "RimWorld." + name })
            {
                foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
                {
                    Type type = assembly.GetType(candidate);
                    if (type != null)
                    {
                        return type;
                    }
                }
            }
            throw new InvalidOperationException($"Could not find type {name}");
        }

        private static void Fill(object target, XElement element)
        {
            foreach (XElement child in element.Elements())
            {
                FieldInfo field = target.GetType().GetField(child.Name.LocalName, BindingFlags.Public | BindingFlags.Instance);
                if (field == null)
                {
                    Log.Error($"{target.GetType().Name} has no field {child.Name.LocalName}");
                    continue;
                }
                Read(field.FieldType, child, value => field.SetValue(target, value));
            }
        }

        /// <summary>
        /// Def references are set after all files are read; lists take their items from li.
        /// </summary>
        private static void Read(Type type, XElement element, Action<object> set)
        {
            string text = element.Value.Trim();
            if (typeof(Def).IsAssignableFrom(type))
            {
                resolvers.Add(() => set(Database(type).GetMethod("GetNamed").Invoke(null, new object[] { text, true })));
            }
            else if (type == typeof(string))
            {
                set(text);
            }
            else if (type == typeof(Type))
            {
                set(ResolveType(text));
            }
            else if (type.IsEnum)
            {
                set(Enum.Parse(type, text));
            }
            else if (type == typeof(FloatRange))
            {
                string[] parts = text.Split('~');
                set(new FloatRange(float.Parse(parts[0], CultureInfo.InvariantCulture), float.Parse(parts[1], CultureInfo.InvariantCulture)));
            }
            else if (type.IsPrimitive)
            {
                set(Convert.ChangeType(text, type, CultureInfo.InvariantCulture));
            }
            else if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList list = (IList)Activator.CreateInstance(type);
                foreach (XElement item in element.Elements("li"))
                {
                    Read(type.GetGenericArguments()[0], item, value => list.Add(value));
                }
                set(list);
            }
            else
            {
                object value = Activator.CreateInstance(element.Attribute("Class") != null ? ResolveType(element.Attribute("Class").Value) : type);
                Fill(value, element);
                set(value);
            }
        }
    }
}

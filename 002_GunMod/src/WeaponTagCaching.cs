/*
 * Tracks, for each pawn kind with weapon tags, how many weapon defs carry those tags, so that a
 * removal bringing a count to zero can be refused or reported. Initialize fills TagParents, which
 * maps a tag to pawn kind defNames, and ParentCounts once from the def databases, then removes the
 * defs it is given. Add raises the counts, and the AttemptRemove overloads check or lower them,
 * with the list and def forms passing down to the per-tag form. A change that could alter the set
 * of missing tags clears upToDate, and MissingTags rebuilds its query on the next read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Verse;

namespace GunMod
{
    /// <summary>
    /// CheckRemovability only tests a def, SkipNonRemovable removes the defs that pass the test,
    /// and ForceRemove removes without testing.
    /// </summary>
    public enum WeaponTagRemoveMode : byte
    {
        SkipNonRemovable = 0,
        CheckRemovability = 1,
        ForceRemove = 2
    }

    public static class WeaponTagCaching
    {

        public static Dictionary<string, List<string>> TagParents = new Dictionary<string, List<string>>();
        /// <summary>
        /// Per pawn kind defName, the sum over its distinct tags of the defs carrying each tag:
        /// with tags A and B, two defs carrying A and one carrying B, it starts at 3; a def
        /// carrying both counts twice.
        /// </summary>
        public static Dictionary<string, int> ParentCounts = new Dictionary<string, int>();


        private static IEnumerable<string> missingTags;
        private static bool upToDate = false;
        private static bool initialized = false;

        public static IEnumerable<string> MissingTags
        {
            get
            {
                if (!upToDate)
                {
                    // The query is deferred, so each enumeration reads the dictionaries as they
                    // are at that moment; upToDate only decides when the query object is rebuilt.
                    missingTags = (from x in TagParents
                                   where x.Value.Any(y => ParentCounts[y] == 0)
                                   select x.Key);
                    upToDate = true;
                }
                return missingTags;
            }
        }

        public static string MissingTagString()
        {
            // With missing tags A, B and C the result is "B, C", then the translated AndLower
            // text, then "A"; with none it is null.
            if (MissingTags != null && MissingTags.Count() > 1)
                return string.Join(", ", MissingTags.Skip(1).ToArray()) + " " + "AndLower".Translate() + " " + MissingTags.FirstOrDefault();
            else
                return MissingTags.FirstOrDefault();
        }

        public static void Initialize(IEnumerable<ThingDef> removeList)
        {
            if (!initialized)
            { DefDatabase<PawnKindDef>.AllDefs.Where(x => !x.weaponTags.NullOrEmpty()).All(y => { foreach (var weapontag in y.weaponTags.Distinct())
                    { if (!TagParents.ContainsKey(weapontag))
                        {
                            TagParents[weapontag] = new List<string>();
                        }

                        // Tags are taken distinct per pawn kind, so a kind appears at most once in
                        // a tag's parent list.
                        TagParents[weapontag].Add(y.defName);
                        if (!ParentCounts.ContainsKey(y.defName))
                        {
                            ParentCounts[y.defName] = 0;
                        }

                        // This counts every ThingDef carrying the tag; the removal at the end of
                        // Initialize then lowers the counts to the defs that remain.
                        ParentCounts[y.defName] += DefDatabase<ThingDef>.AllDefs.Count(x => !x.weaponTags.NullOrEmpty() ? x.weaponTags.Contains(weapontag) : false);
                    }
                    return true; } );
                // Set before the removal, so later calls skip the whole setup and also ignore
                // their removeList.
                initialized = true;
                upToDate = false;
                List<ThingDef> list = removeList.ToList();
                AttemptRemove(ref list, WeaponTagRemoveMode.ForceRemove);
            }
        }

        public static void Add(IEnumerable<ThingDef> enumerable)
        {
            // The lambda returns true so that All visits every def.
            enumerable.All(y => { Add(y); return true; });
        }

        public static void Add(ThingDef def)
        {
            if (def.weaponTags.NullOrEmpty())
                return;

            bool localUpToDate = true;

            // adds weapon's weapontags to WeaponTagCaching.ParentCounts dictionary
            foreach (var weapontag in def.weaponTags.Distinct())
            {
                if (WeaponTagCaching.TagParents.ContainsKey(weapontag))
                {
                    foreach (var parent in WeaponTagCaching.TagParents[weapontag])
                    {
                        WeaponTagCaching.ParentCounts[parent]++;
                        // The cache stays valid only if every raised count ended above 1, that is,
                        // was already at least 1; a count going from 0 to 1 can take a tag out of
                        // MissingTags.
                        localUpToDate = localUpToDate && WeaponTagCaching.ParentCounts[parent] > 1;
                    }
                }
            }

            // &= can clear upToDate but never set it.
            upToDate &= localUpToDate;
        }

        public static bool AttemptRemove(ref List<ThingDef> list, WeaponTagRemoveMode mode)
        {
            if (mode == WeaponTagRemoveMode.CheckRemovability)
            {
                foreach (var def in list)
                {
                    // Stops at the first def that fails; in this mode no count changes.
                    if (!AttemptRemove(def, mode))
                        return false;
                }
                return true;
            }
            else if (mode == WeaponTagRemoveMode.ForceRemove)
            {
                bool result = true;
                foreach (var def in list)
                {
                    // Every def is removed even after one fails; the result is false if any parent
                    // count reached zero or below.
                    result &= AttemptRemove(def, mode);
                }
                return result;
            }
            else if (mode == WeaponTagRemoveMode.SkipNonRemovable)
            {
                bool result = true;
                // Walks backwards so RemoveAt does not shift defs not yet visited; defs that
                // cannot be removed are taken out of the caller's list, leaving only those
                // removed.
                for (int i = list.Count - 1; i >= 0; i--)
                {
                    bool success = AttemptRemove(list[i], mode);
                    result &= success;

                    if (!success)
                        list.RemoveAt(i);
                }
                return result;
            }
            // Reached only for a byte value outside the three named modes.
            throw new ArgumentException();
        }

        public static bool AttemptRemove(ThingDef def, WeaponTagRemoveMode mode)
        {
            int count;
            if (def.weaponTags.NullOrEmpty())
                return true;

            if (mode == WeaponTagRemoveMode.ForceRemove)
            {
                bool result = true;
                foreach (var weaponTag in def.weaponTags.Distinct())
                {
                    result &= WeaponTagCaching.AttemptRemove(weaponTag);
                }
                return result;
            }
            else
            {
                // count starts at 2 and takes the lowest parent count over all the def's tags:
                // parents at 3 and 1 give 1, so the def is refused, as removing it would bring
                // that kind to 0.
                count = 2;
                foreach (var weapontag in def.weaponTags.Distinct()) // determines the minimum parentcount of the weapon's weapontags
                { if (TagParents.ContainsKey(weapontag))
                        TagParents[weapontag].All(y => { count = Math.Min(count, ParentCounts[y]); return true; });
                }
                if (count < 2) /// if parentcount less than two, weapontag cannot be removed
                    return false;

                // CheckRemovability returns true here without changing any count.
                if (mode == WeaponTagRemoveMode.SkipNonRemovable)
                {
                    //All Remove tags here
                    foreach (var weaponTag in (def.weaponTags.Distinct()))
                    {
                        WeaponTagCaching.AttemptRemove(weaponTag);
                    }
                }
                return true;
            }
        }

        public static bool AttemptRemove(string weaponTag)
        {
            if (WeaponTagCaching.TagParents.ContainsKey(weaponTag))
            {
                bool localUpToDate = true;
                // Every parent is decremented even after one reaches 0: counts of 1 and 4 become 0
                // and 3, and the result is false.
                WeaponTagCaching.TagParents[weaponTag].All(y =>
                {
                    WeaponTagCaching.ParentCounts[y]--;
                    localUpToDate = localUpToDate && WeaponTagCaching.ParentCounts[y] > 0;
                    return true;
                });
                upToDate &= localUpToDate;
                return localUpToDate;
            }
            else
            {
                // A tag no pawn kind uses affects no count and always counts as removable.
                return true;
            }
        }

    }
}

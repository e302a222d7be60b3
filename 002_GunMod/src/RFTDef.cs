/*
 * Extends ThingDef with a list of entries, each a category string with a list of target strings.
 */
using System.Collections.Generic;
using RimWorld;
using Verse;

namespace GunMod
{
    public class RFTDef : ThingDef
    {
        public List<Targets> CategoryLoader = new List<Targets>();

        public class Targets
        {
            public string category;
            public List<string> targets = new List<string>();
        };
    }
}

// Stand-in for the game's RimWorld namespace: work tables and bills, the weapon generator's list,
// motes, messages and the DefOf fields that the mods read.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Verse;

namespace RimWorld
{
    public enum Tradeability
    {
        None,
        Sellable,
        Buyable,
        All
    }

    public class Bill
    {
        public RecipeDef recipe;
    }

    public class BillStack
    {
        private readonly List<Bill> bills = new List<Bill>();

        public int Count => bills.Count;

        public Bill this[int index] => bills[index];

        public void AddBill(Bill bill) => bills.Add(bill);

        public void Delete(Bill bill) => bills.Remove(bill);
    }

    public interface IBillGiver
    {
        BillStack BillStack { get; }
    }

    public class Building_WorkTable : Building, IBillGiver
    {
        public BillStack BillStack { get; } = new BillStack();
    }

    public static class PawnWeaponGenerator
    {
        /// <summary>
        /// The weapons that pawns can be generated with, as of the last Reset.
        /// </summary>
        public static List<ThingDef> allWeapons = new List<ThingDef>();

        public static void Reset()
        {
            allWeapons = DefDatabase<ThingDef>.AllDefs.Where(x => x.equipmentType == EquipmentType.Primary && !x.weaponTags.NullOrEmpty() && x.generateAllowChance > 0f).ToList();
        }
    }

    public static class MoteMaker
    {
        public static void ThrowDustPuff(IntVec3 cell, Map map, float scale)
        {
            Vector3 loc = cell.ToVector3Shifted();
            if (!loc.ShouldSpawnMotesAt(map) || map.moteCounter.SaturatedLowPriority)
            {
                return;
            }
            MoteThrown mote = (MoteThrown)ThingMaker.MakeThing(ThingDefOf.Mote_DustPuff);
            mote.Scale = scale;
            mote.exactPosition = loc;
            mote.SetVelocity(Rand.Range(0, 360), Rand.Range(0.01f, 0.02f));
            GenSpawn.Spawn(mote, cell, map);
        }
    }

    public static class ThingDefOf
    {
        /// <summary>
        /// Looked up by name on every read; the game's DefOf classes hold plain fields bound once
        /// after the defs load.
        /// </summary>
        public static ThingDef Mote_Smoke => DefDatabase<ThingDef>.GetNamed("Mote_Smoke");

        public static ThingDef Mote_DustPuff => DefDatabase<ThingDef>.GetNamed("Mote_DustPuff");
    }

    public static class SoundDefOf
    {
        public static readonly SoundDef Checkbox_TurnedOn = new SoundDef { defName = "Checkbox_TurnedOn" };
        public static readonly SoundDef Checkbox_TurnedOff = new SoundDef { defName = "Checkbox_TurnedOff" };
    }

    public class MessageTypeDef : Def
    {
    }

    public static class MessageTypeDefOf
    {
        public static readonly MessageTypeDef RejectInput = new MessageTypeDef { defName = "RejectInput" };
    }

    public static class Messages
    {
        /// <summary>
        /// Every message shown since the start.
        /// </summary>
        public static readonly List<string> Shown = new List<string>();

        /// <summary>
        /// The type and historical arguments are ignored, and the text goes to a list and the
        /// console, while the game shows it on screen.
        /// </summary>
        public static void Message(string text, MessageTypeDef def, bool historical = true)
        {
            Shown.Add(text);
            Console.WriteLine($"[Message] {text}");
        }
    }
}

// Stand-in for the game's things and maps (Verse): spawning, damage, projectile flight and motes,
// kept plain; the host ticks the maps.
using System;
using System.Collections.Generic;
using System.Linq;
using RimWorld;
using UnityEngine;

namespace Verse
{
    public struct IntVec3 : IEquatable<IntVec3>
    {
        public int x;
        public int y;
        public int z;

        public IntVec3(int x, int y, int z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public Vector3 ToVector3Shifted() => new Vector3(x + 0.5f, y, z + 0.5f);

        public bool InBounds(Map map) => x >= 0 && z >= 0 && x < map.Size.x && z < map.Size.z;

        public bool Equals(IntVec3 other) => x == other.x && y == other.y && z == other.z;

        public override bool Equals(object obj) => obj is IntVec3 other && Equals(other);

        public override int GetHashCode() => HashCode.Combine(x, y, z);

        public static bool operator ==(IntVec3 a, IntVec3 b) => a.Equals(b);

        public static bool operator !=(IntVec3 a, IntVec3 b) => !a.Equals(b);

        public override string ToString() => $"({x}, {y}, {z})";
    }

    public static class GenView
    {
        public static IntVec3 ToIntVec3(this Vector3 v) => new IntVec3((int)Math.Floor(v.x), 0, (int)Math.Floor(v.z));

        /// <summary>
        /// Motes are spawned only inside a map.
        /// </summary>
        public static bool ShouldSpawnMotesAt(this Vector3 loc, Map map) => map != null && loc.ToIntVec3().InBounds(map);
    }

    public static class Rand
    {
        /// <summary>
        /// This is an unseeded System.Random, so results change from run to run and cannot be
        /// replayed, unlike the game's Rand, which is seeded.
        /// </summary>
        private static readonly Random random = new Random();

        public static float Range(float min, float max) => min + (float)random.NextDouble() * (max - min);

        /// <summary>
        /// max is excluded.
        /// </summary>
        public static int Range(int min, int max) => max <= min ? min : random.Next(min, max);
    }

    public struct FloatRange
    {
        public float min;
        public float max;

        public FloatRange(float min, float max)
        {
            this.min = min;
            this.max = max;
        }

        public float LerpThroughRange(float lerpPct) => min + (max - min) * lerpPct;
    }

    public enum ProgramState
    {
        Entry,
        Playing
    }

    public static class Current
    {
        public static ProgramState ProgramState = ProgramState.Entry;
    }

    public class WorldPawns
    {
        public List<Pawn> AllPawnsAliveOrDead = new List<Pawn>();
    }

    public static class Find
    {
        public static List<Map> Maps = new List<Map>();
        public static WorldPawns WorldPawns = new WorldPawns();
        public static WindowStack WindowStack = new WindowStack();
    }

    public class Map
    {
        public IntVec3 Size;
        public ListerThings listerThings = new ListerThings();
        public ListerBuildings listerBuildings = new ListerBuildings();
        public MoteCounter moteCounter;
        public MapPawns mapPawns;

        public Map(IntVec3 size)
        {
            Size = size;
            moteCounter = new MoteCounter(this);
            mapPawns = new MapPawns(this);
        }
    }

    /// <summary>
    /// The pawns spawned on a map; world pawns are the ones off every map.
    /// </summary>
    public class MapPawns
    {
        private readonly Map map;

        public MapPawns(Map map)
        {
            this.map = map;
        }

        public List<Pawn> AllPawns => map.listerThings.AllThings.OfType<Pawn>().ToList();
    }

    public class ListerThings
    {
        public List<Thing> AllThings = new List<Thing>();
    }

    public class ListerBuildings
    {
        public List<Building> allBuildingsColonist = new List<Building>();

        public IEnumerable<Building> AllBuildingsColonistOfDef(ThingDef def) => allBuildingsColonist.Where(x => x.def == def);
    }

    public class MoteCounter
    {
        /// <summary>
        /// Motes on a map at which low-priority motes stop.
        /// </summary>
        public const int LowPriorityLimit = 100;

        private readonly Map map;

        public MoteCounter(Map map)
        {
            this.map = map;
        }

        public bool SaturatedLowPriority => map.listerThings.AllThings.OfType<Mote>().Count() >= LowPriorityLimit;
    }

    public enum DestroyMode
    {
        Vanish
    }

    public class Thing
    {
        public static bool allowDestroyNonDestroyable;

        public ThingDef def;
        public int HitPoints;
        private Map map;

        public IntVec3 Position { get; set; }

        public Map Map => map;

        public bool Destroyed { get; private set; }

        public virtual void SpawnSetup(Map map, bool respawningAfterLoad)
        {
            this.map = map;
            map.listerThings.AllThings.Add(this);
            // Here every spawned Building joins allBuildingsColonist whatever its faction, while
            // the game lists only the player's buildings there.
            if (this is Building building)
            {
                map.listerBuildings.allBuildingsColonist.Add(building);
            }
        }

        public virtual void Tick()
        {
        }

        /// <summary>
        /// The game sends damage through the damage def's worker and armor; this stub only
        /// subtracts the amount, truncated to an int, from HitPoints and destroys the thing at zero
        /// or below.
        /// </summary>
        public void TakeDamage(DamageInfo dinfo)
        {
            HitPoints -= (int)dinfo.Amount;
            if (HitPoints <= 0)
            {
                Destroy();
            }
        }

        /// <summary>
        /// A def that is not destroyable stays, unless allowDestroyNonDestroyable is set.
        /// </summary>
        public virtual void Destroy(DestroyMode mode = DestroyMode.Vanish)
        {
            if (!def.destroyable && !allowDestroyNonDestroyable)
            {
                Log.Error($"Tried to destroy non-destroyable thing {def.defName}");
                return;
            }
            Destroyed = true;
            if (map != null)
            {
                map.listerThings.AllThings.Remove(this);
                map.listerBuildings.allBuildingsColonist.Remove(this as Building);
                map = null;
            }
        }
    }

    public class ThingWithComps : Thing
    {
    }

    public class Building : ThingWithComps
    {
    }

    public class ThingOwner<T> : List<T> where T : Thing
    {
        public bool Contains(ThingDef def) => this.Any(x => x.def == def);
    }

    public class Pawn_InventoryTracker
    {
        public ThingOwner<Thing> innerContainer = new ThingOwner<Thing>();
    }

    public class Pawn_EquipmentTracker
    {
        public ThingWithComps Primary;

        public void DestroyAllEquipment()
        {
            Primary?.Destroy();
            Primary = null;
        }
    }

    public class Pawn : ThingWithComps
    {
        public Pawn_InventoryTracker inventory = new Pawn_InventoryTracker();
        public Pawn_EquipmentTracker equipment = new Pawn_EquipmentTracker();
    }

    public class BodyPartRecord
    {
    }

    public struct DamageInfo
    {
        public enum SourceCategory
        {
            ThingOrUnknown
        }

        public DamageDef Def;
        public float Amount;
        public float ArmorPenetration;
        public float Angle;
        public Thing Instigator;
        public ThingDef Weapon;

        /// <summary>
        /// Only def, amount, penetration, angle, instigator and weapon are stored; the hit part,
        /// category and intended target arguments are ignored, while the game's DamageInfo keeps
        /// them.
        /// </summary>
        public DamageInfo(DamageDef def, float amount, float armorPenetration = 0f, float angle = -1f, Thing instigator = null, BodyPartRecord hitPart = null, ThingDef weapon = null, SourceCategory category = SourceCategory.ThingOrUnknown, Thing intendedTarget = null)
        {
            Def = def;
            Amount = amount;
            ArmorPenetration = armorPenetration;
            Angle = angle;
            Instigator = instigator;
            Weapon = weapon;
        }
    }

    public static class ThingMaker
    {
        public static Thing MakeThing(ThingDef def)
        {
            Thing thing = (Thing)Activator.CreateInstance(def.thingClass ?? typeof(Thing));
            thing.def = def;
            thing.HitPoints = def.maxHitPoints;
            return thing;
        }
    }

    public static class GenSpawn
    {
        public static Thing Spawn(Thing newThing, IntVec3 loc, Map map)
        {
            newThing.Position = loc;
            newThing.SpawnSetup(map, false);
            return newThing;
        }
    }

    public class Mote : Thing
    {
        public Vector3 exactPosition;
        public float rotationRate;

        public float Scale { get; set; } = 1f;
    }

    public class MoteThrown : Mote
    {
        public Vector3 velocity;

        /// <summary>
        /// Angle in degrees clockwise from +z, speed in cells a tick.
        /// </summary>
        public void SetVelocity(float angle, float speed)
        {
            double radians = angle * Math.PI / 180.0;
            velocity = new Vector3((float)Math.Sin(radians) * speed, 0f, (float)Math.Cos(radians) * speed);
        }

        public override void Tick()
        {
            exactPosition = exactPosition + velocity;
        }
    }

    /// <summary>
    /// Flies in a straight line from origin to destination at the def's speed; when no ticks are
    /// left it hits the first other thing in the destination cell, or nothing.
    /// </summary>
    public abstract class Projectile : ThingWithComps
    {
        protected Vector3 origin;
        protected Vector3 destination;
        protected int ticksToImpact;
        protected Thing launcher;
        protected ThingDef equipmentDef;

        public float ArmorPenetration => def.projectile.armorPenetrationBase;

        protected float StartingTicksToImpact => Math.Max((destination - origin).magnitude / (def.projectile.speed / 100f), 1f);

        public Vector3 ExactPosition => origin + (destination - origin) * (1f - ticksToImpact / StartingTicksToImpact) + Vector3.up * def.Altitude;

        public Quaternion ExactRotation => Quaternion.LookRotation(destination - origin);

        public void Launch(Thing launcher, IntVec3 target, ThingDef equipmentDef = null)
        {
            this.launcher = launcher;
            this.equipmentDef = equipmentDef;
            origin = Position.ToVector3Shifted();
            destination = target.ToVector3Shifted();
            ticksToImpact = (int)Math.Ceiling(StartingTicksToImpact);
        }

        public override void Tick()
        {
            ticksToImpact--;
            Position = ExactPosition.ToIntVec3();
            if (ticksToImpact <= 0)
            {
                IntVec3 cell = destination.ToIntVec3();
                Impact(Map.listerThings.AllThings.FirstOrDefault(x => x != this && x.Position == cell && !(x is Mote) && !(x is Projectile)));
            }
        }

        protected virtual void Impact(Thing hitThing)
        {
            Destroy();
        }
    }

    public class Bullet : Projectile
    {
        protected override void Impact(Thing hitThing)
        {
            base.Impact(hitThing);
            hitThing?.TakeDamage(new DamageInfo(def.projectile.damageDef, def.projectile.damageAmountBase, ArmorPenetration, ExactRotation.eulerAngles.y, launcher, null, equipmentDef));
        }
    }

    /// <summary>
    /// Damages every other thing within explosionRadius of the destination cell.
    /// </summary>
    public class Projectile_Explosive : Projectile
    {
        protected override void Impact(Thing hitThing)
        {
            IntVec3 center = destination.ToIntVec3();
            List<Thing> inRadius = Map.listerThings.AllThings.Where(x => x != this && !(x is Mote) && (x.Position.ToVector3Shifted() - center.ToVector3Shifted()).magnitude <= def.projectile.explosionRadius).ToList();
            base.Impact(hitThing);
            foreach (Thing thing in inRadius)
            {
                thing.TakeDamage(new DamageInfo(def.projectile.damageDef, def.projectile.damageAmountBase, ArmorPenetration, -1f, launcher, null, equipmentDef));
            }
        }
    }
}

/*
 * Spawns a single slowly drifting smoke mote at a world position, with random scale, spin and
 * speed, and scale multiplied by the caller's size.
 */
using RimWorld;
using Verse;
using UnityEngine;

namespace SmokeTrails
{
    public static class MoteMaker
    {
        public static void ThrowSmoke(Vector3 loc, Map map, float size)
        {
            // Drops the puff when the spot cannot show motes or the map's low-priority mote budget
            // is full.
            if (!loc.ShouldSpawnMotesAt(map) || map.moteCounter.SaturatedLowPriority)
            {
                return;
            }
            MoteThrown moteThrown = (MoteThrown)ThingMaker.MakeThing(ThingDefOf.Mote_Smoke);
            moteThrown.Scale = Rand.Range(1.5f, 2.5f) * size;
            moteThrown.rotationRate = Rand.Range(-0.01f, 0.01f);
            moteThrown.exactPosition = loc;
            moteThrown.SetVelocity(Rand.Range(30, 40), Rand.Range(0.0008f, 0.0012f));
            GenSpawn.Spawn(moteThrown, loc.ToIntVec3(), map);
        }
    }

}

/*
 * Extends the explosive projectile to throw one smoke puff per tick during an early window of
 * flight, growing up to the apex tick and then shrinking. On the first tick, the def's
 * launch-relative settings become ticksToImpact thresholds that Tick compares with the countdown.
 */
using RimWorld;
using UnityEngine;
using Verse;

namespace SmokeTrails
{
    public class Projectile_Explosive : Verse.Projectile_Explosive
    {
        private int ticksToSmokeStart;
        private int ticksToApex;
        private int ticksToSmokeEnd;
        private bool initialized = false;
        private FloatRange smokeIntensityRange;

        private void Initialize()
        {
            // The def's projectile block must be this mod's ProjectileProperties, or properties is
            // null here.
            ProjectileProperties properties = this.def.projectile as ProjectileProperties;
            this.smokeIntensityRange = properties.smokeIntensityRange;
            // With StartingTicksToImpact 30 and the default settings, the thresholds become 28, 23
            // and 12.
            ticksToSmokeStart = (int)StartingTicksToImpact - properties.smokeTickStart;
            ticksToApex = (int)StartingTicksToImpact - properties.smokeTickApex;
            ticksToSmokeEnd = (int)StartingTicksToImpact - properties.smokeTickEnd;

            initialized = true;
        }

        private Vector3 PreviousPosition(float ticksBack)
        {
            // Position ticksBack ticks back along the straight origin-destination line, so puffs
            // land slightly behind the shell.
            Vector3 offset = (this.destination - this.origin) * (1.0f - (this.ticksToImpact + ticksBack) / this.StartingTicksToImpact);
            return this.origin + offset + Vector3.up * this.def.Altitude;
        }

        public override void Tick()
        {
            base.Tick();
            if (!initialized) Initialize();

            // In that example, puffs appear only while 12 < ticksToImpact <= 28.
            if (this.ticksToImpact <= ticksToSmokeEnd || this.ticksToImpact > ticksToSmokeStart)
            {
                return;
            }
            // Rising phase: t=28 gives the range minimum and t=23 the maximum. Below 23, size
            // falls linearly toward the minimum at 12.
            if (this.ticksToImpact >= ticksToApex)
            {
                MoteMaker.ThrowSmoke(PreviousPosition(Rand.Range(1.5f, 2.5f)), this.Map,
                    smokeIntensityRange.LerpThroughRange(1.0f - ((float)(ticksToImpact - ticksToApex) / (ticksToSmokeStart - ticksToApex))));
            }
            else
            {
                MoteMaker.ThrowSmoke(PreviousPosition(Rand.Range(1.5f, 2.5f)), this.Map,
                    smokeIntensityRange.LerpThroughRange((float)(ticksToImpact - ticksToSmokeEnd) / (ticksToApex - ticksToSmokeEnd)));
            }
        }
    }
}

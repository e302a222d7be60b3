/*
 * Adds def-set smoke trail timing, counted in ticks after launch, plus the size range of its
 * puffs.
 */
using Verse;

namespace SmokeTrails
{
    public class ProjectileProperties : Verse.ProjectileProperties
    {
        public int smokeTickStart = 2;
        public int smokeTickApex = 7;
        public int smokeTickEnd = 18;
        public FloatRange smokeIntensityRange = new FloatRange(0.1f, 3f);
    }
}

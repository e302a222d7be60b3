/*
 * Adds a second damage amount that Projectile_AM applies to buildings.
 */
using Verse;

namespace AntiMateriel
{
    public class ProjectileProperties : Verse.ProjectileProperties
    {
        public int damageAmountAntiMateriel;
    }
}

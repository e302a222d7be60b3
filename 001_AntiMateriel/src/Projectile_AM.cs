/*
 * A bullet that throws dust puffs where it spawns and, after the usual bullet impact, deals an
 * extra hit to buildings using the def's damageAmountAntiMateriel.
 */
using RimWorld;
using Verse;

namespace AntiMateriel
{
    public class Projectile_AM : Bullet
    {
        public override void SpawnSetup(Map map, bool respawningAfterLoad)
        {
            base.SpawnSetup(map, respawningAfterLoad);
            MoteMaker.ThrowDustPuff(this.Position, map, 2f);
            MoteMaker.ThrowDustPuff(this.Position, map, 1f);
            MoteMaker.ThrowDustPuff(this.Position, map, 1f);
            MoteMaker.ThrowDustPuff(this.Position, map, 1f);
        }       
        protected override void Impact(Thing hitThing)
        {
            base.Impact(hitThing);
            // Resolves to this namespace's subclass; defs using the plain type give null, so no
            // extra hit.
            ProjectileProperties properties = base.def.projectile as ProjectileProperties;
            // The base impact may already have destroyed the target, so a destroyed target is
            // skipped.
            if (properties != null && hitThing != null && !hitThing.Destroyed && hitThing is Building)
            {
                hitThing.TakeDamage(new DamageInfo(base.def.projectile.damageDef, properties.damageAmountAntiMateriel, base.ArmorPenetration, this.ExactRotation.eulerAngles.y, launcher, null, equipmentDef, DamageInfo.SourceCategory.ThingOrUnknown, null));
            }

        }
    }
}

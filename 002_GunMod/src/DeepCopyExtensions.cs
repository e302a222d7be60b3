/*
 * Maps two game enums back to the same values through explicit switches, throwing
 * ArgumentException on any value not listed.
 */
using System;
using Verse;
using RimWorld;

namespace GunMod
{
    public static class DeepCopyExtensions
    {
        public static Tradeability DeepCopy(this Tradeability tradeability)
        {
            // Enums are value types, so the returned value is already separate from the argument.
            switch (tradeability)
            {
                case Tradeability.All:
                    return Tradeability.All;
                case Tradeability.Buyable:
                    return Tradeability.Buyable;
                case Tradeability.None:
                    return Tradeability.None;
                case Tradeability.Sellable:
                    return Tradeability.Sellable;
                default:
                    throw new ArgumentException();
            }
        }

        /// <summary>
        /// Only None and Primary are accepted; any other EquipmentType value throws.
        /// </summary>
        public static EquipmentType DeepCopy(this EquipmentType equipmentType)
        {
            switch (equipmentType)
            {
                case EquipmentType.None:
                    return EquipmentType.None;
                case EquipmentType.Primary:
                    return EquipmentType.Primary;
                default:
                    throw new ArgumentException();
            }
        }
    }
}

/*
 * Rules for pressure controllers: the STANDARD type stands alone, and every other type counts as
 * paired, with STAND_BY and OPERATION as each other's partner type. For STANDARD the over-press
 * standby value is fixed, for paired types the run-time pressure is fixed, and OPERATION
 * controllers are hidden from the menu. IsPairPartner combines the partner type with a shared
 * empty-indicator tap key.
 */
using ObsaTra.Model.Data;

namespace ObsaTra.Model.Mux
{
    static class MuxPressureController
    {
        internal static bool IsPaired(PressureControllerTypeEnum type)
        {
            return type != PressureControllerTypeEnum.STANDARD;
        }

        internal static bool IsOverPressStandbyMbarFixed(PressureControllerTypeEnum type)
        {
            return type == PressureControllerTypeEnum.STANDARD;
        }

        internal static bool IsRunTimePressFixed(PressureControllerTypeEnum type)
        {
            return IsPaired(type);
        }

        /// <summary>
        /// Every type other than STAND_BY and OPERATION, STANDARD included, maps to STANDARD.
        /// </summary>
        internal static PressureControllerTypeEnum GetPairPartnerType(PressureControllerTypeEnum type)
        {
            switch (type)
            {
                case PressureControllerTypeEnum.STAND_BY:
                    return PressureControllerTypeEnum.OPERATION;

                case PressureControllerTypeEnum.OPERATION:
                    return PressureControllerTypeEnum.STAND_BY;

                default:
                    return PressureControllerTypeEnum.STANDARD;
            }
        }

        internal static bool IsVisibleInMenu(PressureControllerTypeEnum type)
        {
            return type != PressureControllerTypeEnum.OPERATION;
        }

        internal static bool NeedsSignalInputTypeObject(CircuitBoardEnum circuitBoardEnum)
        {
            return MuxCanNode.IsBarrelSwitcher(circuitBoardEnum) || MuxCanNode.IsMaxCleaner(circuitBoardEnum);
        }

        internal static bool IsPairPartner(PressureController item, PressureController candidate)
        {
            // Null on either side, or the same instance passed twice, is not a partner, so a
            // controller cannot pair with itself.
            if (item == null || candidate == null || ReferenceEquals(candidate, item))
            {
                return false;
            }

            // A partner needs the swapped type and the same empty-indicator tap key as compared by
            // DBUtilities.DBKeyEquals; e.g. a STAND_BY and an OPERATION controller on one tap pair
            // up, two STAND_BY controllers do not.
            return IsPaired(item.Type) && candidate.Type == GetPairPartnerType(item.Type)
                && DBUtilities.DBKeyEquals(item.EmptyIndicatorTap, candidate.EmptyIndicatorTap);
        }
    }
}

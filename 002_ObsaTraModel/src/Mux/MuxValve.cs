/*
 * Answers capability questions about a valve, mostly by switching on its ValveTypeEnum. Most
 * checks list some types as true, some as false, and send every type not named to a default, so an
 * unlisted type such as UNKNOWN gets that default: true in most checks, false in
 * SupportsDrinkArticleType and HasNoTapLayout. The same ten types, POWER_LOCKED through
 * AUXILIARY_PUMP, are refused by the flow-counter, empty-indicator and tap-pool checks and
 * accepted by HasNoTapLayout. Methods taking a Valve read valve.Type directly, so a null valve
 * throws unless the method tests for null first.
 */
using System;
using ObsaTra.Model.Data;
using ObsaTra.DataManager;

namespace ObsaTra.Model.Mux
{
    /// <summary>
    /// Rule helpers for the Valve (tap) model in <b><see cref="Valve">Valve</see></b>.
    /// </summary>
    internal static class MuxValve
    {
        internal const int MinActiveRefreshIntervalSeconds = 11;

        /// <summary>
        /// Whether a valve can be part of a valve group.
        /// </summary>
        internal static bool SupportsValveGroup(Valve valve)
        {
            // Only PUMP and MIX are named as true; STOP, CALL, CLEANING_CONCENTRAT_VALVE and the
            // ten types from POWER_LOCKED on are false, and unlisted types fall to the default and
            // return true.
            switch (valve.Type)
            {
                case ValveTypeEnum.PUMP:
                case ValveTypeEnum.MIX:
                    return true;
                case ValveTypeEnum.STOP:
                case ValveTypeEnum.CALL:
                case ValveTypeEnum.POWER_LOCKED:
                case ValveTypeEnum.SWITCHING:
                case ValveTypeEnum.CODE_CAP:
                case ValveTypeEnum.ACTUATOR:
                case ValveTypeEnum.GAS_CONTROL:
                case ValveTypeEnum.VENTING:
                case ValveTypeEnum.WATER_FLUSHING:
                case ValveTypeEnum.CLEANING_CONCENTRAT_VALVE:
                case ValveTypeEnum.RESERVE_CLEANING_VALVE:
                case ValveTypeEnum.SIGNALING_OUTPUT:
                case ValveTypeEnum.AUXILIARY_PUMP:
                    return false;
                default:
                    return true;
            }
        }

        internal static bool SupportsFlowCounter(Valve valve)
        {
            // STOP, PUMP, CALL, MIX and CLEANING_CONCENTRAT_VALVE return true, and so does any
            // unlisted type; the true and false lists match SupportsEmptyIndicator case for case.
            switch (valve.Type)
            {
                case ValveTypeEnum.STOP:
                case ValveTypeEnum.PUMP:
                case ValveTypeEnum.CALL:
                case ValveTypeEnum.MIX:
                case ValveTypeEnum.CLEANING_CONCENTRAT_VALVE:
                    return true;
                case ValveTypeEnum.POWER_LOCKED:
                case ValveTypeEnum.SWITCHING:
                case ValveTypeEnum.CODE_CAP:
                case ValveTypeEnum.ACTUATOR:
                case ValveTypeEnum.GAS_CONTROL:
                case ValveTypeEnum.VENTING:
                case ValveTypeEnum.WATER_FLUSHING:
                case ValveTypeEnum.RESERVE_CLEANING_VALVE:
                case ValveTypeEnum.SIGNALING_OUTPUT:
                case ValveTypeEnum.AUXILIARY_PUMP:
                    return false;
                default:
                    return true;
            }
        }

        internal static bool SupportTapPool(Valve valve)
        {
            // Only STOP, CALL and CLEANING_CONCENTRAT_VALVE are named as true; PUMP and MIX are
            // refused here although SupportsValveGroup accepts both.
            switch (valve.Type)
            {
                case ValveTypeEnum.STOP:
                case ValveTypeEnum.CALL:
                case ValveTypeEnum.CLEANING_CONCENTRAT_VALVE:
                    return true;
                case ValveTypeEnum.PUMP:
                case ValveTypeEnum.POWER_LOCKED:
                case ValveTypeEnum.MIX:
                case ValveTypeEnum.SWITCHING:
                case ValveTypeEnum.CODE_CAP:
                case ValveTypeEnum.ACTUATOR:
                case ValveTypeEnum.GAS_CONTROL:
                case ValveTypeEnum.VENTING:
                case ValveTypeEnum.WATER_FLUSHING:
                case ValveTypeEnum.RESERVE_CLEANING_VALVE:
                case ValveTypeEnum.SIGNALING_OUTPUT:
                case ValveTypeEnum.AUXILIARY_PUMP:
                    return false;
                default:
                    return true;
            }
        }

        internal static bool SupportsLvv(Valve valve)
        {
            // Only the six named types are refused; every other type, including MIX, CALL, the
            // cleaning types and the gas and venting types, returns true.
            switch (valve.Type)
            {
                case ValveTypeEnum.STOP:
                case ValveTypeEnum.PUMP:
                case ValveTypeEnum.POWER_LOCKED:
                case ValveTypeEnum.SWITCHING:
                case ValveTypeEnum.CODE_CAP:
                case ValveTypeEnum.AUXILIARY_PUMP:
                    return false;
                default:
                    return true;
            }
        }

        internal static bool SupporsMixPartner(Valve valve, TapLayout tapLayout)
        {
            // A null layout is passed on as TapLayoutTypeEnum.INVALD, so the type-based overload
            // never receives null for the layout.
            return SupporsMixPartner(valve, (tapLayout == null) ? TapLayoutTypeEnum.INVALD : tapLayout.Type);
        }

        internal static bool SupporsMixPartner(Valve valve, TapLayoutTypeEnum tapLayoutType)
        {
            // For PUMP and MIX the answer depends on the layout type: true unless
            // MuxTaplayout.IsMainCategory reports it as a main category. The other listed types
            // are false whatever the layout, and unlisted types are true.
            switch (valve.Type)
            {
                case ValveTypeEnum.PUMP:
                case ValveTypeEnum.MIX:
                    return !MuxTaplayout.IsMainCategory(tapLayoutType);
                case ValveTypeEnum.STOP:
                case ValveTypeEnum.CALL:
                case ValveTypeEnum.POWER_LOCKED:
                case ValveTypeEnum.SWITCHING:
                case ValveTypeEnum.CODE_CAP:
                case ValveTypeEnum.ACTUATOR:
                case ValveTypeEnum.GAS_CONTROL:
                case ValveTypeEnum.VENTING:
                case ValveTypeEnum.WATER_FLUSHING:
                case ValveTypeEnum.CLEANING_CONCENTRAT_VALVE:
                case ValveTypeEnum.RESERVE_CLEANING_VALVE:
                case ValveTypeEnum.SIGNALING_OUTPUT:
                case ValveTypeEnum.AUXILIARY_PUMP:
                    return false;
                default:
                    return true;
            }
        }

        internal static bool SupportsEmptyIndicator(Valve valve)
        {
            // Uses the same true and false sets as SupportsFlowCounter; the two switches are
            // separate, so editing one list leaves the other unchanged.
            switch (valve.Type)
            {
                case ValveTypeEnum.STOP:
                case ValveTypeEnum.PUMP:
                case ValveTypeEnum.CALL:
                case ValveTypeEnum.MIX:
                case ValveTypeEnum.CLEANING_CONCENTRAT_VALVE:
                    return true;
                case ValveTypeEnum.POWER_LOCKED:
                case ValveTypeEnum.SWITCHING:
                case ValveTypeEnum.CODE_CAP:
                case ValveTypeEnum.ACTUATOR:
                case ValveTypeEnum.GAS_CONTROL:
                case ValveTypeEnum.VENTING:
                case ValveTypeEnum.WATER_FLUSHING:
                case ValveTypeEnum.RESERVE_CLEANING_VALVE:
                case ValveTypeEnum.SIGNALING_OUTPUT:
                case ValveTypeEnum.AUXILIARY_PUMP:
                    return false;
                default:
                    return true;
            }
        }

        internal static bool HasNoTapLayout(Valve valve)
        {
            // True for exactly the ten types that SupportsFlowCounter and SupportsEmptyIndicator
            // refuse; every other type, including unlisted ones, returns false.
            switch (valve.Type)
            {
                case ValveTypeEnum.POWER_LOCKED:
                case ValveTypeEnum.SWITCHING:
                case ValveTypeEnum.CODE_CAP:
                case ValveTypeEnum.ACTUATOR:
                case ValveTypeEnum.GAS_CONTROL:
                case ValveTypeEnum.VENTING:
                case ValveTypeEnum.WATER_FLUSHING:
                case ValveTypeEnum.RESERVE_CLEANING_VALVE:
                case ValveTypeEnum.SIGNALING_OUTPUT:
                case ValveTypeEnum.AUXILIARY_PUMP:
                    return true;
                default:
                    return false;
            }
        }

        internal static bool IsPump(Valve valve)
        {
            return valve.Type == ValveTypeEnum.PUMP;
        }

        internal static int GetDefaultPowerPercentMin(Valve valve)
        {
            // The null test comes first so that IsPump, which reads valve.Type, is never called
            // with null; a null valve and every non-pump valve get 1, and a pump gets 0.
            if (valve != null && IsPump(valve))
            {
                return 0;
            }

            return 1;
        }

        internal static bool IsAuxPump(Valve valve)
        {
            return valve.Type == ValveTypeEnum.AUXILIARY_PUMP;
        }

        internal static bool IsCodeCap(Valve valve)
        {
            return valve.Type == ValveTypeEnum.CODE_CAP;
        }

        internal static bool IsSwitching(Valve valve)
        {
            // AUXILIARY_PUMP also counts as switching, so any valve for which IsAuxPump is true
            // gives true here as well.
            return valve.Type == ValveTypeEnum.SWITCHING || valve.Type == ValveTypeEnum.AUXILIARY_PUMP;
        }

        /// <summary>
        /// Whether a changed mix ratio on a mix-addition taplayout should be propagated.
        /// </summary>
        internal static bool IsMixRatioPropagationCandidate(Valve previousValve, Valve valve, TapLayoutTypeEnum tapLayoutType)
        {
            // The order of the checks matters: a null previousValve returns false before any
            // MixRatio is read, but a null valve throws once previousValve is set. Example: a
            // ratio changed from 2 to 3 on MIX_ADDITION_MANUAL gives true; the same change on any
            // other layout type, or an unchanged ratio, gives false.
            return previousValve != null
                && previousValve.MixRatio != valve.MixRatio
                && (tapLayoutType == TapLayoutTypeEnum.MIX_ADDITION_DOSED || tapLayoutType == TapLayoutTypeEnum.MIX_ADDITION_MANUAL);
        }

        internal static bool IsPowerLocked(Valve valve)
        {
            return valve.Type == ValveTypeEnum.POWER_LOCKED;
        }

        internal static bool IsActuator(Valve valve)
        {
            return valve.Type == ValveTypeEnum.ACTUATOR;
        }

        internal static bool IsSignaling(Valve valve)
        {
            return valve.Type == ValveTypeEnum.SIGNALING_OUTPUT;
        }

        internal static bool SupportAutomaticReverse(int version, Valve valve)
        {
            // Both conditions are needed: a pump with version 62 gives false, and a pump with
            // version 63 or higher gives true. Any other type gives false whatever the version.
            return version >= 63 && valve.Type == ValveTypeEnum.PUMP;
        }

        internal static bool SupportsDrinkArticleType(Valve valve)
        {
            // Unlike the other type switches, the default here is false, so only PUMP and MIX
            // return true and any unlisted type is refused.
            switch (valve.Type)
            {
                case ValveTypeEnum.PUMP:
                case ValveTypeEnum.MIX:
                    return true;
                case ValveTypeEnum.UNKNOWN:
                case ValveTypeEnum.STOP:
                case ValveTypeEnum.CALL:
                case ValveTypeEnum.POWER_LOCKED:
                case ValveTypeEnum.SWITCHING:
                case ValveTypeEnum.CODE_CAP:
                case ValveTypeEnum.ACTUATOR:
                case ValveTypeEnum.GAS_CONTROL:
                case ValveTypeEnum.VENTING:
                case ValveTypeEnum.WATER_FLUSHING:
                case ValveTypeEnum.CLEANING_CONCENTRAT_VALVE:
                case ValveTypeEnum.Cleaning_Concentrate_Pump_todo:
                case ValveTypeEnum.RESERVE_CLEANING_VALVE:
                case ValveTypeEnum.SIGNALING_OUTPUT:
                case ValveTypeEnum.AUXILIARY_PUMP:
                    return false;
                default:
                    return false;
            }
        }

        /// <summary>
        /// <see cref="RetrievalSignalDisplayState.NO_VALVE"/> when no valve is given;
        /// <see cref="RetrievalSignalDisplayState.OTHER_TYPE"/> when the valve is not a call valve.
        /// </summary>
        internal static RetrievalSignalDisplayState GetRetrievalSignalDisplayState(Valve valve)
        {
            if (valve == null)
            {
                return RetrievalSignalDisplayState.NO_VALVE;
            }

            if (valve.Type != ValveTypeEnum.CALL)
            {
                return RetrievalSignalDisplayState.OTHER_TYPE;
            }

            return RetrievalSignalDisplayState.CALL;
        }

        /// <summary>
        /// For a new mix tap with an available mix partner, the flow time gets prefilled.
        /// </summary>
        internal static Nullable<int> GetNewEntryFlowTimePerLiterMs(ValveTypeEnum valveType, bool mixPartnerAvailable)
        {
            // Both conditions are required: a MIX type without an available partner, or any other
            // type, gets null instead of 180000.
            if (valveType == ValveTypeEnum.MIX && mixPartnerAvailable)
            {
                return new Nullable<int>(180000);
            }

            return null;
        }

        /// <summary>
        /// A power-locked valve keeps no flow time of its own — the value is stored zeroed.
        /// </summary>
        internal static int ResolveFlowTimePerLiterMs(ValveTypeEnum valveType, int enteredFlowTimePerLiterMs)
        {
            if (valveType == ValveTypeEnum.POWER_LOCKED)
            {
                return 0;
            }

            return enteredFlowTimePerLiterMs;
        }

        /// <summary>
        /// The layout a newly created tap gets: main ingredient for a mix valve, pool taps otherwise.
        /// </summary>
        internal static TapLayoutTypeEnum GetDefaultTapLayoutType(ValveTypeEnum valveType)
        {
            // The PUMP case and the default both return TAP_POOL, so MIX is the only type that
            // gets a different layout.
            switch (valveType)
            {
                case ValveTypeEnum.PUMP:
                    return TapLayoutTypeEnum.TAP_POOL;
                case ValveTypeEnum.MIX:
                    return TapLayoutTypeEnum.MIX_MAIN_INGEDIENT;
                default:
                    return TapLayoutTypeEnum.TAP_POOL;
            }
        }

        internal static bool IsTemplateCapable(ValveTypeEnum valveType)
        {
            // Takes a type rather than a Valve, so there is no null valve to guard against; only
            // GAS_CONTROL and VENTING are refused.
            switch (valveType)
            {
                case ValveTypeEnum.GAS_CONTROL:
                case ValveTypeEnum.VENTING:
                    return false;
                default:
                    return true;
            }
        }
    }
}

/*
 * Rules for configuring beverage line taps by layout type: whether a flow counter can be assigned,
 * the default valve type, which groupings and indicators are allowed, flow counter time control,
 * and the icon resource name. Every method is a pure switch or comparison over its arguments.
 */
using ObsaTra.Model.Data;

namespace ObsaTra.Model.Mux
{
    static class MuxBeverageLine
    {
        /// <summary>
        /// A tap pool target needs a flow counter that is not yet in use. Mix targets may also take
        /// one that is currently in a main ingredient or main tap ingredient layout. Every other
        /// target, such as SPECIAL, gets false.
        /// </summary>
        internal static bool IsFlowCounterAvailable(TapLayoutTypeEnum targetType, TapLayout? fcCurrentLayout)
        {
            switch (targetType)
            {
                case TapLayoutTypeEnum.TAP_POOL:
                    return fcCurrentLayout == null;
                case TapLayoutTypeEnum.MIX_MAIN_INGEDIENT:
                case TapLayoutTypeEnum.MIX_ADDITION_DOSED:
                case TapLayoutTypeEnum.MIX_ADDITION_MANUAL:
                case TapLayoutTypeEnum.MIX_MAIN_TAP_INGREDIENT:
                    return fcCurrentLayout == null
                        || fcCurrentLayout.Type == TapLayoutTypeEnum.MIX_MAIN_INGEDIENT
                        || fcCurrentLayout.Type == TapLayoutTypeEnum.MIX_MAIN_TAP_INGREDIENT;
                default:
                    return false;
            }
        }

        internal static ValveTypeEnum GetDefaultValveType(TapLayoutTypeEnum tapLayoutType, bool hasFlowCounter)
        {
            switch (tapLayoutType)
            {
                case TapLayoutTypeEnum.TAP_POOL:
                    // A pool tap gets STOP when it has a flow counter and CALL when it has none.
                    return hasFlowCounter ? ValveTypeEnum.STOP : ValveTypeEnum.CALL;
                case TapLayoutTypeEnum.MIX_MAIN_INGEDIENT:
                case TapLayoutTypeEnum.MIX_ADDITION_DOSED:
                case TapLayoutTypeEnum.MIX_ADDITION_MANUAL:
                case TapLayoutTypeEnum.MIX_MAIN_TAP_INGREDIENT:
                    return ValveTypeEnum.MIX;
                default:
                    return ValveTypeEnum.UNKNOWN;
            }
        }

        /// <summary>
        /// True only for non-pool layouts that have a valve.
        /// </summary>
        internal static bool IsValveGroupValid(TapLayoutTypeEnum tapLayoutType, bool hasValve)
        {
            return tapLayoutType != TapLayoutTypeEnum.TAP_POOL && hasValve;
        }

        internal static bool IsTapPoolValid(TapLayoutTypeEnum tapLayoutType)
        {
            return tapLayoutType == TapLayoutTypeEnum.TAP_POOL;
        }

        internal static bool IsEmptyIndicatorPossible(TapLayoutTypeEnum tapLayoutType)
        {
            return tapLayoutType != TapLayoutTypeEnum.SPECIAL;
        }

        /// <summary>
        /// This check is stricter than IsFlowCounterTimeControlPossible. A null or STOP valve, a
        /// SPECIAL layout or an existing flow counter each give false. Example: CALL, TAP_POOL and
        /// no counter gives true.
        /// </summary>
        internal static bool SupportsFlowCounterTimeControl(
            ValveTypeEnum? valveType,
            TapLayoutTypeEnum tapLayoutType,
            bool hasFlowCounter)
        {
            if (valveType == null || valveType == ValveTypeEnum.STOP)
            {
                return false;
            }

            if (tapLayoutType == TapLayoutTypeEnum.SPECIAL)
            {
                return false;
            }

            return !hasFlowCounter;
        }

        /// <summary>
        /// Unlike SupportsFlowCounterTimeControl, a null valve or a CALL valve gives true whatever
        /// the layout, and the flow counter is not checked. Example: CALL with SPECIAL is true here
        /// but false there.
        /// </summary>
        internal static bool IsFlowCounterTimeControlPossible(ValveTypeEnum? valveType, TapLayoutTypeEnum tapLayoutType)
        {
            if (valveType == null)
            {
                return true;
            }

            if (valveType == ValveTypeEnum.STOP)
            {
                return false;
            }

            if (valveType == ValveTypeEnum.CALL)
            {
                return true;
            }

            return tapLayoutType != TapLayoutTypeEnum.SPECIAL;
        }

        /// <summary>
        /// withPartner changes the name only for the two addition types. INVALD and unknown types
        /// get two different error icons.
        /// </summary>
        internal static string GetResourcesImageName(TapLayoutTypeEnum tapLayoutType, bool withPartner = false)
        {
            switch (tapLayoutType)
            {
                case TapLayoutTypeEnum.INVALD:
                    return "Error_On_32px";
                case TapLayoutTypeEnum.TAP_POOL:
                    return "PoolKey_On_32px";
                case TapLayoutTypeEnum.MIX_MAIN_INGEDIENT:
                    return "MainProduct_On_32px";
                case TapLayoutTypeEnum.MIX_ADDITION_DOSED:
                    return withPartner ? "AdditiveDosedPartner_On_32px" : "AdditiveDosed_On_32px";
                case TapLayoutTypeEnum.MIX_ADDITION_MANUAL:
                    return withPartner ? "AdditiveManualPartner_On_32px" : "AdditiveManual_On_32px";
                case TapLayoutTypeEnum.MIX_MAIN_TAP_INGREDIENT:
                    return "ManualTap_On_32px";
                default:
                    return "Error_Off_32px";
            }
        }
    }
}

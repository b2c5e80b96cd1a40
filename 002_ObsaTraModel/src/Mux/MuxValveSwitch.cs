/*
 * Decides whether a valve may take part in a valve element assignment, first by its type and then
 * by the tap layout it belongs to.
 */
using ObsaTra.DataManager;
using ObsaTra.Model.Data;

namespace ObsaTra.Model.Mux
{
    /// <summary>
    /// Validation and assignment partner rules for valve element assignments.
    /// </summary>
    internal static class MuxValveSwitch
    {
        internal static bool IsAssignmentValid(Valve valve)
        {
            // The type check comes first. valve must not be null, because Type is read straight
            // away.
            if (!IsValidAssignmentPartner(valve.Type))
            {
                return false;
            }

            // Pumps are accepted before any layout lookup, so a pump's layout never affects the
            // result.
            if (valve.Type == ValveTypeEnum.PUMP)
            {
                return true;
            }

            // The layout comes through the shared DataLoaderFactory instance. A missing layout
            // counts as valid, and only a mix-addition layout makes the assignment invalid.
            TapLayout tapLayout = DataLoaderFactory.Instance.GetDataLoader().GetTapLayoutCtl().GetTapLayout(valve);
            if (tapLayout == null)
            {
                return true;
            }

            if (MuxTaplayout.IsMixAddtion(tapLayout))
            {
                return false;
            }

            return true;
        }

        internal static bool IsValidAssignmentPartner(ValveTypeEnum type)
        {
            switch (type)
            {
                case ValveTypeEnum.STOP:
                case ValveTypeEnum.PUMP:
                case ValveTypeEnum.CALL:
                case ValveTypeEnum.MIX:
                    return true;
                case ValveTypeEnum.UNKNOWN:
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
                    // A type missing from both lists is logged as an error and refused, so a newly
                    // added ValveTypeEnum value returns false here until it is placed in one of
                    // the lists.
                    LogWriter.Instance.Log(MessageType.ERROR, "ValveType " + type.ToString() + " not listet in MuxValveStitch.IsValidAssignmentPartner()");
                    return false;
            }
        }
    }
}

/*
 * Supplies per-board numbering rules for sensors, report inputs and pressure controllers, picks
 * default boards for valve and tap layout types, and derives a configuration identity string.
 * MuxCircuitBoard keeps no state: each method switches on a board or type enum, and the numbering
 * methods use NumbersFromTo as the fallback sequence 1 to n. A quantity below 1 gives an empty
 * list before any board rule runs.
 */
namespace ObsaTra.Model.Mux
{
    using System;
    using System.Collections.Generic;
    using static ObsaTra.Model.ConverterHelper;

    /// <summary>
    /// The two combination boards have fixed slot positions, while any other board numbers its
    /// inputs consecutively from 1.
    /// </summary>
    internal static class MuxCircuitBoard
    {
        // ------  MAIN-TYPE-LISTEN FUER SENSOREN, PUMPEN, RELAYS, ... ______  //
        // (In der Natur der Sache liegt, dass sie Modell-spezifisch sind).   //

        internal static List<Int32> GetSensorNumbers(CircuitBoardEnum circuitBoardEnum,
                                                     Int32 sensorsQuantity,
                                                     SensorMainType sensorMainType)
        {
            // Checked before the board, so a quantity of 0 gives an empty list even for boards
            // whose temperature or pressure numbers are fixed.
            if (sensorsQuantity < 1)
                return [];

            switch (circuitBoardEnum)
            {
                case CircuitBoardEnum.PUMPEN_KOMBI_2682:
                    return GetSensorNumbersPumpenKombi2682(sensorsQuantity, sensorMainType);
                case CircuitBoardEnum.MULTI_KOMBI_1280:
                    return GetSensorNumbersMultiKombi1280(sensorsQuantity, sensorMainType);
                default:
                    return NumbersFromTo(1, sensorsQuantity);
            }
        }

        private static List<Int32> GetSensorNumbersPumpenKombi2682(Int32 sensorsQuantity, SensorMainType sensorMainType)
        {
            // Temperature and pressure use fixed slots and ignore sensorsQuantity; only LEFTOVERS
            // counts up to it, so quantity 3 gives 1, 2, 3. Any other main type throws
            // NotSupportedException.
            switch (sensorMainType)
            {
                case SensorMainType.TEMPERATURE:
                    return new List<Int32> { 1, 2 };
                case SensorMainType.PRESSURE:
                    return new List<Int32>() { 7, 8 };
                case SensorMainType.LEFTOVERS:
                    return NumbersFromTo(1, sensorsQuantity);
                default:
                    throw new NotSupportedException(sensorMainType.ToString());
            }
        }

        /// <summary>
        /// Same pattern, but pressure sits on slot 3 only.
        /// </summary>
        private static List<Int32> GetSensorNumbersMultiKombi1280(Int32 sensorsQuantity, SensorMainType sensorMainType)
        {
            switch (sensorMainType)
            {
                case SensorMainType.TEMPERATURE:
                    return new List<Int32> { 1, 2 };
                case SensorMainType.PRESSURE:
                    return new List<Int32>() { 3 };
                case SensorMainType.LEFTOVERS:
                    return NumbersFromTo(1, sensorsQuantity);
                default:
                    throw new NotSupportedException(sensorMainType.ToString());
            }
        }

        /// <summary>
        /// Returns every slot of a board, the union of its fixed temperature and pressure numbers
        /// (1, 2 with 7, 8 for PUMPEN_KOMBI_2682), so the quantity matters only for other boards.
        /// </summary>
        internal static List<Int32> GetSensorSlots(CircuitBoardEnum circuitBoardEnum,
                                                   Int32 sensorsQuantity)
        {
            if (sensorsQuantity < 1)
                return [];

            switch (circuitBoardEnum)
            {
                case CircuitBoardEnum.PUMPEN_KOMBI_2682:
                    return new List<Int32> { 1, 2, 7, 8 };
                case CircuitBoardEnum.MULTI_KOMBI_1280:
                    return new List<Int32> { 1, 2, 3 };
                default:
                    return NumbersFromTo(1, sensorsQuantity);
            }
        }

        internal static bool CanCarryPressureController(
            CircuitBoardEnum circuitBoardEnum,
            Int32 number
        )
        {
            // The guard limits this to the three boards of HasPressureControllerSlot; the switch
            // then checks the slot, so number 8 on MULTI_KOMBI_1280 returns false.
            if (!HasPressureControllerSlot(circuitBoardEnum))
                return false;

            switch (circuitBoardEnum)
            {
                case CircuitBoardEnum.PUMPEN_KOMBI_2682:
                    return number == 7 || number == 8;
                case CircuitBoardEnum.MULTI_KOMBI_1280:
                    return number == 3;
                case CircuitBoardEnum.BARREL_SWITCHER_KEG_3141:
                    return number == 3 || number == 4;
                default:
                    return false;
            }
        }

        /// <summary>
        /// A board added here also needs a case in CanCarryPressureController, otherwise that
        /// method's default returns false for every number.
        /// </summary>
        internal static bool HasPressureControllerSlot(CircuitBoardEnum circuitBoardEnum)
        {
            return circuitBoardEnum switch
            {
                CircuitBoardEnum.PUMPEN_KOMBI_2682 or CircuitBoardEnum.MULTI_KOMBI_1280 or CircuitBoardEnum.BARREL_SWITCHER_KEG_3141 => true,
                _ => false
            };
        }

        internal static List<Int32> GetReportInputNumbers(CircuitBoardEnum circuitBoardEnum,
                                                    Int32 reportInputsQuantity)
        {
            if (reportInputsQuantity < 1)
                return [];

            // Starts at 2 but keeps reportInputsQuantity as the upper bound, so quantity 4 gives
            // 2, 3, 4 and quantity 1 gives an empty list.
            if (circuitBoardEnum == CircuitBoardEnum.BARREL_SWITCHER_KEG_3141)
                return NumbersFromTo(2, reportInputsQuantity);

            return NumbersFromTo(1, reportInputsQuantity);
        }

        internal static CircuitBoardEnum GetDefaultValveCircuitBoard(
            ValveTypeEnum valveType
        )
        {
            // Each listed type maps to a board or to UNKNOWN; a value not listed, such as a newly
            // added enum member, throws NotSupportedException, so new valve types need a case
            // here.
            switch (valveType)
            {
                case ValveTypeEnum.STOP:
                case ValveTypeEnum.CALL:
                case ValveTypeEnum.MIX:
                    return CircuitBoardEnum.MULTI_KOMBI_1280;
                case ValveTypeEnum.PUMP:
                case ValveTypeEnum.AUXILIARY_PUMP:
                    return CircuitBoardEnum.PUMPEN_KOMBI_2682;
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
                    return CircuitBoardEnum.UNKNOWN;
                default:
                    throw new NotSupportedException(valveType.ToString());
            }
        }

        internal static CircuitBoardEnum GetDefaultFlowCounterCircuitBoard(
            TapLayoutTypeEnum tapLayoutType
        )
        {
            // Same rule as for valves: TAP_POOL maps to DLST_MODULE_6, the mix layouts to
            // MULTI_KOMBI_1280, and unlisted values throw.
            switch (tapLayoutType)
            {
                case TapLayoutTypeEnum.TAP_POOL:
                    return CircuitBoardEnum.DLST_MODULE_6;
                case TapLayoutTypeEnum.MIX_MAIN_INGEDIENT:
                case TapLayoutTypeEnum.MIX_ADDITION_DOSED:
                case TapLayoutTypeEnum.MIX_ADDITION_MANUAL:
                case TapLayoutTypeEnum.MIX_MAIN_TAP_INGREDIENT:
                    return CircuitBoardEnum.MULTI_KOMBI_1280;
                case TapLayoutTypeEnum.INVALD:
                case TapLayoutTypeEnum.KONTROLL:
                case TapLayoutTypeEnum.SPECIAL:
                    return CircuitBoardEnum.UNKNOWN;
                default:
                    throw new NotSupportedException(tapLayoutType.ToString());
            }
        }

        /// <summary>
        /// Inclusive on both ends; when first is greater than last the loop does not run and the
        /// list is empty.
        /// </summary>
        private static List<Int32> NumbersFromTo(Int32 first, Int32 last)
        {
            var result = new List<Int32>();
            for (var i = first; i <= last; i++)
                result.Add(i);

            return result;
        }

    }

    /// <summary>
    /// Builds the identifier from two optional inputs and returns the first usable one, trimmed and
    /// prefixed with its source.
    /// </summary>
    internal static class MuxConfigIdentity
    {
        /// <summary>
        /// Leitet die externe Konfig-Identität (`config_pos_id`) ab.
        /// Reihenfolge: Externe Geräteserien-Nummer → Web-App-Geräte-ID → null.
        /// </summary>
        internal static string GetConfigId(string masterSerial, string webAppDeviceId)
        {
            // A blank serial, or one that reads "????" after trimming, counts as absent; " A1 "
            // becomes "serial:A1".
            if (!string.IsNullOrWhiteSpace(masterSerial)
                && masterSerial.Trim() != "????")
                return "serial:" + masterSerial.Trim();

            if (!string.IsNullOrWhiteSpace(webAppDeviceId))
                return "device:" + webAppDeviceId.Trim();

            // When both inputs are null, empty or whitespace the result is null, so callers must
            // handle a missing identity.
            return null;
        }
    }
}

/*
 * Keeps a catalogue of circuit-board parameter sets: product-code prefix, CAN node type, address
 * range, lock flag and per-board counts of flow counters, valves, sensors, keys and scales. The
 * constructor builds it, with some entries depending on the data loader's major version and four
 * fallback entries merged from related boards. A CAN node is matched to an entry by its
 * zero-padded product code together with its node type, with a type-only mapping as last resort.
 * CreateCircuitBoard turns that match into a CircuitBoard and reloads its child lists, and
 * AlterData writes the board back. Further members list board kinds and manage barrel-switcher
 * lines.
 */
using ObsaTra.DataManager;
using ObsaTra.Model.Components;
using ObsaTra.Model.Data;
using ObsaTra.Model.DataCtl;
using ObsaTra.Model.Domain;
using ObsaTra.Model.Mux;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ObsaTra.Model.DataFactory
{
    /// <summary>
    /// Derives from SmartFactory and overrides its add, update and delete hooks. The catalogue
    /// lives in each instance, so every new factory reads the version gates again.
    /// </summary>
    public class CircuitBoardFactory : SmartFactory
    {
        /// <summary>
        /// Filled only by the constructor. Its insertion order decides which entry wins when
        /// several match, both in the CanNode lookup and in the order of every list returned below.
        /// </summary>
        private readonly List<CircuitBoardParam> circuitBoardParams = new List<CircuitBoardParam>();
        /// <summary>
        /// Has no initializer and is not assigned here, so it holds the int default of 0, and the
        /// UNKNOWN base entry gets KeyQuantity 0.
        /// </summary>
        private readonly int fb_KeyQuantity;
        /// <summary>
        /// These twelve-slot defaults fill the counts of the version-gated barrel switcher and
        /// cleaner entries and of the UNKNOWN base entry.
        /// </summary>
        private readonly int fb_FlowCounterQuantity = 12;
        private readonly int fb_ValvesQuantity = 12;
        private readonly int fb_RetrievalSignalQuantity = 12;
        private readonly int fb_EmptyIndicatorsQuantity = 12;
        private readonly int fb_ReportInputsQuantity = 12;
        private readonly int fb_TempSensorsQuantity = 12;
        private readonly int fb_SensorsQuantity = 12;

        /// <summary>
        /// Entries are appended in a fixed order, and each fallback is built from entries created
        /// just before it, so moving the blocks around changes both lookup results and fallback
        /// contents. GetMajorVersion is read again at every version gate.
        /// </summary>
        public CircuitBoardFactory()
        {
            CircuitBoardParam crtCircuitBoardParam0024;
            CircuitBoardParam crtCircuitBoardParam6624;
            CircuitBoardParam crtCircuitBoardParam4244;
            CircuitBoardParam crtCircuitBoardParam1233;
            CircuitBoardParam crtCircuitBoardParam04120;
            CircuitBoardParam crtCircuitBoardParam2800;
            CircuitBoardParam crtCircuitBoardParam3066;
            CircuitBoardParam crtCircuitBoardParam0606;
            CircuitBoardParam crtCircuitBoardParam1212;
            CircuitBoardParam crtCircuitBoardParam1280;
            CircuitBoardParam crtCircuitBoardParam0202;
            CircuitBoardParam crtCircuitBoardParam2682;
            CircuitBoardParam crtCircuitBoardParamMulti;
            CircuitBoardParam crtCircuitBoardParamSignal;
            CircuitBoardParam crtCircuitBoardParamWalla;
            CircuitBoardParam crtCircuitBoardParamSignalFallback;
            CircuitBoardParam crtCircuitBoardParamTapPlatine;
            CircuitBoardParam crtCircuitBoardParamValveModul;
            CircuitBoardParam crtCircuitBoardParamValveModulFallback;
            CircuitBoardParam crtCircuitBoardParamScale6610;
            CircuitBoardParam crtCircuitBoardParamScale6612;
            CircuitBoardParam crtCircuitBoardParamScaleFallback;
            CircuitBoardParam crtCircuitBoardParamDvec;

            // Display and HOLZFASS both use prefix 2800. They are told apart only by CAN node
            // type: DISPLAY_MODULE here, MULTI_MODULE there.
            crtCircuitBoardParam2800 = new CircuitBoardParam("2800", CircuitBoardEnum.DISPLAY_MODULE, CanNodeTypeEnum.DISPLAY_MODULE);

            // Bei einem DisplayModul vom Typ Intercarrier fehlen beim scannen die ersten Stellen
            if (DataLoaderFactory.Instance.GetMajorVersion() >= 48)
                crtCircuitBoardParam2800.AddressSpace = new int[] { 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15, 56, 57, 58, 59, 60, 61, 62, 63 };
            else
                crtCircuitBoardParam2800.AddressSpace = new int[] { 8, 9, 10, 11, 12, 13, 14, 15, 56, 57, 58, 59, 60, 61, 62, 63 };


            crtCircuitBoardParam2800.HasLock = true;
            crtCircuitBoardParam2800.KeyQuantity = 31;
            circuitBoardParams.Add(crtCircuitBoardParam2800);

            // Matched with node type BUTTUN_MODULE, the spelling CanNodeTypeEnum uses. Its
            // addresses 8 to 15 also lie inside the display's range.
            crtCircuitBoardParam0024 = new CircuitBoardParam("0024", CircuitBoardEnum.BUTTON_MODULE, CanNodeTypeEnum.BUTTUN_MODULE);
            crtCircuitBoardParam0024.AddressSpace = new int[] { 8, 9, 10, 11, 12, 13, 14, 15 };


            crtCircuitBoardParam0024.HasLock = true;
            crtCircuitBoardParam0024.KeyQuantity = 24;
            circuitBoardParams.Add(crtCircuitBoardParam0024);


            // Registered under prefix 0600 with node type DLST_MODULE_6. It occupies addresses 16
            // to 23, since 0x10 is 16.
            crtCircuitBoardParam6624 = new CircuitBoardParam("0600", CircuitBoardEnum.DLST_MODULE_6, CanNodeTypeEnum.DLST_MODULE_6);
            crtCircuitBoardParam6624.AddressSpace = new int[] { 0x10, 17, 18, 19, 20, 21, 22, 23 };
            crtCircuitBoardParam6624.FlowCounterQuantity = 6;
            crtCircuitBoardParam6624.EmptyIndicatorsQuantity = 6;
            crtCircuitBoardParam6624.ReportInputsQuantity = 2;
            crtCircuitBoardParam6624.TempSensorsQuantity = 2;
            crtCircuitBoardParam6624.SensorsQuantity = 2;
            circuitBoardParams.Add(crtCircuitBoardParam6624);

            // The multi-module family (node type MULTI_MODULE) starts here and shares the base
            // addresses 0x18 to 0x1F, that is 24 to 31; some members add 32 to 39.
            crtCircuitBoardParam1233 = new CircuitBoardParam("1233", CircuitBoardEnum.MULTI_KOMBI_3, CanNodeTypeEnum.MULTI_MODULE);
            crtCircuitBoardParam1233.AddressSpace = new int[] { 0x18, 0x19, 0x1A, 0x1B, 0x1C, 0x1D, 0x1E, 0x1F };
            crtCircuitBoardParam1233.HasLock = true;
            crtCircuitBoardParam1233.FlowCounterQuantity = 3;
            crtCircuitBoardParam1233.ValvesQuantity = 3;
            crtCircuitBoardParam1233.RetrievalSignalQuantity = 3;
            crtCircuitBoardParam1233.EmptyIndicatorsQuantity = 3;
            crtCircuitBoardParam1233.ReportInputsQuantity = 1;
            crtCircuitBoardParam1233.KeyQuantity = 12;
            circuitBoardParams.Add(crtCircuitBoardParam1233);

            crtCircuitBoardParam4244 = new CircuitBoardParam("0412", CircuitBoardEnum.MULTI_KOMBI_12, CanNodeTypeEnum.MULTI_MODULE);
            crtCircuitBoardParam4244.AddressSpace = new int[] { 0x18, 0x19, 0x1A, 0x1B, 0x1C, 0x1D, 0x1E, 0x1F };
            crtCircuitBoardParam4244.HasLock = true;
            crtCircuitBoardParam4244.FlowCounterQuantity = 4;
            crtCircuitBoardParam4244.ValvesQuantity = 12;
            crtCircuitBoardParam4244.RetrievalSignalQuantity = 12;
            crtCircuitBoardParam4244.EmptyIndicatorsQuantity = 12;
            crtCircuitBoardParam4244.ReportInputsQuantity = 2;
            crtCircuitBoardParam4244.TempSensorsQuantity = 2;
            crtCircuitBoardParam4244.SensorsQuantity = 2;
            crtCircuitBoardParam4244.KeyQuantity = 12;
            circuitBoardParams.Add(crtCircuitBoardParam4244);

            // Reassigns the variable after the display entry was already added, so the display
            // entry stays registered. Every later use of crtCircuitBoardParam2800, including the
            // multi fallback, refers to this HOLZFASS entry with one flow counter.
            crtCircuitBoardParam2800 = new CircuitBoardParam("2800", CircuitBoardEnum.HOLZFASS, CanNodeTypeEnum.MULTI_MODULE);
            crtCircuitBoardParam2800.AddressSpace = new int[] { 0x18, 0x19, 0x1A, 0x1B, 0x1C, 0x1D, 0x1E, 0x1F };
            crtCircuitBoardParam2800.FlowCounterQuantity = 1;
            circuitBoardParams.Add(crtCircuitBoardParam2800);

            crtCircuitBoardParam3066 = new CircuitBoardParam("3066", CircuitBoardEnum.LVV, CanNodeTypeEnum.MULTI_MODULE);
            crtCircuitBoardParam3066.AddressSpace = new int[] { 0x18, 0x19, 0x1A, 0x1B, 0x1C, 0x1D, 0x1E, 0x1F };
            crtCircuitBoardParam3066.FlowCounterQuantity = 6;
            crtCircuitBoardParam3066.ValvesQuantity = 6;
            crtCircuitBoardParam3066.RetrievalSignalQuantity = 6;
            crtCircuitBoardParam3066.EmptyIndicatorsQuantity = 6;
            crtCircuitBoardParam3066.ReportInputsQuantity = 1;
            crtCircuitBoardParam3066.TempSensorsQuantity = 1;
            crtCircuitBoardParam3066.SensorsQuantity = 1;

            // At 30 keys this is the highest KeyQuantity set on any multi-module entry, so the
            // multi fallback is raised to 30 keys by it.
            crtCircuitBoardParam3066.KeyQuantity = 30;
            crtCircuitBoardParam3066.HasLock = true;
            circuitBoardParams.Add(crtCircuitBoardParam3066);

            crtCircuitBoardParam0606 = new CircuitBoardParam("0606", CircuitBoardEnum.MULTI_KOMBI_6, CanNodeTypeEnum.MULTI_MODULE);
            crtCircuitBoardParam0606.AddressSpace = new int[] { 0x18, 0x19, 0x1A, 0x1B, 0x1C, 0x1D, 0x1E, 0x1F };
            crtCircuitBoardParam0606.FlowCounterQuantity = 6;
            crtCircuitBoardParam0606.ValvesQuantity = 6;
            crtCircuitBoardParam0606.RetrievalSignalQuantity = 1;
            crtCircuitBoardParam0606.EmptyIndicatorsQuantity = 4;
            crtCircuitBoardParam0606.ReportInputsQuantity = 2;
            crtCircuitBoardParam0606.TempSensorsQuantity = 1;
            crtCircuitBoardParam0606.SensorsQuantity = 1;

            circuitBoardParams.Add(crtCircuitBoardParam0606);

            crtCircuitBoardParam1212 = new CircuitBoardParam("1212", CircuitBoardEnum.MULTI_KOMBI_1212, CanNodeTypeEnum.MULTI_MODULE);
            // Two address blocks, 24 to 31 and 32 to 39. The second block overlaps the valve
            // modules' range, so GetCircuitBoardsByAddress(32) returns this board alongside them.
            crtCircuitBoardParam1212.AddressSpace = new int[] { 0x18, 0x19, 0x1A, 0x1B, 0x1C, 0x1D, 0x1E, 0x1F, 32, 33, 34, 35, 36, 37, 38, 39 };
            crtCircuitBoardParam1212.HasLock = true;
            crtCircuitBoardParam1212.FlowCounterQuantity = 12;
            crtCircuitBoardParam1212.ValvesQuantity = 12;
            crtCircuitBoardParam1212.RetrievalSignalQuantity = 12;
            crtCircuitBoardParam1212.EmptyIndicatorsQuantity = 12;
            crtCircuitBoardParam1212.ReportInputsQuantity = 2;
            crtCircuitBoardParam1212.TempSensorsQuantity = 2;
            crtCircuitBoardParam1212.SensorsQuantity = 2;
            crtCircuitBoardParam1212.KeyQuantity = 12;
            // Blocks is set only on the 1212, 1280 and 0202 entries and, as an empty array, on the
            // fallbacks. All other entries keep whatever CircuitBoardParam starts with.
            crtCircuitBoardParam1212.Blocks = new int[] { 0, 6, 12 };
            circuitBoardParams.Add(crtCircuitBoardParam1212);

            crtCircuitBoardParam1280 = new CircuitBoardParam("1280", CircuitBoardEnum.MULTI_KOMBI_1280, CanNodeTypeEnum.MULTI_MODULE);
            crtCircuitBoardParam1280.AddressSpace = new int[] { 0x18, 0x19, 0x1A, 0x1B, 0x1C, 0x1D, 0x1E, 0x1F, 32, 33, 34, 35, 36, 37, 38, 39 };
            crtCircuitBoardParam1280.HasLock = true;
            crtCircuitBoardParam1280.FlowCounterQuantity = 12;
            crtCircuitBoardParam1280.ValvesQuantity = 12;
            crtCircuitBoardParam1280.RetrievalSignalQuantity = 12;
            crtCircuitBoardParam1280.EmptyIndicatorsQuantity = 12;
            crtCircuitBoardParam1280.ReportInputsQuantity = 2;
            crtCircuitBoardParam1280.TempSensorsQuantity = 2;
            crtCircuitBoardParam1280.SensorsQuantity = 2;
            crtCircuitBoardParam1280.KeyQuantity = 12;
            // Only the 1280 and 0202 multi entries set scale door sensors. 1280 is not passed to
            // the multi fallback below, so the fallback's door-sensor count is raised by 0202's
            // value of 2.
            crtCircuitBoardParam1280.ScaleDoorSensorsQuantity = 12;

            // Thirteen values, 0 through 12, step once per channel, where the 1212 entry steps by
            // six.
            crtCircuitBoardParam1280.Blocks = new int[] { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12 };
            circuitBoardParams.Add(crtCircuitBoardParam1280);

            crtCircuitBoardParam0202 = new CircuitBoardParam("0202", CircuitBoardEnum.MULTI_KOMBI_0202, CanNodeTypeEnum.MULTI_MODULE);
            crtCircuitBoardParam0202.AddressSpace = new int[] { 0x18, 0x19, 0x1A, 0x1B, 0x1C, 0x1D, 0x1E, 0x1F, 32, 33, 34, 35, 36, 37, 38, 39 };
            crtCircuitBoardParam0202.HasLock = true;
            crtCircuitBoardParam0202.FlowCounterQuantity = 2;
            crtCircuitBoardParam0202.ValvesQuantity = 2;
            crtCircuitBoardParam0202.RetrievalSignalQuantity = 2;
            crtCircuitBoardParam0202.EmptyIndicatorsQuantity = 2;
            // Zero counts are set explicitly. A zero SensorsQuantity keeps this board out of
            // GetCircuitBoardAvailableSensors and out of the version-63 raise to 12.
            crtCircuitBoardParam0202.ReportInputsQuantity = 0;
            crtCircuitBoardParam0202.TempSensorsQuantity = 0;
            crtCircuitBoardParam0202.ScaleDoorSensorsQuantity = 2;
            crtCircuitBoardParam0202.SensorsQuantity = 0;
            crtCircuitBoardParam0202.KeyQuantity = 2;

            crtCircuitBoardParam0202.Blocks = new int[] { 0, 2 };
            circuitBoardParams.Add(crtCircuitBoardParam0202);


            crtCircuitBoardParam2682 = new CircuitBoardParam("2682", CircuitBoardEnum.PUMPEN_KOMBI_2682, CanNodeTypeEnum.MULTI_MODULE);
            crtCircuitBoardParam2682.AddressSpace = new int[] { 0x18, 0x19, 0x1A, 0x1B, 0x1C, 0x1D, 0x1E, 0x1F, 32, 33, 34, 35, 36, 37, 38, 39 };
            crtCircuitBoardParam2682.HasLock = true;
            crtCircuitBoardParam2682.FlowCounterQuantity = 10;
            crtCircuitBoardParam2682.ValvesQuantity = 8;
            crtCircuitBoardParam2682.RetrievalSignalQuantity = 2;
            crtCircuitBoardParam2682.EmptyIndicatorsQuantity = 6;
            crtCircuitBoardParam2682.ReportInputsQuantity = 1;
            crtCircuitBoardParam2682.TempSensorsQuantity = 2;
            crtCircuitBoardParam2682.SensorsQuantity = 2;
            crtCircuitBoardParam2682.KeyQuantity = 2;
            circuitBoardParams.Add(crtCircuitBoardParam2682);

            // Merges the listed multi entries into MULTI_MODULE_FALBACK. The display is not
            // included, because crtCircuitBoardParam2800 now points at HOLZFASS, and
            // MULTI_KOMBI_1280 is not listed. The merged addresses are 24 to 39, and each count is
            // raised to the largest member value, for example 12 valves and 30 keys.
            crtCircuitBoardParamMulti = CrtCircuitBoardParamUnknown(new CircuitBoardParam[] { crtCircuitBoardParam1233, crtCircuitBoardParam4244, crtCircuitBoardParam2800, crtCircuitBoardParam3066, crtCircuitBoardParam0606, crtCircuitBoardParam1212, crtCircuitBoardParam0202, crtCircuitBoardParam2682 }, CircuitBoardEnum.MULTI_MODULE_FALBACK, CanNodeTypeEnum.MULTI_MODULE);
            circuitBoardParams.Add(crtCircuitBoardParamMulti);

            // The signal and WALLA entries are identical in prefix, node type, addresses and
            // counts. Since the signal entry is added first, the CanNode lookup returns SIGNAL for
            // a 7622 signal module and never WALLA.
            crtCircuitBoardParamSignal = new CircuitBoardParam("7622", CircuitBoardEnum.SIGNAL, CanNodeTypeEnum.SIGNAL_MODULE);
            crtCircuitBoardParamSignal.AddressSpace = new int[] { 0x28, 0x29, 0x2A, 0x2B, 0x2C, 0x2D, 0x2E, 0x2F };
            crtCircuitBoardParamSignal.ValvesQuantity = 1;
            crtCircuitBoardParamSignal.RetrievalSignalQuantity = 0;
            crtCircuitBoardParamSignal.EmptyIndicatorsQuantity = 6;
            crtCircuitBoardParamSignal.ReportInputsQuantity = 7;
            crtCircuitBoardParamSignal.TempSensorsQuantity = 2;
            crtCircuitBoardParamSignal.SensorsQuantity = 2;

            circuitBoardParams.Add(crtCircuitBoardParamSignal);

            // Reached only when WALLA is requested by enum. CreateCircuitBoard then builds a board
            // labelled SIGNAL that still carries this parameter object.
            crtCircuitBoardParamWalla = new CircuitBoardParam("7622", CircuitBoardEnum.WALLA, CanNodeTypeEnum.SIGNAL_MODULE);
            crtCircuitBoardParamWalla.AddressSpace = new int[] { 0x28, 0x29, 0x2A, 0x2B, 0x2C, 0x2D, 0x2E, 0x2F };
            crtCircuitBoardParamWalla.ValvesQuantity = 1;
            crtCircuitBoardParamWalla.RetrievalSignalQuantity = 0;
            crtCircuitBoardParamWalla.EmptyIndicatorsQuantity = 6;
            crtCircuitBoardParamWalla.ReportInputsQuantity = 7;
            crtCircuitBoardParamWalla.TempSensorsQuantity = 2;
            crtCircuitBoardParamWalla.SensorsQuantity = 2;

            circuitBoardParams.Add(crtCircuitBoardParamWalla);

            // Covers 0x28 to 0x2F. Because both members are identical, the merged counts are
            // raised to the same values they carry.
            crtCircuitBoardParamSignalFallback = CrtCircuitBoardParamUnknown(new CircuitBoardParam[] { crtCircuitBoardParamWalla, crtCircuitBoardParamSignal }, CircuitBoardEnum.SIGNAL_MODULE_FALBACK, CanNodeTypeEnum.SIGNAL_MODULE);

            circuitBoardParams.Add(crtCircuitBoardParamSignalFallback);

            // Registered with node type VALVE_MODULE_6, so it is told apart from the valve module
            // only by its 4004 prefix. Both occupy addresses 32 to 39, written 0x20 to 0x27 below.
            crtCircuitBoardParamTapPlatine = new CircuitBoardParam("4004", CircuitBoardEnum.TAP_PLATINE_4, CanNodeTypeEnum.VALVE_MODULE_6);
            crtCircuitBoardParamTapPlatine.ValvesQuantity = 4;
            crtCircuitBoardParamTapPlatine.RetrievalSignalQuantity = 4;
            crtCircuitBoardParamTapPlatine.EmptyIndicatorsQuantity = 4;
            crtCircuitBoardParamTapPlatine.AddressSpace = new int[] { 32, 33, 34, 35, 36, 37, 38, 39 };
            circuitBoardParams.Add(crtCircuitBoardParamTapPlatine);


            crtCircuitBoardParamValveModul = new CircuitBoardParam("0006", CircuitBoardEnum.VALVE_MODULE_6, CanNodeTypeEnum.VALVE_MODULE_6);
            crtCircuitBoardParamValveModul.AddressSpace = new int[] { 0x20, 0x21, 0x22, 0x23, 0x24, 0x25, 0x26, 0x27 };
            crtCircuitBoardParamValveModul.ValvesQuantity = 6;
            crtCircuitBoardParamValveModul.RetrievalSignalQuantity = 6;
            circuitBoardParams.Add(crtCircuitBoardParamValveModul);


            // The two identical address ranges merge into 32 to 39. The valve module raises valves
            // and retrieval signals to 6, and the tap board raises empty indicators to 4.
            crtCircuitBoardParamValveModulFallback = CrtCircuitBoardParamUnknown(new CircuitBoardParam[] { crtCircuitBoardParamTapPlatine, crtCircuitBoardParamValveModul }, CircuitBoardEnum.VALVE_MODULE_6_FALBACK, CanNodeTypeEnum.VALVE_MODULE_6);
            circuitBoardParams.Add(crtCircuitBoardParamValveModulFallback);

            // The two scale boards share addresses 48 to 55. They differ in scale count (10 versus
            // 12) and in the temperature and general sensor set only on 6612.
            crtCircuitBoardParamScale6610 = new CircuitBoardParam("6610", CircuitBoardEnum.SCALE_MODULE_6610, CanNodeTypeEnum.SCALE_MODULE);
            crtCircuitBoardParamScale6610.AddressSpace = new int[] { 48, 49, 50, 51, 52, 53, 54, 55 };
            crtCircuitBoardParamScale6610.ValvesQuantity = 6;
            crtCircuitBoardParamScale6610.ScalesQuantity = 10;
            crtCircuitBoardParamScale6610.ScaleDoorSensorsQuantity = 6;

            circuitBoardParams.Add(crtCircuitBoardParamScale6610);

            crtCircuitBoardParamScale6612 = new CircuitBoardParam("6612", CircuitBoardEnum.SCALE_MODULE_6612, CanNodeTypeEnum.SCALE_MODULE);
            crtCircuitBoardParamScale6612.AddressSpace = new int[] { 0x30, 0x31, 0x32, 0x33, 0x34, 0x35, 0x36, 0x37 };
            crtCircuitBoardParamScale6612.HasLock = false;
            crtCircuitBoardParamScale6612.ValvesQuantity = 6;
            crtCircuitBoardParamScale6612.TempSensorsQuantity = 1;
            crtCircuitBoardParamScale6612.SensorsQuantity = 1;
            crtCircuitBoardParamScale6612.ScalesQuantity = 12;
            crtCircuitBoardParamScale6612.ScaleDoorSensorsQuantity = 6;

            circuitBoardParams.Add(crtCircuitBoardParamScale6612);

            // The scale fallback is raised to 12 scales and 6 door sensors and keeps the shared 48
            // to 55 range.
            crtCircuitBoardParamScaleFallback = CrtCircuitBoardParamUnknown(new CircuitBoardParam[] { crtCircuitBoardParamScale6610, crtCircuitBoardParamScale6612 }, CircuitBoardEnum.SCALE_MODULE_FALBACK, CanNodeTypeEnum.SCALE_MODULE);
            circuitBoardParams.Add(crtCircuitBoardParamScaleFallback);

            // From major version 51, four barrel-switcher entries share node type BARREL_SWITCHER
            // and addresses 0x50 to 0x5F and differ only in prefix. Below 51 none of them is
            // registered, so GetCircuitBoardParam with one of their enums throws.
            if (DataLoaderFactory.Instance.GetMajorVersion() >= 51)
            {
                CircuitBoardParam crtCircuitBoardParamMulti1081 = new CircuitBoardParam("1081", CircuitBoardEnum.BARREL_SWITCHER_MULTI_1081, CanNodeTypeEnum.BARREL_SWITCHER);
                crtCircuitBoardParamMulti1081.AddressSpace = new int[] { 0x50, 0x51, 0x52, 0x53, 0x54, 0x55, 0x56, 0x57, 0x58, 0x59, 0x5A, 0x5B, 0x5C, 0x5D, 0x5E, 0x5F };
                crtCircuitBoardParamMulti1081.FlowCounterQuantity = fb_FlowCounterQuantity;
                crtCircuitBoardParamMulti1081.ValvesQuantity = 14;
                crtCircuitBoardParamMulti1081.EmptyIndicatorsQuantity = 1;
                crtCircuitBoardParamMulti1081.ReportInputsQuantity = fb_ReportInputsQuantity;
                crtCircuitBoardParamMulti1081.TempSensorsQuantity = fb_TempSensorsQuantity;
                crtCircuitBoardParamMulti1081.SensorsQuantity = fb_SensorsQuantity;
                circuitBoardParams.Add(crtCircuitBoardParamMulti1081);

                CircuitBoardParam crtCircuitBoardParamMulti3141 = new CircuitBoardParam("3141", CircuitBoardEnum.BARREL_SWITCHER_KEG_3141, CanNodeTypeEnum.BARREL_SWITCHER);
                crtCircuitBoardParamMulti3141.AddressSpace = new int[] { 0x50, 0x51, 0x52, 0x53, 0x54, 0x55, 0x56, 0x57, 0x58, 0x59, 0x5A, 0x5B, 0x5C, 0x5D, 0x5E, 0x5F };
                crtCircuitBoardParamMulti3141.FlowCounterQuantity = fb_FlowCounterQuantity;
                crtCircuitBoardParamMulti3141.ValvesQuantity = 14;
                crtCircuitBoardParamMulti3141.EmptyIndicatorsQuantity = 1;
                crtCircuitBoardParamMulti3141.ReportInputsQuantity = fb_ReportInputsQuantity;
                crtCircuitBoardParamMulti3141.TempSensorsQuantity = fb_TempSensorsQuantity;
                crtCircuitBoardParamMulti3141.SensorsQuantity = fb_SensorsQuantity;
                circuitBoardParams.Add(crtCircuitBoardParamMulti3141);


                CircuitBoardParam crtCircuitBoardParamMulti6100 = new CircuitBoardParam("6100", CircuitBoardEnum.BARREL_SWITCHER_MULTI_6100, CanNodeTypeEnum.BARREL_SWITCHER);
                crtCircuitBoardParamMulti6100.AddressSpace = new int[] { 0x50, 0x51, 0x52, 0x53, 0x54, 0x55, 0x56, 0x57, 0x58, 0x59, 0x5A, 0x5B, 0x5C, 0x5D, 0x5E, 0x5F };
                crtCircuitBoardParamMulti6100.FlowCounterQuantity = fb_FlowCounterQuantity;
                crtCircuitBoardParamMulti6100.ValvesQuantity = 14;
                crtCircuitBoardParamMulti6100.EmptyIndicatorsQuantity = 1;
                crtCircuitBoardParamMulti6100.ReportInputsQuantity = fb_ReportInputsQuantity;
                crtCircuitBoardParamMulti6100.TempSensorsQuantity = fb_TempSensorsQuantity;
                crtCircuitBoardParamMulti6100.SensorsQuantity = fb_SensorsQuantity;
                circuitBoardParams.Add(crtCircuitBoardParamMulti6100);

                CircuitBoardParam crtCircuitBoardParamMulti4244 = new CircuitBoardParam("4244", CircuitBoardEnum.BARREL_SWITCHER_MULTI_4244, CanNodeTypeEnum.BARREL_SWITCHER);
                crtCircuitBoardParamMulti4244.AddressSpace = new int[] { 0x50, 0x51, 0x52, 0x53, 0x54, 0x55, 0x56, 0x57, 0x58, 0x59, 0x5A, 0x5B, 0x5C, 0x5D, 0x5E, 0x5F };
                crtCircuitBoardParamMulti4244.FlowCounterQuantity = fb_FlowCounterQuantity;
                crtCircuitBoardParamMulti4244.ValvesQuantity = 14;
                crtCircuitBoardParamMulti4244.EmptyIndicatorsQuantity = 1;
                crtCircuitBoardParamMulti4244.ReportInputsQuantity = fb_ReportInputsQuantity;
                crtCircuitBoardParamMulti4244.TempSensorsQuantity = fb_TempSensorsQuantity;
                crtCircuitBoardParamMulti4244.SensorsQuantity = fb_SensorsQuantity;
                circuitBoardParams.Add(crtCircuitBoardParamMulti4244);
            }

            // Reuses prefix 3141 of the keg switcher. The node type CLEANE_REQUIPMENT keeps the
            // two apart in the CanNode lookup.
            if (DataLoaderFactory.Instance.GetMajorVersion() >= 51)
            {
                crtCircuitBoardParamDvec = new CircuitBoardParam("3141", CircuitBoardEnum.CLEANER_EQUIPMENT, CanNodeTypeEnum.CLEANE_REQUIPMENT);
                crtCircuitBoardParamDvec.AddressSpace = new int[] { 0x60, 0x61, 0x62, 0x63, 0x64, 0x65, 0x66, 0x67 };
                crtCircuitBoardParamDvec.FlowCounterQuantity = fb_FlowCounterQuantity;
                crtCircuitBoardParamDvec.ValvesQuantity = fb_ValvesQuantity;
                crtCircuitBoardParamDvec.ReportInputsQuantity = fb_ReportInputsQuantity;
                crtCircuitBoardParamDvec.TempSensorsQuantity = fb_TempSensorsQuantity;
                crtCircuitBoardParamDvec.SensorsQuantity = fb_SensorsQuantity;
                circuitBoardParams.Add(crtCircuitBoardParamDvec);
            }

            // Uses prefix 0006 like the valve module but node type ALIEN_DEVICE. Reassigning
            // crtCircuitBoardParamDvec leaves the previously added entry in the list unchanged.
            if (DataLoaderFactory.Instance.GetMajorVersion() >= 51)
            {
                crtCircuitBoardParamDvec = new CircuitBoardParam("0006", CircuitBoardEnum.DTEC, CanNodeTypeEnum.ALIEN_DEVICE);
                crtCircuitBoardParamDvec.AddressSpace = new int[] { 0x68, 0x69, 0x6A, 0x6B, 0x6C, 0x6D, 0x6E, 0x6F, 0x70, 0x71, 0x72, 0x73, 0x74, 0x75, 0x76, 0x77 };
                crtCircuitBoardParamDvec.ValvesQuantity = 6;
                crtCircuitBoardParamDvec.RetrievalSignalQuantity = 6;
                circuitBoardParams.Add(crtCircuitBoardParamDvec);
            }

            // Present only from major version 66. It shares prefix 3141 and is separated from the
            // other 3141 entries by its own node type.
            if (DataLoaderFactory.Instance.GetMajorVersion() >= 66)
            {
                crtCircuitBoardParamDvec = new CircuitBoardParam("3141", CircuitBoardEnum.BASE_LOAD_SWITCHER, CanNodeTypeEnum.BASE_LOAD_SWITCHER);
                crtCircuitBoardParamDvec.AddressSpace = new int[] { 0x78, 0x79, 0x7A, 0x7B, 0x7C, 0x7D, 0x7E, 0x7F };
                crtCircuitBoardParamDvec.SensorsQuantity = 1;
                crtCircuitBoardParamDvec.ReportInputsQuantity = 3;
                circuitBoardParams.Add(crtCircuitBoardParamDvec);
            }

            // Present from version 48. It uses only even addresses from 0x40 to 0x4E and sets no
            // counts of its own.
            if (DataLoaderFactory.Instance.GetMajorVersion() >= 48)
            {
                crtCircuitBoardParamDvec = new CircuitBoardParam("1022", CircuitBoardEnum.DEVICE_AP, CanNodeTypeEnum.DEVICE_AP_MODULE);
                crtCircuitBoardParamDvec.AddressSpace = new int[] { 0x40, 0x42, 0x44, 0x46, 0x48, 0x4A, 0x4C, 0x4E };
                circuitBoardParams.Add(crtCircuitBoardParamDvec);
            }

            // Das ist die Base für die Anderen Platinen
            crtCircuitBoardParam04120 = new CircuitBoardParam("0000", CircuitBoardEnum.UNKNOWN, CanNodeTypeEnum.UNKNOWN);
            // Added last with prefix 0000 and node type UNKNOWN, so every more specific entry is
            // tried first in the CanNode lookup. Its counts come from the fb_ defaults.
            // GetEnumsFlowCounterQuantity, GetEnumsValvesQuantity and GetCircuitBoardsByAddress
            // skip it explicitly.
            crtCircuitBoardParam04120.AddressSpace = new int[] { 0x18, 0x19, 0x1A, 0x1B, 0x1C, 0x1D, 0x1E, 0x1F };
            crtCircuitBoardParam04120.FlowCounterQuantity = fb_FlowCounterQuantity;
            crtCircuitBoardParam04120.ValvesQuantity = fb_ValvesQuantity;
            crtCircuitBoardParam04120.RetrievalSignalQuantity = fb_RetrievalSignalQuantity;
            crtCircuitBoardParam04120.EmptyIndicatorsQuantity = fb_EmptyIndicatorsQuantity;
            crtCircuitBoardParam04120.ReportInputsQuantity = fb_ReportInputsQuantity;
            crtCircuitBoardParam04120.TempSensorsQuantity = fb_TempSensorsQuantity;
            crtCircuitBoardParam04120.SensorsQuantity = fb_SensorsQuantity;
            crtCircuitBoardParam04120.KeyQuantity = fb_KeyQuantity;
            circuitBoardParams.Add(crtCircuitBoardParam04120);

            // Ab Version 63 werden vorhandene Sensoren auf 12 gesetzt.
            if (DataLoaderFactory.Instance.GetMajorVersion() >= 63)
            {
                // Runs after the fallbacks were merged, so a fallback with a nonzero sensor count
                // is also set to 12 instead of keeping its merged maximum. Zero stays zero; for
                // example, MULTI_KOMBI_0202 keeps 0 sensors.
                foreach (CircuitBoardParam crtCircuitBoardParam in circuitBoardParams)
                {
                    if (crtCircuitBoardParam.SensorsQuantity != 0)
                    {
                        crtCircuitBoardParam.SensorsQuantity = 12;
                    }
                }
            }
        }

        /// <summary>
        /// Builds a fallback entry under prefix 0000 for the given enum and node type, describing a
        /// board that could be any of cbParms. Its addresses are the sorted union of theirs, every
        /// count is raised to the largest member value, the lock is on and Blocks is empty. An
        /// empty cbParms array yields an empty address space.
        /// </summary>
        private CircuitBoardParam CrtCircuitBoardParamUnknown(CircuitBoardParam[] cbParms, CircuitBoardEnum circuitBoardEnum, CanNodeTypeEnum canNodeTypeEnum)
        {
            CircuitBoardParam result = new CircuitBoardParam("0000", circuitBoardEnum, canNodeTypeEnum);
            // The Contains check keeps each address once. For the valve fallback both members list
            // 32 to 39, so the union has 8 entries, not 16.
            List<int> adl = new List<int>();
            for (int i = 0; i < cbParms.Length; i++)
            {
                for (int j = 0; j < cbParms[i].AddressSpace.Length; j++)
                {
                    int val = cbParms[i].AddressSpace[j];

                    if (!adl.Contains(val))
                    {
                        adl.Add(val);
                    }
                }
            }
            // Sorting puts the lowest address first, which
            // GetCircuitBoardAvailableScaleDoorSensors and GetCircuitBoardAvailableSensors use as
            // their ordering key. For the multi fallback that first address is 24.
            adl.Sort();
            result.AddressSpace = adl.ToArray();
            result.HasLock = true;
            result.Blocks = new int[] { };


            // Each count starts from the new object's own value and is raised whenever a member
            // has more. Counts are maxima, not sums: the tap board's 4 valves and the valve
            // module's 6 give 6, not 10.
            for (int i = 0; i < cbParms.Length; i++)
            {
                if (cbParms[i].ValvesQuantity > result.ValvesQuantity)
                {
                    result.ValvesQuantity = cbParms[i].ValvesQuantity;
                }
                if (cbParms[i].RetrievalSignalQuantity > result.RetrievalSignalQuantity)
                {
                    result.RetrievalSignalQuantity = cbParms[i].RetrievalSignalQuantity;
                }
                if (cbParms[i].ReportInputsQuantity > result.ReportInputsQuantity)
                {
                    result.ReportInputsQuantity = cbParms[i].ReportInputsQuantity;
                }
                if (cbParms[i].TempSensorsQuantity > result.TempSensorsQuantity)
                {
                    result.TempSensorsQuantity = cbParms[i].TempSensorsQuantity;
                }
                if (cbParms[i].SensorsQuantity > result.SensorsQuantity)
                {
                    result.SensorsQuantity = cbParms[i].SensorsQuantity;
                }
                if (cbParms[i].FlowCounterQuantity > result.FlowCounterQuantity)
                {
                    result.FlowCounterQuantity = cbParms[i].FlowCounterQuantity;
                }
                if (cbParms[i].EmptyIndicatorsQuantity > result.EmptyIndicatorsQuantity)
                {
                    result.EmptyIndicatorsQuantity = cbParms[i].EmptyIndicatorsQuantity;
                }
                if (cbParms[i].KeyQuantity > result.KeyQuantity)
                {
                    result.KeyQuantity = cbParms[i].KeyQuantity;
                }
                if (cbParms[i].ScalesQuantity > result.ScalesQuantity)
                {
                    result.ScalesQuantity = cbParms[i].ScalesQuantity;
                }
                if (cbParms[i].ScaleDoorSensorsQuantity > result.ScaleDoorSensorsQuantity)
                {
                    result.ScaleDoorSensorsQuantity = cbParms[i].ScaleDoorSensorsQuantity;
                }
            }

            return result;
        }

        /// <summary>
        /// Returns the first entry with the given enum. No enum is registered twice in the
        /// constructor, so that entry is the only one.
        /// </summary>
        public CircuitBoardParam GetCircuitBoardParam(CircuitBoardEnum circuitBoardEnum)
        {
            foreach (CircuitBoardParam circuitBoardParam in circuitBoardParams)
            {
                if (circuitBoardParam.CircuitBoardEnum.Equals(circuitBoardEnum))
                {
                    return circuitBoardParam;
                }
            }

            // Thrown for any enum not in the catalogue. This includes the version-gated kinds
            // (barrel switchers, cleaner, DTEC, base load switcher, device AP) when the major
            // version is below their threshold.
            throw new Exception("CircuitBoardEnum " + circuitBoardEnum.ToString() + " is not part of circuitBoardParams");
        }

        /// <summary>
        /// Returns the first entry whose prefix starts the node's eight-digit product code and
        /// whose node type equals the node's type, or null. Example: a MULTI_MODULE node with code
        /// 28001234 skips the display entry because its type differs, and returns HOLZFASS.
        /// </summary>
        private CircuitBoardParam GetCircuitBoardParam(CanNode canNode)
        {
            foreach (CircuitBoardParam circuitBoardParam in circuitBoardParams)
            {
                // The padded string is rebuilt on every pass. Both conditions must hold, so a
                // prefix alone never selects an entry.
                if (GetProductCodeString(canNode).StartsWith(circuitBoardParam.ProductCodePrefix) && canNode.Type == circuitBoardParam.CanNodeTypeEnum)
                {
                    return circuitBoardParam;
                }
            }
            return null;
        }

        /// <summary>
        /// Lists enums with a nonzero flow counter count in catalogue order. UNKNOWN is left out,
        /// which its fb_ default of 12 would otherwise include, while fallbacks such as
        /// MULTI_MODULE_FALBACK remain.
        /// </summary>
        public List<CircuitBoardEnum> GetEnumsFlowCounterQuantity()
        {
            List<CircuitBoardEnum> circuitBoardEnumList = new List<CircuitBoardEnum>();
            foreach (CircuitBoardParam circuitBoardParam in circuitBoardParams)
            {
                if (circuitBoardParam.FlowCounterQuantity != 0 && (circuitBoardParam.CircuitBoardEnum != CircuitBoardEnum.UNKNOWN))
                {
                    circuitBoardEnumList.Add(circuitBoardParam.CircuitBoardEnum);
                }
            }
            return circuitBoardEnumList;
        }

        /// <summary>
        /// Returns the same list with the default board for the tap layout type, as MuxCircuitBoard
        /// reports it, moved to the front.
        /// </summary>
        public List<CircuitBoardEnum> GetEnumsFlowCounterQuantity(TapLayoutTypeEnum tapLayoutType)
        {
            List<CircuitBoardEnum> result = GetEnumsFlowCounterQuantity();
            MoveToFront(result, MuxCircuitBoard.GetDefaultFlowCounterCircuitBoard(tapLayoutType));
            return result;
        }

        /// <summary>
        /// Same as the flow counter list but for valves: nonzero valve count, UNKNOWN excluded,
        /// catalogue order.
        /// </summary>
        public List<CircuitBoardEnum> GetEnumsValvesQuantity()
        {
            List<CircuitBoardEnum> circuitBoardEnumList = new List<CircuitBoardEnum>();
            foreach (CircuitBoardParam circuitBoardParam in circuitBoardParams)
            {
                if (circuitBoardParam.ValvesQuantity != 0 && (circuitBoardParam.CircuitBoardEnum != CircuitBoardEnum.UNKNOWN))
                {
                    circuitBoardEnumList.Add(circuitBoardParam.CircuitBoardEnum);
                }
            }
            return circuitBoardEnumList;
        }

        /// <summary>
        /// Moves the default valve board for the valve type, as MuxCircuitBoard reports it, to the
        /// front.
        /// </summary>
        public List<CircuitBoardEnum> GetEnumsValvesQuantity(ValveTypeEnum valveType)
        {
            List<CircuitBoardEnum> result = GetEnumsValvesQuantity();
            MoveToFront(result, MuxCircuitBoard.GetDefaultValveCircuitBoard(valveType));
            return result;
        }

        /// <summary>
        /// Leaves the list untouched when the preferred enum is UNKNOWN or absent. Otherwise it
        /// removes the enum and reinserts it at index 0, so the other entries keep their relative
        /// order: [A, B, C] with preferred C becomes [C, A, B].
        /// </summary>
        private static void MoveToFront(List<CircuitBoardEnum> circuitBoardEnums, CircuitBoardEnum preferred)
        {
            if (preferred == CircuitBoardEnum.UNKNOWN || !circuitBoardEnums.Contains(preferred))
            {
                return;
            }

            circuitBoardEnums.Remove(preferred);
            circuitBoardEnums.Insert(0, preferred);
        }

        /// <summary>
        /// Returns every catalogue enum, fallbacks and UNKNOWN included. They are sorted by
        /// position in customOrder first and by product-code prefix second. Enums missing from
        /// customOrder share the key customOrder.Count and follow all listed ones.
        /// </summary>
        public List<CircuitBoardEnum> GetCircuitBoardAvailable()
        {
            List<CircuitBoardEnum> customOrder = new List<CircuitBoardEnum>
            {
                CircuitBoardEnum.MULTI_KOMBI_1280,
                CircuitBoardEnum.DLST_MODULE_6,
                CircuitBoardEnum.PUMPEN_KOMBI_2682,
                CircuitBoardEnum.SIGNAL,                    // .SIGNAL vor .SIGNAL_MODULE_FALBACK
                CircuitBoardEnum.BARREL_SWITCHER_MULTI_1081,     // BARREL_SWITCHER vor .SIGNAL_MODULE_FALBACK
                CircuitBoardEnum.BARREL_SWITCHER_KEG_3141,       // BARREL_SWITCHER vor .SIGNAL_MODULE_FALBACK
                CircuitBoardEnum.BARREL_SWITCHER_MULTI_6100,     // BARREL_SWITCHER vor .SIGNAL_MODULE_FALBACK
                CircuitBoardEnum.CLEANER_EQUIPMENT,         // CLEANER_EQUIPMENT vor .SIGNAL_MODULE_FALBACK
                CircuitBoardEnum.SCALE_MODULE_6610,         // SCALE_MODULE vor .SIGNAL_MODULE_FALBACK
                CircuitBoardEnum.SCALE_MODULE_6612,         // SCALE_MODULE vor .SIGNAL_MODULE_FALBACK
            };

            List<CircuitBoardEnum> result = new List<CircuitBoardEnum>();
            // This first sort sets the prefix order. That order survives among equal keys of the
            // second sort, because Enumerable.OrderBy is stable.
            foreach (CircuitBoardParam temp in circuitBoardParams.OrderBy(x => x.ProductCodePrefix))
            {
                result.Add(temp.CircuitBoardEnum);
            }
            // Example: SIGNAL gets key 3 and SIGNAL_MODULE_FALBACK gets 10, so SIGNAL comes first.
            // The unlisted entries then begin with the four fallbacks and UNKNOWN, all sharing
            // prefix 0000, in catalogue order. Listed enums not registered below version 51 are
            // simply absent.
            return result
                .OrderBy(e => customOrder.Contains(e) ? customOrder.IndexOf(e) : customOrder.Count)
                .ToList();
        }

        /// <summary>
        /// Lists boards with a nonzero scale door sensor count, ordered by lowest address. Among
        /// the entries that set the count: MULTI_KOMBI_1280, MULTI_KOMBI_0202 and
        /// MULTI_MODULE_FALBACK start at 24; SCALE_MODULE_6610, SCALE_MODULE_6612 and
        /// SCALE_MODULE_FALBACK start at 48. Ties keep catalogue order.
        /// </summary>
        public List<CircuitBoardEnum> GetCircuitBoardAvailableScaleDoorSensors()
        {
            List<CircuitBoardEnum> result = new List<CircuitBoardEnum>();
            // AddressSpace[0] needs every entry to have at least one address, and each entry built
            // in the constructor has a non-empty range.
            foreach (CircuitBoardParam cbParam in circuitBoardParams.OrderBy(x => x.AddressSpace[0]))
            {
                if (cbParam.ScaleDoorSensorsQuantity != 0)
                {
                    result.Add(cbParam.CircuitBoardEnum);
                }
            }
            return result;
        }

        /// <summary>
        /// Same ordering, for boards with a nonzero general sensor count. From version 63 all those
        /// counts are 12, so boards differ only in whether they appear at all.
        /// </summary>
        public List<CircuitBoardEnum> GetCircuitBoardAvailableSensors()
        {
            List<CircuitBoardEnum> result = new List<CircuitBoardEnum>();
            foreach (CircuitBoardParam cbParam in circuitBoardParams.OrderBy(x => x.AddressSpace[0]))
            {
                if (cbParam.SensorsQuantity != 0)
                {
                    result.Add(cbParam.CircuitBoardEnum);
                }
            }
            return result;
        }

        /// <summary>
        /// Refreshes five child collections of a newly built board from their controllers. Each
        /// loader replaces its list, so calling this twice does not duplicate entries.
        /// </summary>
        private void LoadData(CircuitBoard circuitBoard)
        {
            LoadDataCanFailureInput(circuitBoard);
            LoadDataCanTempSensor(circuitBoard);
            LoadDataCanSensor(circuitBoard);
            LoadDataScaleDoorSensors(circuitBoard);
            LoadDataScales(circuitBoard);
        }
        /// <summary>
        /// Clears and refills the scales for the board's node. A board without a CanNode keeps its
        /// list as it is.
        /// </summary>
        private void LoadDataScales(CircuitBoard circuitBoard)
        {
            if (circuitBoard.CanNode == null)
                return;

            circuitBoard.Scales.Clear();
            circuitBoard.Scales.AddRange(DataLoaderFactory.Instance.GetDataLoader().GetScaleCtl().GetScales(circuitBoard.CanNode));
        }
        /// <summary>
        /// Same clear-and-refill for scale door sensors.
        /// </summary>
        private void LoadDataScaleDoorSensors(CircuitBoard circuitBoard)
        {
            if (circuitBoard.CanNode == null)
                return;

            circuitBoard.ScaleDoorSensors.Clear();
            circuitBoard.ScaleDoorSensors.AddRange(DataLoaderFactory.Instance.GetDataLoader().GetScaleDoorSensorCtl().GetScaleDoorSensors(circuitBoard.CanNode));
        }

        /// <summary>
        /// Same clear-and-refill for failure inputs.
        /// </summary>
        private void LoadDataCanFailureInput(CircuitBoard circuitBoard)
        {
            if (circuitBoard.CanNode == null)
                return;

            circuitBoard.CanFailureInputs.Clear();
            circuitBoard.CanFailureInputs.AddRange(DataLoaderFactory.Instance.GetDataLoader().GetCanFailureInputCtl().GetCanFailureInputs(circuitBoard.CanNode));
        }

        /// <summary>
        /// DEPRECATED: CanTempSensor wird nur bis DB-Version 62.0.0 unterstützt und ist ab 63.0.0 durch CanSensor ersetzt.
        /// Ab DB 63 liefern GetCanTempSensorCtl() und CrtCanTempSensorFactory() null.
        /// Für neue Funktionen CanSensor / CanSensorCtl verwenden.
        /// </summary>
        [Obsolete("Veraltet: CanTempSensor wird nur bis DB-Version 62.0.0 unterstützt und ist ab 63.0.0 durch CanSensor ersetzt. Ab DB 63 liefern GetCanTempSensorCtl() und CrtCanTempSensorFactory() null. Für neue Funktionen CanSensor / CanSensorCtl verwenden.")]
        private void LoadDataCanTempSensor(CircuitBoard circuitBoard)
        {
            if (circuitBoard.CanNode == null)
                return;

            circuitBoard.CanTempSensors.Clear();
            // The list is cleared first, so when the controller is null the board ends up with no
            // temperature sensors at all.
            if (DataLoaderFactory.Instance.GetDataLoader().GetCanTempSensorCtl() != null)
            {
                circuitBoard.CanTempSensors.AddRange(DataLoaderFactory.Instance.GetDataLoader().GetCanTempSensorCtl().GetCanTempSensors(circuitBoard.CanNode));
            }
        }
        private void LoadDataCanSensor(CircuitBoard circuitBoard)
        {
            if (circuitBoard.CanNode == null)
                return;

            circuitBoard.CanSensors.Clear();
            // Clears and refills the general sensors. A null controller leaves the list empty.
            if (DataLoaderFactory.Instance.GetDataLoader().GetCanSensorCtl() != null)
            {
                circuitBoard.CanSensors.AddRange(DataLoaderFactory.Instance.GetDataLoader().GetCanSensorCtl().GetCanSensors(circuitBoard.CanNode));
            }
        }

        /// <summary>
        /// Saves an existing board only when the passed key equals its current DBKey. Otherwise it
        /// logs a serious error and returns 0, meaning nothing was written.
        /// </summary>
        internal override int UpdateData(SmartProduct smartProduct, DBKey dbKey)
        {
            CircuitBoard myCircuitBoard = (CircuitBoard)smartProduct;
            if (dbKey.Equals(smartProduct.DBKey))
            {
                return AlterData(myCircuitBoard);
            }
            else
            {
                LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, "Update CircuitBoard kann nicht durchgeführt werden, da der Key sich geändert hatt OldKey: " + smartProduct.DBKey.ToString() + " NewKey: " + dbKey.ToString());
                return 0;
            }
        }

        /// <summary>
        /// Saves a new board through AlterData. Only when at least one write succeeded does it seed
        /// a HOLZFASS board with a flow counter and a pool tap layout. The return value is the
        /// AlterData count, which does not include the seeded records.
        /// </summary>
        internal override int AddData(SmartProduct smartProduct)
        {
            CircuitBoard myCircuitBoard = (CircuitBoard)smartProduct;
            int result = AlterData(myCircuitBoard);
            if (result != 0)
            {
                if (myCircuitBoard.CircuitBoardEnum == CircuitBoardEnum.HOLZFASS)
                {
                    DataLoader dataLoader = DataLoaderFactory.Instance.GetDataLoader();

                    
                    LogWriter.Instance.Log(MessageType.INFO, "Es wurde ein CanNode vom Typ Holzfass erstellt.");
                    LogWriter.Instance.Log(MessageType.INFO, "Nun wird dafür automatisch ein FlowCounter erstellt..");

                    FlowCounterTemplate flowCounterTemplate = dataLoader.GetFlowCounterTemplateCtl().GetDefaultTemplate();
                    // Uses the first template in the reservoir when no default is set. Indexing
                    // [0] requires the reservoir to hold at least one template.
                    if (flowCounterTemplate == null) { flowCounterTemplate = dataLoader.GetFlowCounterTemplateCtl().GetReservoir().GetSmartProducts()[0]; }

                    FlowCounter newFlowCounter = new FlowCounter(myCircuitBoard.ModuleNr);
                    newFlowCounter.FlowCounterTemplate = flowCounterTemplate;
                    // The node is fetched from the CanNode reservoir by the key of the board's
                    // node, which AlterData wrote just before.
                    newFlowCounter.SetCanNode(dataLoader.GetCanNodeCtl().GetReservoir().GetSmartProduct(myCircuitBoard.CanNode.DBKey, true));
                    newFlowCounter.Number = 1;
                    newFlowCounter.Name = Ausgabetexte.FlowCounter_HOLZFASS;
                    // The flow counter gets number 1, 250 impulses per liter, zero threshold and
                    // stop correction, and State 1, since Convert.ToInt32(true) is 1.
                    newFlowCounter.ImpulsesPerLiter = 250;   //Eventuell muss dies von dem Benutzer noch angepasst werden
                    newFlowCounter.State = Convert.ToInt32(true);
                    newFlowCounter.ThresholdLowImpPerSec = 0;
                    newFlowCounter.StopCorrectionImpulses = 0;
                    // Inserted before the tap layout is built, because the layout refers to this
                    // flow counter.
                    dataLoader.GetFlowCounterCtl().Insert(newFlowCounter);

                    LogWriter.Instance.Log(MessageType.INFO, "... FlowCounter: " + newFlowCounter.ToJson());


                    LogWriter.Instance.Log(MessageType.INFO, "Nun wird ein TapLayout für den FlowCounter erstellt.");


                    TapLayout newTapLayout = new TapLayout(myCircuitBoard.ModuleNr);
                    newTapLayout.Type = TapLayoutTypeEnum.TAP_POOL;
                    newTapLayout.SetFlowCounter(newFlowCounter);
                    // int.MinValue goes into both fields, the same value CreateCircuitBoard tests
                    // canNode.Id against before looking up a display.
                    newTapLayout.MixValveGroupId = int.MinValue;
                    newTapLayout.EmptyCorrectionMl = int.MinValue;
                    dataLoader.GetTapLayoutCtl().Insert(newTapLayout);

                    LogWriter.Instance.Log(MessageType.INFO, "... TapLayout erstellt " + newTapLayout.ToJson());
                }
            }
            return result;
        }

        /// <summary>
        /// Writes the board's node, display and child records through their controllers and returns
        /// how many writes reported success, so 0 means nothing changed. Child items flagged for
        /// deletion are removed from the board's lists after a successful write.
        /// </summary>
        private int AlterData(CircuitBoard myCircuitBoard)
        {
            int result = 0;
            // The node is written before its association is set and before the display record
            // below refers to it.
            if (GetDataLoader().GetCanNodeCtl().Alter(myCircuitBoard.CanNode)) { result++; }

            // CanNode Assoziationen von Dependent Objects herstellen
            if (myCircuitBoard.DBKey.IsEmpty)
            {
                // Bei neu angelegten CanNode.DBKey.IsEmpty ist true.
                myCircuitBoard.SetCanNode(myCircuitBoard.CanNode);
            }

            // Only display nodes carry a CanDisplay. It is updated when the module's reservoir
            // already holds a display for this node key, and inserted otherwise.
            if (myCircuitBoard.CanNode.IsDisplay())
            {
                myCircuitBoard.CanDisplay.SetCanNode(myCircuitBoard.CanNode);
                if (GetDataLoader().GetCanDisplayCtl().GetReservoir().GetSmartProducts(myCircuitBoard.ModuleNr).Exists(x => x.CanNode.DBKey.Equals(myCircuitBoard.CanNode.DBKey)))
                {
                    if (GetDataLoader().GetCanDisplayCtl().Update(myCircuitBoard.CanDisplay, myCircuitBoard.CanDisplay.DBKey)) { result++; }
                }
                else
                {
                    if (GetDataLoader().GetCanDisplayCtl().Insert(myCircuitBoard.CanDisplay)) { result++; }
                }
            }

            // Loops over a ToList copy, so the board's own list can shrink inside the loop without
            // breaking the enumerator. An item counts, and may be removed, only when Alter returns
            // true.
            foreach (Scale he in myCircuitBoard.Scales.ToList())
            {
                if (GetDataLoader().GetScaleCtl().Alter(he))
                {
                    if (he.DeleteMeFlag) { myCircuitBoard.Scales.Remove(he); }
                    result++;
                }
            }
            foreach (ScaleDoorSensor he in myCircuitBoard.ScaleDoorSensors.ToList())
            {
                if (GetDataLoader().GetScaleDoorSensorCtl().Alter(he))
                {
                    if (he.DeleteMeFlag) { myCircuitBoard.ScaleDoorSensors.Remove(he); }
                    result++;
                }
            }
            foreach (CanFailureInputs he in myCircuitBoard.CanFailureInputs.ToList())
            {
                if (GetDataLoader().GetCanFailureInputCtl().Alter(he))
                {
                    if (he.DeleteMeFlag) { myCircuitBoard.CanFailureInputs.Remove(he); }
                    result++;
                }
            }
            // Calls GetCanTempSensorCtl() once per item, so it relies on the list being empty
            // whenever that controller is null, as LoadDataCanTempSensor arranges.
            foreach (CanTempSensor he in myCircuitBoard.CanTempSensors.ToList())
            {
                if (GetDataLoader().GetCanTempSensorCtl().Alter(he))
                {
                    if (he.DeleteMeFlag) { myCircuitBoard.CanTempSensors.Remove(he); }
                    result++;
                }
            }
            foreach (CanSensor he in myCircuitBoard.CanSensors.ToList())
            {
                if (GetDataLoader().GetCanSensorCtl().Alter(he))
                {
                    if (he.DeleteMeFlag) { myCircuitBoard.CanSensors.Remove(he); }
                    result++;
                }
            }
            return result;
        }

        /// <summary>
        /// Determines the board kind from the node's product code, with the type mapping as
        /// fallback, and builds the board from it.
        /// </summary>
        internal CircuitBoard CreateCircuitBoard(CanNode canNode)
        {
            return CreateCircuitBoard(GetCircuitBoardEnumByProductCode(canNode), canNode);
        }

        internal CircuitBoard CreateCircuitBoard(CircuitBoardEnum circuitBoardEnum, CanNode canNode)
        {
            CircuitBoard result;
            // The enum must be registered, or GetCircuitBoardParam throws. When the node type is
            // known but differs from the entry's, the kind is taken from the type alone. Example:
            // code 12330000 on a SIGNAL_MODULE node resolves by prefix to MULTI_KOMBI_3, whose
            // MULTI_MODULE type conflicts, so SIGNAL_MODULE_FALBACK is used.
            CircuitBoardParam circuitBoardParam = GetCircuitBoardParam(circuitBoardEnum);

            //Widerspricht ein bekannter CanNode.Type dem Produktcode, wird die Platine aus dem Typ ermittelt
            if ((canNode.Type != CanNodeTypeEnum.UNKNOWN) && (canNode.Type != circuitBoardParam.CanNodeTypeEnum))
            {
                LogWriter.Instance.Log(MessageType.WARNING, "Platinen-Typ und Produktcode wiedersprechen sich: " + canNode.GetTechnicalDescription());
                circuitBoardEnum = GetCircuitBoardEnumByType(canNode);
                circuitBoardParam = GetCircuitBoardParam(circuitBoardEnum);
            }
            // Scale kinds get the CircuitBoardScale subclass, display boards also get their
            // CanDisplay, and all other kinds get a plain CircuitBoard.
            switch (circuitBoardEnum)
            {
                case CircuitBoardEnum.DISPLAY_MODULE:
                    {
                        result = new CircuitBoard(canNode, circuitBoardEnum, circuitBoardParam);
                        // A node whose Id is int.MinValue is not looked up. Otherwise the stored
                        // display is fetched by ModuleNr and Id.
                        if (canNode.Id != int.MinValue)
                        {
                            result.SetCanDisplay(GetDataLoader().GetCanDisplayCtl().GetReservoir().GetSmartProduct(new DBKey(canNode.ModuleNr, canNode.Id), false));
                        }
                        // When no stored display was found, a new CanDisplay built from the node
                        // is attached instead.
                        if (result.CanDisplay == null)
                        {
                            result.SetCanDisplay(new CanDisplay(canNode));
                        }
                        break;
                    }
                case CircuitBoardEnum.SCALE_MODULE_6610:
                    {
                        result = new CircuitBoardScale(canNode, circuitBoardEnum, circuitBoardParam);
                        break;
                    }
                case CircuitBoardEnum.SCALE_MODULE_6612:
                    {
                        result = new CircuitBoardScale(canNode, circuitBoardEnum, circuitBoardParam);
                        break;
                    }
                case CircuitBoardEnum.SCALE_MODULE_FALBACK:
                    {
                        result = new CircuitBoardScale(canNode, circuitBoardEnum, circuitBoardParam);
                        break;
                    }
                case CircuitBoardEnum.WALLA:
                    {
                        // WALLA boards are built with the SIGNAL enum but keep WALLA's parameter
                        // object.
                        result = new CircuitBoard(canNode, CircuitBoardEnum.SIGNAL, circuitBoardParam);
                        break;
                    }
                default:
                    {
                        result = new CircuitBoard(canNode, circuitBoardEnum, circuitBoardParam);
                        break;
                    }
            }

            // The board starts without master or slave node references, and its child collections
            // are then reloaded for the node.
            result.MDB_CanNode_Master = null;
            result.MDB_CanNode_Slave = null;
            LoadData(result);

            return result;
        }


        /// <summary>
        /// Pads the product code with leading zeros to eight characters, so that prefixes compare
        /// at fixed positions. Longer codes are returned unchanged.
        /// </summary>
        private string GetProductCodeString(CanNode canNode)
        {
            string productCodeString = canNode.ProductCode.ToString();
            // Example: 6001234 becomes 06001234 and matches prefix 0600. 1234 becomes 00001234 and
            // matches only the 0000 prefix of the fallback and base entries.
            while (productCodeString.Length < 8)      {productCodeString = "0" + productCodeString;      }

            return productCodeString;
        }

        /// <summary>
        /// MDB: CircuitBoard ist so ziemlich die einzige Klasse, die nicht aus dem Type des Objekts den CircuitBoard.CircuitTypeEnum bestimmt, sondern aus dem ProductCode.
        /// </summary>
        /// <param name="canNode"></param>
        /// <returns></returns>
        private CircuitBoardEnum GetCircuitBoardEnumByProductCode(CanNode canNode)
        {
            // Tries the catalogue lookup by prefix and type first, then a fixed prefix table, then
            // the node type. An all-zero code skips straight to the type mapping.
            string productCodeString = GetProductCodeString(canNode);
            if (!productCodeString.Equals("00000000"))
            {
                CircuitBoardParam temp = GetCircuitBoardParam(canNode);
                if (temp != null)
                {
                    return temp.CircuitBoardEnum;
                }
                else
                {
                    // Reached only when no entry matched prefix and type together. Most checks
                    // here ignore the type; only the 2800, 0600 and 0000 checks test it. A
                    // conflicting type is then resolved in CreateCircuitBoard.
                    if (productCodeString.StartsWith("2800") && canNode.Type == CanNodeTypeEnum.DISPLAY_MODULE) { return CircuitBoardEnum.DISPLAY_MODULE; }
                    if (productCodeString.StartsWith("2800") && canNode.Type == CanNodeTypeEnum.MULTI_MODULE) { return CircuitBoardEnum.HOLZFASS; }
                    if (productCodeString.StartsWith("0024")) { return CircuitBoardEnum.BUTTON_MODULE; }
                    if (productCodeString.StartsWith("0600") && canNode.Type == CanNodeTypeEnum.DLST_MODULE_6) { return CircuitBoardEnum.DLST_MODULE_6; }
                    if (productCodeString.StartsWith("1233")) { return CircuitBoardEnum.MULTI_KOMBI_3; }
                    if (productCodeString.StartsWith("0412")) { return CircuitBoardEnum.MULTI_KOMBI_12; }
                    if (productCodeString.StartsWith("3066")) { return CircuitBoardEnum.LVV; }
                    if (productCodeString.StartsWith("0606")) { return CircuitBoardEnum.MULTI_KOMBI_6; }
                    // Prefix 0006 maps to VALVE_MODULE_6 here regardless of type. DTEC is reached
                    // only through the catalogue match.
                    if (productCodeString.StartsWith("0006")) { return CircuitBoardEnum.VALVE_MODULE_6; }
                    if (productCodeString.StartsWith("1212")) { return CircuitBoardEnum.MULTI_KOMBI_1212; }
                    if (productCodeString.StartsWith("0202")) { return CircuitBoardEnum.MULTI_KOMBI_0202; }
                    if (productCodeString.StartsWith("4004")) { return CircuitBoardEnum.TAP_PLATINE_4; }
                    if (productCodeString.StartsWith("6610")) { return CircuitBoardEnum.SCALE_MODULE_6610; }
                    if (productCodeString.StartsWith("6612")) { return CircuitBoardEnum.SCALE_MODULE_6612; }
                    if (productCodeString.StartsWith("1022")) { return CircuitBoardEnum.DEVICE_AP; }
                    if (productCodeString.StartsWith("7622")) { return CircuitBoardEnum.SIGNAL; }

                    // These three prefixes map to barrel-switcher kinds, which the catalogue
                    // registers only from version 51.
                    if (productCodeString.StartsWith("1081")) { return CircuitBoardEnum.BARREL_SWITCHER_MULTI_1081; }
                    if (productCodeString.StartsWith("3141")) { return CircuitBoardEnum.BARREL_SWITCHER_KEG_3141; }
                    if (productCodeString.StartsWith("6100")) { return CircuitBoardEnum.BARREL_SWITCHER_MULTI_6100; }

                    // A 0000 code on an UNKNOWN node resolves to UNKNOWN. With any other type it
                    // falls through to the type mapping below.
                    if (productCodeString.StartsWith("0000") && canNode.Type == CanNodeTypeEnum.UNKNOWN) { return CircuitBoardEnum.UNKNOWN; }
                }
            }
            //Wenn der ProducCode nicht identifiziert werden konnte, wird der Type hinzu gezogen.
            return GetCircuitBoardEnumByType(canNode);
        }

        /// <summary>
        /// Maps each CAN node type to one board kind without looking at the product code, and logs
        /// that the type was used. Types with several board variants map to their fallback, except
        /// BARREL_SWITCHER, which maps to the 1081 variant.
        /// </summary>
        private CircuitBoardEnum GetCircuitBoardEnumByType(CanNode canNode)
        {
            // Abfrage von ProductCode hat nicht funktioniert.
            // Die Typ-Beschreibungen sind ggf. doppelt und mappen dann alle auf einen CanBoardType (CircuitBoardEnum).
            LogWriter.Instance.Log(MessageType.INFO, "CanNodeCircuitBoard für den CanNode konnte nicht bestimmt werden und wird aus dem Typ ermittelt. CanNode: ", canNode);

            switch (canNode.Type)
            {
                case CanNodeTypeEnum.BUTTUN_MODULE: { return CircuitBoardEnum.BUTTON_MODULE; }
                case CanNodeTypeEnum.DLST_MODULE_6: { return CircuitBoardEnum.DLST_MODULE_6; }
                case CanNodeTypeEnum.DISPLAY_MODULE: { return CircuitBoardEnum.DISPLAY_MODULE; }
                case CanNodeTypeEnum.DEVICE_AP_MODULE: { return CircuitBoardEnum.DEVICE_AP; }
                //Hier sind die MULTI_MODULE, da sie von außen kommen und somit unbekannt sind
                case CanNodeTypeEnum.MULTI_MODULE: { return CircuitBoardEnum.MULTI_MODULE_FALBACK; }


                case CanNodeTypeEnum.SIGNAL_MODULE: { return CircuitBoardEnum.SIGNAL_MODULE_FALBACK; }
                case CanNodeTypeEnum.VALVE_MODULE_6: { return CircuitBoardEnum.VALVE_MODULE_6_FALBACK; }

                case CanNodeTypeEnum.SCALE_MODULE: { return CircuitBoardEnum.SCALE_MODULE_FALBACK; }
                case CanNodeTypeEnum.CLEANE_REQUIPMENT: { return CircuitBoardEnum.CLEANER_EQUIPMENT; }
                case CanNodeTypeEnum.BARREL_SWITCHER: { return CircuitBoardEnum.BARREL_SWITCHER_MULTI_1081; }
                case CanNodeTypeEnum.BASE_LOAD_SWITCHER: { return CircuitBoardEnum.BASE_LOAD_SWITCHER; }


                // INVALID, UNKNOWN, COPROCESSOR, ALIEN_DEVICE and any type not listed all yield
                // UNKNOWN. So an ALIEN_DEVICE node that misses the DTEC catalogue entry becomes an
                // UNKNOWN board.
                case CanNodeTypeEnum.INVALID: { return CircuitBoardEnum.UNKNOWN; }
                case CanNodeTypeEnum.UNKNOWN: { return CircuitBoardEnum.UNKNOWN; }
                case CanNodeTypeEnum.COPROCESSOR: { return CircuitBoardEnum.UNKNOWN; }
                case CanNodeTypeEnum.ALIEN_DEVICE: { return CircuitBoardEnum.UNKNOWN; }
                default: { return CircuitBoardEnum.UNKNOWN; }
            }
        }

        /// <summary>
        /// Lists the board kinds whose address space contains the address, in catalogue order,
        /// without UNKNOWN and the four fallbacks. Example: 24 gives MULTI_KOMBI_3, MULTI_KOMBI_12,
        /// HOLZFASS, LVV, MULTI_KOMBI_6, MULTI_KOMBI_1212, MULTI_KOMBI_1280, MULTI_KOMBI_0202 and
        /// PUMPEN_KOMBI_2682. 10 gives DISPLAY_MODULE and BUTTON_MODULE.
        /// </summary>
        public List<CircuitBoardEnum> GetCircuitBoardsByAddress(int address)
        {
            List<CircuitBoardEnum> result = new List<CircuitBoardEnum>();
            foreach (CircuitBoardParam cbParam in circuitBoardParams)
            {
                if (cbParam.CircuitBoardEnum != CircuitBoardEnum.UNKNOWN)
                {
                    // Contains here is the LINQ extension on the int array. An address outside
                    // every range gives an empty list.
                    if (cbParam.AddressSpace.Contains(address) && cbParam.CircuitBoardEnum != CircuitBoardEnum.MULTI_MODULE_FALBACK && cbParam.CircuitBoardEnum != CircuitBoardEnum.SCALE_MODULE_FALBACK && cbParam.CircuitBoardEnum != CircuitBoardEnum.SIGNAL_MODULE_FALBACK && cbParam.CircuitBoardEnum != CircuitBoardEnum.VALVE_MODULE_6_FALBACK)
                    {
                        result.Add(cbParam.CircuitBoardEnum);
                    }
                }
            }
            return result;
        }

        internal string GetBarrelSwitcherLineText(CircuitBoard circuitBoard)
        {
            if (circuitBoard.IsBarrelSwitcher())
            {
                foreach (EmptyIndicator tempLine in GetDataLoader().GetEmptyIndicatorCtl().GetBarrelSwitchLines(circuitBoard.CanNode))
                {
                    string lineText = tempLine.Name;
                    if (!string.IsNullOrEmpty(lineText))
                    {
                        return lineText.Replace((tempLine.Number - 20).ToString(), "").Trim();
                    }
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Number of barrel-switcher lines stored for the board's node, or 0 for any other board.
        /// </summary>
        internal int GetBarrelSwitcherLineCount(CircuitBoard circuitBoard)
        {
            if (circuitBoard.IsBarrelSwitcher())
            {
                return GetDataLoader().GetEmptyIndicatorCtl().GetBarrelSwitchLines(circuitBoard.CanNode).Count;
            }
            return 0;
        }


        /// <summary>
        /// Sets count barrel-switcher lines numbered from 21, each named text plus its index, and
        /// copies them into every subscriber module. Boards that are not barrel switchers, or for
        /// which HasSubscribedFwLine is true, get OK without any change.
        /// </summary>
        internal TaltanorMessage SetBarrelSwitcherLine(CircuitBoard circuitBoard, string text, int count)
        {

            if (circuitBoard.IsBarrelSwitcher())
            {
                if (circuitBoard.HasSubscribedFwLine())
                {
                    return new TaltanorMessage(MessageType.BASIC, "OK");
                }
                else
                {
                    EmptyIndicatorCtl emptyIndicatorCtl = GetDataLoader().GetEmptyIndicatorCtl();
                    // The subscriber modules are read once, before any deletion, and used for both
                    // the removal step and the copy step.
                    List<short> barrelLineSubscriberModules = emptyIndicatorCtl.GetBarrelLineSubscriberModules(circuitBoard.CanNode);

                    if (count != GetBarrelSwitcherLineCount(circuitBoard))
                    {
                        // Delete um alten Bestand zu minimieren.
                        int maxInUse = 0;
                        // Finds the highest line number that any tap start venting of this module
                        // still uses. Copies held by other modules are checked separately below.
                        foreach (TapStartVenting ent in GetDataLoader().GetTapStartVentingCtl().GetReservoir().GetSmartProducts(circuitBoard.ModuleNr))
                        {
                            if ((ent.EmptyIndicator != null) && ent.EmptyIndicator.Number > maxInUse)
                            {
                                maxInUse = ent.EmptyIndicator.Number;
                            }
                        }
                        if (maxInUse > count + 20)
                        {
                            return new TaltanorMessage(MessageType.ERROR, "Löschen der Line ist nicht möglich, da Line " + maxInUse.ToString() + " verwendet wird.");
                        }

                        // Spezialfall: Subscriber-Module erhaschen Line-SensorOutputs außerhalb des Bereichs
                        List<EmptyIndicator> emptyIndicatorlist = barrelLineSubscriberModules.SelectMany(moduleNr => emptyIndicatorCtl.GetBarrelLineSubscribers(moduleNr, circuitBoard.CanNode)).Where(x => x.Number > count + 20).ToList<EmptyIndicator>();

                        // Vor dem Löschen wird auf Verwendung geprüft
                        foreach (EmptyIndicator ent in emptyIndicatorlist)
                        {
                            // Every subscriber copy is checked before the first is deleted, so a
                            // single copy in use leaves all subscriber modules untouched.
                            if (GetDataLoader().GetTapStartVentingCtl().GetTapStartVenting(ent) != null)
                            {
                                return new TaltanorMessage(MessageType.ERROR, "Löschen der Line ist nicht möglich, da Line " + ent.Number.ToString() + " in Modul " + ent.ModuleNr.ToString() + " verwendet wird.");
                            }
                        }
                        // Only reached when no subscriber copy is in use.
                        foreach (EmptyIndicator ent in emptyIndicatorlist)
                        {
                            emptyIndicatorCtl.Delete(ent);
                        }

                        // EmptyIndicator löschen
                        foreach (EmptyIndicator ent in GetDataLoader().GetEmptyIndicatorCtl().GetBarrelSwitchLines(circuitBoard.CanNode))
                        {
                            // Own surplus lines are deleted one by one, and any line still used by
                            // a venting is skipped instead of failing the call.
                            if (ent.Number > count + 20 && GetDataLoader().GetTapStartVentingCtl().GetTapStartVenting(ent) == null)
                            {
                                GetDataLoader().GetEmptyIndicatorCtl().Delete(ent);
                            }
                        }
                    }

                    for (int i = 0; i < count; i++)
                    {
                        EmptyIndicator FwLine = GetDataLoader().GetEmptyIndicatorCtl().GetEmptyIndicatorByAddress(circuitBoard.ModuleNr, circuitBoard.CanNode.BusId, 21 + i); // Kommt der Barrel-Switcher am anderen Modul wird das in Modul 1 eingetragen
                        if (FwLine == null)
                        {
                            FwLine = new EmptyIndicator(circuitBoard.CanNode, 21 + i); // Kommt der Barrel-Switcher am anderen Modul wird das in Modul 1 eingetragen
                            FwLine.Type = EmptyIndicatorType.FWLINE;
                        }
                        FwLine.Name = text + " " + (i + 1).ToString();
                        GetDataLoader().GetEmptyIndicatorCtl().Alter(FwLine);
                    }

                    // Copies every current line into each subscriber module through
                    // DuplicateManager and collects all messages in one container.
                    TaltanorMessageContainer result = new TaltanorMessageContainer("Abonnieren der Fasswechsler-Linien");
                    foreach (short moduleNr in barrelLineSubscriberModules)
                    {
                        foreach (EmptyIndicator inLine in emptyIndicatorCtl.GetBarrelSwitchLines(circuitBoard.CanNode))
                        {
                            DuplicateManager.Instance.CreateEmptyIndicator(inLine, moduleNr, result);
                        }
                    }
                    // An error here is reported after the lines above were already written. The
                    // returned message joins all collected messages.
                    if (result.HasError())
                    {
                        return new TaltanorMessage(MessageType.ERROR, result.GetMessageStringAllType());
                    }
                }
            }
            return new TaltanorMessage(MessageType.BASIC, "OK");
        }
        /// <summary>
        /// Always throws, so a board is never deleted through this factory.
        /// </summary>
        internal override int DeleteData(SmartProduct smartProduct)
        {
            throw new NotSupportedException("CircuitBoardFactory: Der CircuitBoardCtl muss die Controller (CanDisplaysCtl, CanNodeCtl, usw.) aufrufen");
        }
        /// <summary>
        /// Shortcut to the data loader, fetched again on every call rather than cached.
        /// </summary>
        private DataLoader GetDataLoader()
        {
            return DataLoaderFactory.Instance.GetDataLoader();
        }
    }
}

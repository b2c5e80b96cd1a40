/*
 * Stateless rules for CAN nodes and their circuit boards: which module owns a board, whether and
 * how a board may be deleted, which boards may be created, and which board kinds get a DIP
 * display, auto cleaning, DIP1/DIP2 or an editable termination. Each method is a pure function of
 * its arguments and keeps no state, so they can be called in any order. IsDeletable takes a mode
 * as produced by GetDeleteMode, so the two are used as a pair.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using ObsaTra.Model.Components;
using ObsaTra.Model.Data;
using ObsaTra.Model.Tools;

namespace ObsaTra.Model.Mux
{
    internal static class MuxCanNode
    {
        /// <summary>
        /// Which node owns a physical board: the lowest claiming module number,
        /// or -1 if nothing claims it.
        /// </summary>
        internal static short GetOwnerModuleNr(List<short> claimingModuleNrs)
        {
            // A null list and an empty list both give -1. Otherwise duplicates do not matter:
            // claims 7, 3, 5, 3 give owner 3.
            if (claimingModuleNrs == null || claimingModuleNrs.Count == 0)
            {
                return -1;
            }
            return claimingModuleNrs.Min();
        }

        /// <summary>
        /// doNotTouch picks which flag counts: when it is true only isUsedInModule matters and
        /// isMdbSlave is ignored, and when it is false only isMdbSlave matters. For example, (true,
        /// false, true) gives LOCAL_CAN_NODE_ONLY despite the MDB slave flag.
        /// </summary>
        internal static CircuitBoardDeleteMode GetDeleteMode(
            bool doNotTouch, bool isUsedInModule, bool isMdbSlave)
        {
            if (doNotTouch)
            {
                return isUsedInModule
                    ? CircuitBoardDeleteMode.BLOCKED_USED_IN_MODULE
                    : CircuitBoardDeleteMode.LOCAL_CAN_NODE_ONLY;
            }
            return isMdbSlave
                ? CircuitBoardDeleteMode.BLOCKED_MDB_SLAVE
                : CircuitBoardDeleteMode.CIRCUIT_BOARD;
        }

        /// <summary>
        /// True when DELETE may act (remove the node and/or the board).
        /// </summary>
        internal static bool IsDeletable(CircuitBoardDeleteMode deleteMode)
        {
            // Both blocked modes, and any other enum value, give false.
            return deleteMode == CircuitBoardDeleteMode.CIRCUIT_BOARD
                || deleteMode == CircuitBoardDeleteMode.LOCAL_CAN_NODE_ONLY;
        }

        /// <summary>
        /// In display mode only DISPLAY_MODULE passes. Outside it, the display module, the fallback
        /// boards and UNKNOWN are refused, and every other value, including members added to the
        /// enum later, is accepted.
        /// </summary>
        internal static bool IsCircuitBoardCreateable(CircuitBoardEnum cb, bool displays)
        {
            if (displays)
            {
                return cb == CircuitBoardEnum.DISPLAY_MODULE;
            }
            switch (cb)
            {
                case CircuitBoardEnum.DISPLAY_MODULE:
                case CircuitBoardEnum.MULTI_MODULE_FALBACK:
                case CircuitBoardEnum.SIGNAL_MODULE_FALBACK:
                case CircuitBoardEnum.VALVE_MODULE_6_FALBACK:
                case CircuitBoardEnum.SCALE_MODULE_FALBACK:
                case CircuitBoardEnum.UNKNOWN:
                    return false;
                default:
                    return true;
            }
        }

        internal static DipDisplayCase GetDipDisplayCase(CircuitBoard circuitBoard)
        {
            // The node type is checked before the board enum, so a cleaner node gives MAX_CLEANER
            // whatever its board. circuitBoard and its CanNode must not be null.
            if (circuitBoard.CanNode.Type == CanNodeTypeEnum.CLEANE_REQUIPMENT)
            {
                return DipDisplayCase.MAX_CLEANER;
            }
            if (circuitBoard.CircuitBoardEnum == CircuitBoardEnum.BARREL_SWITCHER_KEG_3141)
            {
                return DipDisplayCase.BARREL_SWITCHER_3141;
            }
            if (circuitBoard.CircuitBoardEnum == CircuitBoardEnum.BASE_LOAD_SWITCHER)
            {
                return DipDisplayCase.BASE_LOAD_SWITCHER;
            }
            return DipDisplayCase.NONE;
        }

        internal static bool SupportsAutoCleaning(CircuitBoardEnum circuitBoardEnum)
        {
            // Every other value, UNKNOWN included, returns true.
            return circuitBoardEnum != CircuitBoardEnum.BASE_LOAD_SWITCHER;
        }

        internal static bool SupportsDip1Dip2(CircuitBoardEnum circuitBoardEnum)
        {
            // Covers the same three kinds that get a DIP display case, though this test checks the
            // board enum where GetDipDisplayCase checks the node type for the cleaner.
            return circuitBoardEnum == CircuitBoardEnum.BARREL_SWITCHER_KEG_3141
                || circuitBoardEnum == CircuitBoardEnum.CLEANER_EQUIPMENT
                || circuitBoardEnum == CircuitBoardEnum.BASE_LOAD_SWITCHER;
        }

        internal static bool IsMaxCleaner(CircuitBoardEnum circuitBoardEnum)
        {
            return circuitBoardEnum == CircuitBoardEnum.CLEANER_EQUIPMENT;
        }

        internal static bool IsBarrelSwitcherKeg3141(CircuitBoardEnum circuitBoardEnum)
        {
            return circuitBoardEnum == CircuitBoardEnum.BARREL_SWITCHER_KEG_3141;
        }

        /// <summary>
        /// True for every barrel switcher.
        /// </summary>
        internal static bool IsBarrelSwitcher(CircuitBoardEnum circuitBoardEnum)
        {
            return circuitBoardEnum == CircuitBoardEnum.BARREL_SWITCHER_MULTI_6100
                || circuitBoardEnum == CircuitBoardEnum.BARREL_SWITCHER_KEG_3141
                || circuitBoardEnum == CircuitBoardEnum.BARREL_SWITCHER_MULTI_4244
                || circuitBoardEnum == CircuitBoardEnum.BARREL_SWITCHER_MULTI_1081;
        }

        /// <summary>
        /// True for the keg switchers - the board 4244 is excluded.
        /// </summary>
        internal static bool IsKegSwitcher(CircuitBoardEnum circuitBoardEnum)
        {
            // Same as IsBarrelSwitcher minus BARREL_SWITCHER_MULTI_4244, so every keg switcher is
            // also a barrel switcher.
            return circuitBoardEnum == CircuitBoardEnum.BARREL_SWITCHER_MULTI_6100
                || circuitBoardEnum == CircuitBoardEnum.BARREL_SWITCHER_KEG_3141
                || circuitBoardEnum == CircuitBoardEnum.BARREL_SWITCHER_MULTI_1081;
        }

        internal static bool IsBaseLoadSwitcher(CircuitBoardEnum circuitBoardEnum)
        {
            return circuitBoardEnum == CircuitBoardEnum.BASE_LOAD_SWITCHER;
        }

        internal static bool IsTerminationEditable(CircuitBoardEnum circuitBoardEnum)
        {
            // Only these four boards allow the termination to be edited; all other values return
            // false.
            return circuitBoardEnum == CircuitBoardEnum.HOLZFASS
                || circuitBoardEnum == CircuitBoardEnum.DISPLAY_MODULE
                || circuitBoardEnum == CircuitBoardEnum.MULTI_MODULE_FALBACK
                || circuitBoardEnum == CircuitBoardEnum.VALVE_MODULE_6;
        }

        internal static bool IsHolzfass(CircuitBoardEnum circuitBoardEnum)
        {
            return circuitBoardEnum == CircuitBoardEnum.HOLZFASS;
        }
    }
}

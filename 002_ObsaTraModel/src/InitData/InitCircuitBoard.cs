/*
 * Initializes circuit boards, and through AdditionalTargetTypes also CircuitBoardScale objects, by
 * deriving a display description for the board's CAN node. Both FirstInit and NextInit only
 * recompute that description. A remembered template is still kept up to date through InitUpdate
 * and Clone, but it has no effect on new boards. The description comes first from the node type
 * and, for other node types, from the board enum, so one model always gets the same label.
 */
using ObsaTra.Model.Components;
using System;
using System.Collections.Generic;

namespace ObsaTra.Model.InitData
{
    internal class InitCircuitBoard : RememberingInitializer
    {
        internal override Type TargetType => typeof(CircuitBoard);

        /// <summary>
        /// InitDataManager's registry maps every type listed here to this initializer, in addition
        /// to TargetType.
        /// </summary>
        internal override IEnumerable<Type> AdditionalTargetTypes
        {
            get
            {
                return new Type[] { typeof(CircuitBoardScale) };
            }
        }

        internal override void FirstInit(SmartProduct smartProduct)
        {
            InitData(smartProduct as CircuitBoard);
        }

        /// <summary>
        /// initData is ignored, so a new board gets the same result as with FirstInit.
        /// </summary>
        internal override void NextInit(SmartProduct smartProduct, SmartProduct initData)
        {
            InitData(smartProduct as CircuitBoard);
        }

        /// <summary>
        /// Copies the newer board into the stored template kept by InitDataManager.
        /// </summary>
        internal override void InitUpdate(SmartProduct oldInit, SmartProduct newInit)
        {
            CircuitBoard init = oldInit as CircuitBoard;
            CircuitBoard cur = newInit as CircuitBoard;

            init.Update(cur);
        }

        /// <summary>
        /// CanNode must be set before this runs, because its Type is read and its Description is
        /// overwritten.
        /// </summary>
        private void InitData(CircuitBoard circuitBoard)
        {
            circuitBoard.CanNode.Description = ForecastDescription(circuitBoard);
        }

        internal override SmartProduct Clone(SmartProduct smartProduct)
        {
            return (smartProduct as CircuitBoard).Clone();
        }

        /// <summary>
        /// The node type is checked before CircuitBoardEnum. A display module always gets an empty
        /// text, whatever its board enum says.
        /// </summary>
        private string ForecastDescription(CircuitBoard circuitBoard)
        {
            string description = "";
            if (circuitBoard.CanNode.Type == CanNodeTypeEnum.DISPLAY_MODULE)
            {
                description = "";
            }
            else if (circuitBoard.CanNode.Type == CanNodeTypeEnum.BARREL_SWITCHER)
            {
                // The bus id is embedded, e.g. BusId 4 gives "FW (4)".
                description = "FW (" + circuitBoard.CanNode.BusId + ")";
            }
            else if (circuitBoard.CanNode.Type != CanNodeTypeEnum.CURRENTBOARD)
            {
                // Several enum values share one label, e.g. all three scale modules give "Waage"
                // and all three barrel switchers give "Fasswechsler".
                switch (circuitBoard.CircuitBoardEnum)
                {
                    case CircuitBoardEnum.BUTTON_MODULE:
                        description = "Tastenplatine";
                        break;
                    case CircuitBoardEnum.DLST_MODULE_6:
                        description = "DLST";
                        break;
                    case CircuitBoardEnum.DEVICE_AP:
                        description = "Device AP";
                        break;
                    case CircuitBoardEnum.PUMPEN_KOMBI_2682:
                        description = "Kombi 2682";
                        break;
                    case CircuitBoardEnum.MULTI_KOMBI_3:
                        description = "Kombi 3";
                        break;
                    case CircuitBoardEnum.MULTI_KOMBI_12:
                        description = "Kombi 12";
                        break;
                    case CircuitBoardEnum.HOLZFASS:
                        description = "Holzfass";
                        break;
                    case CircuitBoardEnum.LVV:
                        description = "LVV";
                        break;
                    case CircuitBoardEnum.MULTI_KOMBI_6:
                        description = "Kombi 6";
                        break;
                    case CircuitBoardEnum.MULTI_KOMBI_1212:
                        description = "Kombi 1212";
                        break;
                    case CircuitBoardEnum.MULTI_KOMBI_0202:
                        description = "Kombi 0202";
                        break;
                    case CircuitBoardEnum.MULTI_KOMBI_1280:
                        description = "Kombi 1280";
                        break;
                    case CircuitBoardEnum.MULTI_MODULE_FALBACK:
                        description = "Kombi";
                        break;
                    case CircuitBoardEnum.WALLA:
                        description = "Walla-Karbonator";
                        break;
                    case CircuitBoardEnum.SIGNAL:
                        description = "Signalplatine";
                        break;
                    case CircuitBoardEnum.SIGNAL_MODULE_FALBACK:
                        description = "Kombiplatine";
                        break;
                    case CircuitBoardEnum.TAP_PLATINE_4:
                        description = "TAP-Platine";
                        break;
                    case CircuitBoardEnum.VALVE_MODULE_6:
                        description = "Multy 6";
                        break;
                    case CircuitBoardEnum.VALVE_MODULE_6_FALBACK:
                        description = "Multy";
                        break;
                    case CircuitBoardEnum.SCALE_MODULE_6610:
                        description = "Waage";
                        break;
                    case CircuitBoardEnum.SCALE_MODULE_6612:
                        description = "Waage";
                        break;
                    case CircuitBoardEnum.SCALE_MODULE_FALBACK:
                        description = "Waage";
                        break;
                    case CircuitBoardEnum.BARREL_SWITCHER_MULTI_1081:
                        description = "Fasswechsler";
                        break;
                    case CircuitBoardEnum.BARREL_SWITCHER_KEG_3141:
                        description = "Fasswechsler";
                        break;
                    case CircuitBoardEnum.BARREL_SWITCHER_MULTI_6100:
                        description = "Fasswechsler";
                        break;
                    case CircuitBoardEnum.CLEANER_EQUIPMENT:
                        description = "MaxCleaner";
                        break;
                    case CircuitBoardEnum.DTEC:
                        description = "DTEC 6";
                        break;
                    case CircuitBoardEnum.BASE_LOAD_SWITCHER:
                        description = "ICM";
                        break;
                    // Any board enum not listed above gets its translated enum text.
                    default:
                        description = Util.EnumTranslate(circuitBoard.CircuitBoardEnum);
                        break;
                }
            }

            return description;
        }
    }
}

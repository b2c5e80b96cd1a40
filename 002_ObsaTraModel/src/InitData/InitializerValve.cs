/*
 * Sets up Valve items through the RememberingInitializer hooks, using the valve type as the
 * subtype key. FirstInit writes general defaults and then type-specific overrides. NextInit and
 * InitUpdate copy values, and the CAN node, from init data. The last positive mix ratio is shared
 * through the circuit-board controller's LastMixRatio: InitUpdate writes it, and FirstInit and
 * NextInit read it. ForecastNextCanNode moves a valve to the next free number on its board, or to
 * the first domain board with a free number.
 */
using System;
using ObsaTra.Model.Data;
using ObsaTra.Model.Components;
using ObsaTra.DataManager;

namespace ObsaTra.Model.InitData
{
    internal class InitializerValve : RememberingInitializer
    {
        internal override Type TargetType { get { return typeof(Valve); } }

        /// <summary>
        /// Valves whose types differ always get different subtype keys.
        /// </summary>
        internal override object GetSubtypeKey(SmartProduct smartProduct)
        {
            Valve valve = smartProduct as Valve;
            return valve.Type;
        }

        /// <summary>
        /// The controller is looked up on each access, so LastMixRatio always refers to the
        /// controller the data loader currently returns.
        /// </summary>
        private CircuitBoardCtl CircuitBoardCtl
        {
            get { return DataLoaderFactory.Instance.GetDataLoader().GetCircuitBoardCtl(); }
        }

        internal override void FirstInit(SmartProduct smartProduct)
        {
            Valve valve = smartProduct as Valve;
            // A name that is already set is kept. Only a null or empty name becomes "New".
            if (string.IsNullOrEmpty(valve.Name))
            {
                valve.Name = "New";
            }

            // The mix ratio starts from the last positive ratio stored by InitUpdate. GAS_CONTROL
            // and WATER_FLUSHING later replace it with double.MinValue.
            valve.MixRatio = CircuitBoardCtl.LastMixRatio;
            // Check runs before the switch, so an UNKNOWN valve becomes MIX and gets the MIX
            // overrides.
            valve.Type = Check(valve.Type);
            valve.RefreshIntervalSeconds = 60;
            valve.DefaultPowerPercent = 25;
            valve.OpenTimeMs = 200;
            valve.FlowTimePerLiterMs = 15000;
            valve.TimeoutSeconds = 5;
            valve.FlowTimePerLiterMsAt100__Obsolte = 0;
            valve.FlowTimePerLiterMsAt75__Obsolte = 0;
            valve.FlowTimePerLiterMsAt50_Obsolte = 0;
            valve.FlowTimePerLiterMsAt25_Obsolte = 0;
            valve._TapLayoutValveGroup = 1;

            // Each case only overrides the general defaults above. Types with no case, or with no
            // value set for a field, keep those defaults, such as 60 s refresh, 25 percent power,
            // 200 ms open time and 15000 ms per litre.
            switch (valve.Type)
            {
                case ValveTypeEnum.STOP:
                    valve.DefaultPowerPercent = 25;
                    valve.OpenTimeMs = 200;
                    break;
                case ValveTypeEnum.CALL:
                    valve.DefaultPowerPercent = 40;
                    valve.OpenTimeMs = 200;
                    valve.FlowTimePerLiterMs = 40000;
                    break;
                case ValveTypeEnum.MIX:
                    valve.DefaultPowerPercent = 40;
                    valve.OpenTimeMs = 200;
                    break;
                // The pump cases copy the 15000 ms flow time into all four per-power obsolete
                // fields, set power to 75 percent with a 25 percent minimum, and clear
                // AutomaticReverse.
                case ValveTypeEnum.PUMP:
                    valve.FlowTimePerLiterMs = 15000;
                    valve.FlowTimePerLiterMsAt100__Obsolte = valve.FlowTimePerLiterMs;
                    valve.FlowTimePerLiterMsAt75__Obsolte = valve.FlowTimePerLiterMs;
                    valve.FlowTimePerLiterMsAt50_Obsolte = valve.FlowTimePerLiterMs;
                    valve.FlowTimePerLiterMsAt25_Obsolte = valve.FlowTimePerLiterMs;
                    valve.PumpMinPowerPercent = 25;
                    valve.DefaultPowerPercent = 75;
                    valve.AutomaticReverse = null;
                     break;
                case ValveTypeEnum.AUXILIARY_PUMP:
                    valve.FlowTimePerLiterMs = 15000;
                    valve.FlowTimePerLiterMsAt100__Obsolte = valve.FlowTimePerLiterMs;
                    valve.FlowTimePerLiterMsAt75__Obsolte = valve.FlowTimePerLiterMs;
                    valve.FlowTimePerLiterMsAt50_Obsolte = valve.FlowTimePerLiterMs;
                    valve.FlowTimePerLiterMsAt25_Obsolte = valve.FlowTimePerLiterMs;
                    valve.PumpMinPowerPercent = 25;
                    valve.DefaultPowerPercent = 75;
                    valve.AutomaticReverse = null;
                    break;
                // Power-locked valves open for 350 ms and have a flow time of 0.
                case ValveTypeEnum.POWER_LOCKED:
                    valve.DefaultPowerPercent = 40;
                    valve.OpenTimeMs = 350;
                    valve.FlowTimePerLiterMs = 0;
                    valve.RefreshIntervalSeconds = 60;
                    break;
                case ValveTypeEnum.SWITCHING:
                    valve.DefaultPowerPercent = 40;
                    valve.OpenTimeMs = 200;
                    break;
                case ValveTypeEnum.CODE_CAP:
                    valve.DefaultPowerPercent = 40;
                    break;
                case ValveTypeEnum.ACTUATOR:
                    valve.OpenTimeMs = 200;
                    valve.DefaultPowerPercent = 40;
                    break;
                case ValveTypeEnum.SIGNALING_OUTPUT:
                    valve.OpenTimeMs = 200;
                    valve.DefaultPowerPercent = 40;
                    break;
                case ValveTypeEnum.GAS_CONTROL:
                case ValveTypeEnum.WATER_FLUSHING:
                    valve.DefaultPowerPercent = 40;
                    // double.MinValue marks these types as having no mix ratio. The mix partner is
                    // also removed.
                    valve.MixRatio = double.MinValue;
                    valve.MixPartner = null;
                    break;
                case ValveTypeEnum.VENTING:
                    valve.DefaultPowerPercent = 40;
                    break;
                case ValveTypeEnum.RESERVE_CLEANING_VALVE:
                case ValveTypeEnum.CLEANING_CONCENTRAT_VALVE:
                case ValveTypeEnum.Cleaning_Concentrate_Pump_todo:
                    valve.DefaultPowerPercent = 40;
                    break;
            }
        }

        internal override void NextInit(SmartProduct smartProduct, SmartProduct initData)
        {
            Valve valve = smartProduct as Valve;
            Valve valveInit = initData as Valve;
            // The remembered init data itself is changed before Update, so these corrections also
            // stay in the stored init for later calls.
            ValveTypeEnum type = valveInit.Type;
            if (type == ValveTypeEnum.GAS_CONTROL || type == ValveTypeEnum.WATER_FLUSHING)
            {
                valveInit.DefaultPowerPercent = 40;
                valveInit.MixRatio = double.MinValue;
                valveInit.MixPartner = null;
            }
            else
            {
                // Every other type takes the shared last mix ratio instead of the ratio stored in
                // the init data.
                valveInit.MixRatio = CircuitBoardCtl.LastMixRatio;
            }

            valve.Update(valveInit);
            // The CAN node is set separately after Update, so the new valve gets the same node as
            // the init data.
            valve.SetCanNode(valveInit.CanNode);
            // "New Init" is given only while Id still holds int.MinValue. A valve that already has
            // an Id keeps the name Update gave it.
            if (valve.Id == int.MinValue)
            {
                valve.Name = "New Init";
            }
        }

        internal override void InitUpdate(SmartProduct oldInit, SmartProduct newInit)
        {
            Valve valve = oldInit as Valve;
            Valve valveInit = newInit as Valve;

            valve.Update(valveInit);
            valve.SetCanNode(valveInit.CanNode);

            // Only positive ratios are stored, so the double.MinValue used by gas-control and
            // water-flushing valves never overwrites the shared value. A ratio of 0.5 stored here
            // becomes the starting ratio of the next FirstInit or NextInit.
            if (valveInit.MixRatio > 0)
            {
                CircuitBoardCtl.LastMixRatio = valveInit.MixRatio;
            }
        }

        /// <summary>
        /// UNKNOWN maps to MIX. Every other type is returned unchanged.
        /// </summary>
        internal ValveTypeEnum Check(ValveTypeEnum valveTypeEnum)
        {
            if (valveTypeEnum == ValveTypeEnum.UNKNOWN)
            {
                return ValveTypeEnum.MIX;
            }
            return valveTypeEnum;
        }

        /// <summary>
        /// A return value of 0 from GetNumberAvailable is treated as "no free number". For example,
        /// a valve at number 4 tries 5 upward on its own board before scanning the domain boards
        /// from 1.
        /// </summary>
        internal void ForecastNextCanNode(Valve valve)
        {
            CircuitBoard circuitBoardNew = CircuitBoardCtl.GetCircuitBoard(valve.CanNode, false);
            if (circuitBoardNew == null)
            {
                // The scan stops at the first domain board with a free number. If no board has
                // one, the valve ends up on the last board scanned with Number 0. An empty board
                // list leaves the valve unchanged.
                foreach (CircuitBoard circuitBoard in CircuitBoardCtl.GetDomainValveCircuitBoards(valve))
                {
                    valve.SetCanNode(circuitBoard.CanNode);
                    valve.Number = GetNumberAvailable(circuitBoard.GetValveCanNodeNumbersAvailable(valve), 1);
                    if (valve.Number != 0)
                    {
                        break;
                    }
                }
            }
            else
            {
                valve.Number = GetNumberAvailable(circuitBoardNew.GetValveCanNodeNumbersAvailable(valve), valve.Number + 1);
                if (valve.Number == 0)
                {
                   // This scan works the same way as the one above, starting again from the first
                   // domain board, which may include the board that just ran out of numbers.
                   foreach (CircuitBoard circuitBoard in CircuitBoardCtl.GetDomainValveCircuitBoards(valve))
                    {
                        circuitBoardNew = circuitBoard;
                        valve.SetCanNode(circuitBoardNew.CanNode);
                        valve.Number = GetNumberAvailable(circuitBoardNew.GetValveCanNodeNumbersAvailable(valve), 1);
                        if (valve.Number != 0)
                        {
                            break;
                        }
                    }
               }
            }
        }

        internal override SmartProduct Clone(SmartProduct smartProduct)
        {
            return Valve.Clone(smartProduct as Valve);
        }
    }
}

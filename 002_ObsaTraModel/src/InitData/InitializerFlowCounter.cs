/*
 * Prepares FlowCounter objects. FirstInit picks a flow counter template and copies its calibration
 * values, while NextInit and InitUpdate copy a template counter and resolve the CAN node again by
 * bus id. ForecastNextCanNode proposes a CAN node and channel number for the next counter.
 * Controllers for circuit boards, CAN nodes and templates are fetched from the current data loader
 * on each access. Free numbers come from the inherited GetNumberAvailable, and a result of 0 is
 * handled as no free number.
 */
using ObsaTra.DataManager;
using ObsaTra.Model.Components;
using ObsaTra.Model.Data;
using ObsaTra.Model.DataCtl;
using System;
using System.Linq;

namespace ObsaTra.Model.InitData
{
    internal class InitializerFlowCounter : RememberingInitializer
    {
        internal override Type TargetType
        {
            get
            {
                return typeof(FlowCounter);
            }
        }

        private CircuitBoardCtl CircuitBoardCtl
        {
            get
            {
                return DataLoaderFactory.Instance.GetDataLoader().GetCircuitBoardCtl();
            }
        }
        private CanNodeCtl CanNodeCtl
        {
            get
            {
                return DataLoaderFactory.Instance.GetDataLoader().GetCanNodeCtl();
            }
        }
        private FlowCounterTemplateCtl FlowCounterTemplateCtl
        {
            get
            {
                return DataLoaderFactory.Instance.GetDataLoader().GetFlowCounterTemplateCtl();
            }
        }

        internal override void FirstInit(SmartProduct smartProduct)
        {
            FlowCounter flowCounter = smartProduct as FlowCounter;
            // A template already set on the counter is kept; only a missing one is replaced by the
            // default template or the fallback below.
            if (flowCounter.FlowCounterTemplate == null) 
            {
                FlowCounterTemplate template = FlowCounterTemplateCtl.GetDefaultTemplate();
                // With no default template the first stored template is used. If no template is
                // stored at all, none is set.
                template ??= FlowCounterTemplateCtl.GetReservoir().GetSmartProducts().FirstOrDefault();
                flowCounter.FlowCounterTemplate = template;
            }
            // Template values overwrite the counter's ImpulsesPerLiter, ThresholdLowImpPerSec and
            // StopCorrectionImpulses. With no template at all, these fields keep whatever the
            // object already holds.
            if (flowCounter.FlowCounterTemplate != null)
            {
                ApplyTemplateDefaults(flowCounter, flowCounter.FlowCounterTemplate);
            }

            flowCounter.State = Convert.ToInt32(true);
            if (String.IsNullOrEmpty(flowCounter.Name))
            {
                flowCounter.Name = "New";
            }
        }

        internal override void NextInit(SmartProduct smartProduct, SmartProduct initData)
        {
            FlowCounter flowCounter = smartProduct as FlowCounter;
            FlowCounter initFlowCounter = initData as FlowCounter;

            flowCounter.Update(initFlowCounter);
            // After Update, the CAN node is resolved by the template's bus id within this
            // counter's module rather than copied from the template.
            flowCounter.SetCanNode(CanNodeCtl.GetCanNodeByBus(flowCounter.ModuleNr, initFlowCounter.BusId));
        }

        internal override void InitUpdate(SmartProduct oldInit, SmartProduct newInit)
        {
            FlowCounter oldFlowCounter = oldInit as FlowCounter;
            FlowCounter newFlowCounter = newInit as FlowCounter;
            oldFlowCounter.Update(newFlowCounter);
            oldFlowCounter.SetCanNode(CanNodeCtl.GetCanNodeByBus(oldInit.ModuleNr, newFlowCounter.BusId));
        }

        internal void ApplyTemplateDefaults(FlowCounter flowCounter, FlowCounterTemplate flowCounterTemplate)
        {
            flowCounter.ImpulsesPerLiter = flowCounterTemplate.ImpulsesPerLiter;
            flowCounter.ThresholdLowImpPerSec = flowCounterTemplate.ThresholdLowImpPerSec;
            flowCounter.StopCorrectionImpulses = flowCounterTemplate.StopCorrectionImpulses;
        }

        /// <summary>
        /// Tries, in order: the valve's CAN node and number when the beverage line's valve is on a
        /// PUMPEN_KOMBI_2682 board, then the next free number on the counter's current board, and
        /// finally number 1 upward on the module's flow counter boards.
        /// </summary>
        internal void ForecastNextCanNode(FlowCounter flowCounter, BeverageLine beverageLine)
        {
            CircuitBoard circuitBoard;
            if (beverageLine != null && beverageLine.Valve != null)
            {
                CircuitBoard beverageLineBoard = CircuitBoardCtl.GetCircuitBoard(beverageLine.Valve.CanNode);
                if (beverageLineBoard != null && beverageLineBoard.CircuitBoardEnum == CircuitBoardEnum.PUMPEN_KOMBI_2682)
                {
                    flowCounter.SetCanNode(beverageLine.Valve.CanNode);
                    flowCounter.Number = beverageLine.Valve.Number;
                    // In this branch only ImpulsesPerLiter is set; ThresholdLowImpPerSec and
                    // StopCorrectionImpulses are not copied from the default template here.
                    flowCounter.FlowCounterTemplate = FlowCounterTemplateCtl.GetDefaultTemplate();
                    flowCounter.ImpulsesPerLiter = 5000; // commonly used value. kommt aber mal wieder auf den Füllstand an.
                    return;
                }
            }

            circuitBoard = CircuitBoardCtl.GetCircuitBoard(flowCounter.CanNode);
            if (circuitBoard == null)
            {
                circuitBoard = CircuitBoardCtl.GetFirstFlowCounterCircuitBoard(flowCounter.ModuleNr);
                if (circuitBoard == null)
                {
                    return;
                }
                flowCounter.SetCanNode(circuitBoard.CanNode);
                flowCounter.Number = GetNumberAvailable(circuitBoard.GetFlowCounterCanNodeNumbersAvailable(flowCounter), 1);
            }
            else
            {
                // Searching starts after the current number, so a counter at 2 asks for the first
                // free number from 3. A result of 0 means this board has none left.
                flowCounter.Number = GetNumberAvailable(circuitBoard.GetFlowCounterCanNodeNumbersAvailable(flowCounter), flowCounter.Number + 1);
                if (flowCounter.Number == 0)
                {
                    // Each flow counter board of the module is tried from number 1, and the loop
                    // stops at the first one with a free number. If all are full, the counter ends
                    // on the last board's CAN node with Number 0. With no boards at all, it keeps
                    // its node and Number stays 0.
                    foreach (CircuitBoard cirBoard in CircuitBoardCtl.GetFlowCounterCircuitBoards(flowCounter.ModuleNr))
                    {
                        circuitBoard = cirBoard;
                        flowCounter.SetCanNode(cirBoard.CanNode);
                        flowCounter.Number = GetNumberAvailable(cirBoard.GetFlowCounterCanNodeNumbersAvailable(flowCounter), 1);
                        if (flowCounter.Number != 0)
                        {
                            break;
                        }
                    }
                }
            }
        }

        internal override SmartProduct Clone(SmartProduct smartProduct)
        {
            return FlowCounter.Clone(smartProduct as FlowCounter);
        }
    }
}

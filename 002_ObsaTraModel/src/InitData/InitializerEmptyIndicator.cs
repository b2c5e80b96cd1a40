/*
 * Prepares EmptyIndicator objects. FirstInit sets placeholder defaults, while NextInit and
 * InitUpdate copy a template indicator and then resolve the CAN node again from the template's bus
 * id. ForecastNextCanNode proposes a CAN node and channel number for the next indicator. The CAN
 * node and circuit board controllers are fetched from the current data loader on every access
 * rather than held. Free numbers come from the inherited GetNumberAvailable, whose result 0 is
 * handled as no free number.
 */
using ObsaTra.DataManager;
using ObsaTra.Model.Components;
using ObsaTra.Model.Data;
using ObsaTra.Model.DataCtl;
using System;

namespace ObsaTra.Model.InitData
{
    internal class InitializerEmptyIndicator : RememberingInitializer
    {
        internal override Type TargetType
        {
            get
            {
                return typeof(EmptyIndicator);
            }
        }

        private CircuitBoardCtl circuitBoardCtl
        {
            get
            {
                return DataLoaderFactory.Instance.GetDataLoader().GetCircuitBoardCtl();
            }
        }
        private CanNodeCtl canNodeCtl
        {
            get
            {
                return DataLoaderFactory.Instance.GetDataLoader().GetCanNodeCtl();
            }
        }

        internal override void FirstInit(SmartProduct smartProduct)
        {
            EmptyIndicator emptyIndicator = smartProduct as EmptyIndicator;
            emptyIndicator.SetSignalingValve(SysPlaceholder.NoSignalOutput);
            // Convert.ToInt32(true) is 1, so a new indicator starts with State 1. An existing name
            // is kept; only an empty or null one becomes "New".
            emptyIndicator.State = Convert.ToInt32(true);
            if (String.IsNullOrEmpty(emptyIndicator.Name))
            {
                emptyIndicator.Name = "New";
            }
        }

        internal override void NextInit(SmartProduct smartProduct, SmartProduct initData)
        {
            EmptyIndicator emptyIndicator = smartProduct as EmptyIndicator;
            EmptyIndicator initEmptyIndicator = initData as EmptyIndicator;

            emptyIndicator.Update(initEmptyIndicator);
            // The CAN node is looked up by the template's bus id within this indicator's module
            // instead of being taken over from the template.
            emptyIndicator.SetCanNode(canNodeCtl.GetCanNodeByBus(emptyIndicator.ModuleNr, initEmptyIndicator.BusId));
        }

        internal override void InitUpdate(SmartProduct oldInit, SmartProduct newInit)
        {
            EmptyIndicator oldEmptyIndicator = oldInit as EmptyIndicator;
            EmptyIndicator newEmptyIndicator = newInit as EmptyIndicator;
            oldEmptyIndicator.Update(newEmptyIndicator);
            oldEmptyIndicator.SetCanNode(canNodeCtl.GetCanNodeByBus(oldInit.ModuleNr, newEmptyIndicator.BusId));
        }

        /// <summary>
        /// Tries three sources in order. First come the valve's CAN node and number when the
        /// beverage line's valve sits on a PUMPEN_KOMBI_2682 board. Next is the next free number on
        /// the indicator's current board, and last is number 1 upward on the first board of the
        /// module that still has a free empty indicator.
        /// </summary>
        internal void ForecastNextCanNode(EmptyIndicator emptyIndicator, BeverageLine beverageLine)
        {
            CircuitBoard circuitBoard;
            if (beverageLine != null && beverageLine.Valve != null)
            {
                CircuitBoard beverageLineBoard = circuitBoardCtl.GetCircuitBoard(beverageLine.Valve.CanNode);
                if (beverageLineBoard != null && beverageLineBoard.CircuitBoardEnum == CircuitBoardEnum.PUMPEN_KOMBI_2682)
                {
                    emptyIndicator.SetCanNode(beverageLine.Valve.CanNode);
                    emptyIndicator.Number = beverageLine.Valve.Number;
                    return;
                }
            }

            circuitBoard = circuitBoardCtl.GetCircuitBoard(emptyIndicator.CanNode);
            if (circuitBoard == null)
            {
                circuitBoard = circuitBoardCtl.GetFirstAvailableEmptyIndicator(emptyIndicator.ModuleNr);
                if (circuitBoard == null)
                {
                    return;
                }
                emptyIndicator.SetCanNode(circuitBoard.CanNode);
                emptyIndicator.Number = GetNumberAvailable(circuitBoard.GetEmptyIndicatorCanNodeNumbersAvailable(emptyIndicator), 1);
            }
            else
            {
                // Searches from the number after the current one; for example, an indicator at
                // number 3 asks for the first free number from 4. A result of 0 means the board is
                // full, and if no other board is available the method returns with Number left at
                // 0.
                emptyIndicator.Number = GetNumberAvailable(circuitBoard.GetEmptyIndicatorCanNodeNumbersAvailable(emptyIndicator), emptyIndicator.Number + 1);
                if (emptyIndicator.Number == 0)
                {
                    circuitBoard = circuitBoardCtl.GetFirstAvailableEmptyIndicator(emptyIndicator.ModuleNr);
                    if (circuitBoard == null)
                    {
                        return;
                    }
                    emptyIndicator.SetCanNode(circuitBoard.CanNode);
                    emptyIndicator.Number = GetNumberAvailable(circuitBoard.GetEmptyIndicatorCanNodeNumbersAvailable(emptyIndicator), 1);
                }
            }
        }

        internal override SmartProduct Clone(SmartProduct smartProduct)
        {
            return EmptyIndicator.Clone(smartProduct as EmptyIndicator);
        }
    }
}

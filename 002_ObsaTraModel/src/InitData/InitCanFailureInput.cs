/*
 * Sets up new CAN failure inputs and keeps a remembered template of them in step. FirstInit gives
 * fixed defaults. NextInit copies a stored template into the new input but does not carry over its
 * Text. InitUpdate folds a newer object into that template. After either init path,
 * InitDataManager calls ForecastNextCanNode to pick a circuit board and a free input number. The
 * repeat interval is always derived from Severity, so it never keeps a value of its own.
 */
using ObsaTra.Model.Components;
using ObsaTra.Model.Data;
using System;

namespace ObsaTra.Model.InitData
{
    internal class InitCanFailureInput : RememberingInitializer
    {
        internal override Type TargetType => typeof(CanFailureInputs);

        /// <summary>
        /// Fetched from the current data loader on every access, so it follows whichever
        /// configuration is loaded at call time; ForecastNextCanNode may read it twice.
        /// </summary>
        private CircuitBoardCtl circuitBoardCtl
        {
            get
            {
                return ObsaTra.DataManager.DataLoaderFactory.Instance.GetDataLoader().GetCircuitBoardCtl();
            }
        }

        /// <summary>
        /// The final call derives the interval from Severity; with the INFO default set here it
        /// yields 300.
        /// </summary>
        internal override void FirstInit(SmartProduct smartProduct)
        {
            CanFailureInputs canFailureInput = smartProduct as CanFailureInputs;

            canFailureInput.DisplayIds = "0";
            canFailureInput.RepeatIntervalSeconds = 300;
            canFailureInput.DelaySeconds = 0;
            canFailureInput.Severity = ServertyEnum.INFO;
            canFailureInput.Text = "";
            canFailureInput.LockWhenActive = LockWhenActiveEnum.NO_BAN;

            InitRepeatIntervalSeconds(canFailureInput);
        }

        /// <summary>
        /// Severity comes from the template through Update, so a template with ERROR gives a new
        /// input a 900 second interval.
        /// </summary>
        internal override void NextInit(SmartProduct smartProduct, SmartProduct initData)
        {
            CanFailureInputs canFailureInput = smartProduct as CanFailureInputs;
            CanFailureInputs init = initData as CanFailureInputs;

            canFailureInput.Update(init, true);
            // An Id still equal to int.MinValue marks an object that InitDataManager has just
            // created. Such an input takes its Text from a barrel-switcher node's description or
            // gets an empty string, so the template's text is not reused.
            if (canFailureInput.Id == int.MinValue)
            {
                if (canFailureInput.CanNode != null && canFailureInput.CanNode.Type == CanNodeTypeEnum.BARREL_SWITCHER)
                {
                    canFailureInput.Text = canFailureInput.CanNode.Description;
                }
                else
                {
                    canFailureInput.Text = "";
                }
            }

            InitRepeatIntervalSeconds(canFailureInput);
        }

        /// <summary>
        /// oldInit is the stored template and newInit the object just handed to
        /// InitDataManager.AlterDataManager; the newer values are copied into the template.
        /// </summary>
        internal override void InitUpdate(SmartProduct oldInit, SmartProduct newInit)
        {
            CanFailureInputs init = oldInit as CanFailureInputs;
            CanFailureInputs cur = newInit as CanFailureInputs;

            init.Update(cur, true);
        }

        /// <summary>
        /// Any severity other than ERROR or WARNING, INFO included, falls to 300 seconds.
        /// </summary>
        internal void InitRepeatIntervalSeconds(CanFailureInputs canFailureInput)
        {
            if (canFailureInput.Severity == ServertyEnum.ERROR)
            {
                canFailureInput.RepeatIntervalSeconds = 900;
            }
            else if (canFailureInput.Severity == ServertyEnum.WARNING)
            {
                canFailureInput.RepeatIntervalSeconds = 3600;
            }
            else
            {
                canFailureInput.RepeatIntervalSeconds = 300;
            }
        }

        /// <summary>
        /// Keeps the current board when one is found for the input's CanNode and moves to the next
        /// number on it; otherwise it takes the first available board of the same module and starts
        /// again at 1. If no board is available, CanNode and Number stay as they are.
        /// </summary>
        internal void ForecastNextCanNode(CanFailureInputs canFailureInputs)
        {
            CircuitBoard circuitBoard = circuitBoardCtl.GetCircuitBoard(canFailureInputs.CanNode, false);
            if (circuitBoard == null)
            {
                circuitBoard = circuitBoardCtl.GetFirstAvailableCanFailureInputCircuitBoard(canFailureInputs.ModuleNr);
                if (circuitBoard == null)
                {
                    return;
                }
                canFailureInputs.SetCanNode(circuitBoard.CanNode);
                canFailureInputs.Number = GetNumberAvailable(circuitBoard.GetCanFailureInputsAvailable(canFailureInputs), 1);
            }
            else
            {
                // The search starts after the current number: an input at Number 2 looks from 3
                // upward.
                canFailureInputs.Number = GetNumberAvailable(circuitBoard.GetCanFailureInputsAvailable(canFailureInputs), canFailureInputs.Number + 1);
                // A result of 0 is taken as no free number on this board. If the module then has
                // no available board, Number stays 0.
                if (canFailureInputs.Number == 0)
                {
                    circuitBoard = circuitBoardCtl.GetFirstAvailableCanFailureInputCircuitBoard(canFailureInputs.ModuleNr);
                    if (circuitBoard != null)
                    {
                        canFailureInputs.SetCanNode(circuitBoard.CanNode);
                        canFailureInputs.Number = GetNumberAvailable(circuitBoard.GetCanFailureInputsAvailable(canFailureInputs), 1);
                    }
                }
            }
        }

        internal override SmartProduct Clone(SmartProduct smartProduct)
        {
            return CanFailureInputs.Clone(smartProduct as CanFailureInputs);
        }
    }
}

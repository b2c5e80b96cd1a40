/*
 * Validates the empty indicators of one module: Validate(moduleNr) loads them from the reservoir
 * and runs the per-item check on each. Every indicator needs a description. A subscriber is
 * checked by ShareValidator; any other indicator is checked for its CAN node, interface blocking
 * on its circuit board and its node number. Every indicator's MinAmountMl is also range-checked.
 */
using ObsaTra.Model.Components;

namespace ObsaTra.Model.Validater
{
    internal class EmptyIndicatorValidator : TaltanorValidator
    {
        internal override TaltanorMessageContainer Validate(short moduleNr)
        {
            TaltanorMessageContainer taltanorMessageContainer = new TaltanorMessageContainer(Name);

            foreach (Data.EmptyIndicator emptyIndicator in GetDataLoader().GetEmptyIndicatorCtl().GetReservoir().GetSmartProducts(moduleNr, true))
            {
                Validate(emptyIndicator, taltanorMessageContainer);
            }

            return taltanorMessageContainer;
        }

        internal override void Validate(SmartProduct smartProduct, TaltanorMessageContainer taltanorMessageContainer)
        {
            // A null product yields no message.
            if (smartProduct == null)
            {
                return;
            }

            // nicht Bestandteil von HandleDuplicatesLv
            if (smartProduct is not Data.EmptyIndicator emptyIndicator)
            {
                taltanorMessageContainer.Add(MessageType.ERROR, smartProduct.GetTechnicalDescription(), Ausgabetexte.WrongSmartProductType.Replace("{0}", smartProduct.GetTechnicalDescription()).Replace("{1}", "EmptyIndicator"));
                return;
            }

            if (string.IsNullOrEmpty(emptyIndicator.Name))
            {
                taltanorMessageContainer.Add(MessageType.ERROR, smartProduct.GetTechnicalDescription(), Ausgabetexte.MissingInput.Replace("{0}", Ausgabetexte.Description));
            }

            // For subscribers, the CAN node, blocking and number checks in the else branch are
            // skipped.
            if(emptyIndicator.IsSubscriber)
            {
                // Validierung auf CanAddress, DIP-Schalter etc. entfällt
                new ShareValidator().Validate(emptyIndicator, taltanorMessageContainer);
            }
            else
            {
                if (emptyIndicator.CanNode == null)
                {
                    taltanorMessageContainer.Add(MessageType.ERROR, smartProduct.GetTechnicalDescription(), Ausgabetexte.Error_Data + " " + Ausgabetexte.NoCanNodeDefined);
                }
                else if(GetDataLoader().GetCircuitBoardCtl().GetCircuitBoard(emptyIndicator.CanNode, true) is CircuitBoard circuitBoard 
                    && circuitBoard.GetBlockedCanNodeNumbersByOtherDevice(emptyIndicator).Contains(emptyIndicator.Number))
                {
                    taltanorMessageContainer.Add(MessageType.ERROR, Ausgabetexte.InterfaceBlocked.Replace("{0}", emptyIndicator.GetAddress()));
                }

                // Both int.MinValue and 0 count as no number.
                if (emptyIndicator.Number == int.MinValue || emptyIndicator.Number == 0)
                {
                    taltanorMessageContainer.Add(MessageType.ERROR, smartProduct.GetTechnicalDescription(), Ausgabetexte.NoXYZ.Replace("{0}", "CanNode Number"));
                }
            }

            // Runs after either branch, so subscribers get this range check too.
            taltanorMessageContainer.Add(ValidateRangeValue("MinAmountMl", emptyIndicator.MinAmountMl));
        }
    }
}

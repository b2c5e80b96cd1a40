/*
 * Validates the flow counters of one module, including how they relate to tap layouts, an auto
 * cleaner and other domain modules. The per-item Validate fetches the tap layouts that use a
 * counter and checks auto cleaner exclusivity once. It then runs the detailed overload once per
 * layout, or once with no layout. That overload checks name, CAN node, node number, state, impulse
 * tolerance and value ranges, and validates a copy of the layout carrying this counter. It ends
 * with DomainValidator's cross-module CAN address check. Because the detailed checks repeat per
 * layout, a counter in several layouts can report the same message several times.
 */
using ObsaTra.Model.Components;
using System;
using System.Collections.Generic;

namespace ObsaTra.Model.Validater
{
    internal class FlowCounterValidator : TaltanorValidator
    {
        internal override TaltanorMessageContainer Validate(Int16 moduleNr)
        {
            TaltanorMessageContainer taltanorMessageContainer = new TaltanorMessageContainer(Name);

            foreach (Data.FlowCounter flowCounter in GetDataLoader().GetFlowCounterCtl().GetReservoir().GetSmartProducts(moduleNr))
            {
                Validate(flowCounter, taltanorMessageContainer);
            }

            return taltanorMessageContainer;
        }

        internal override void Validate(SmartProduct smartProduct, TaltanorMessageContainer taltanorMessageContainer)
        {
            if (smartProduct == null) 
            {
                return;
            }
            // nicht Bestandteil von HandleDuplicatesLv
            if (smartProduct is not Data.FlowCounter)
            {
                taltanorMessageContainer.Add(MessageType.ERROR, smartProduct.GetTechnicalDescription(), Ausgabetexte.WrongSmartProductType.Replace("{0}", smartProduct.GetTechnicalDescription()).Replace("{1}", "FlowCounter"));
                return;
            }
            Data.FlowCounter flowCounter = (Data.FlowCounter)smartProduct;
            List<Data.TapLayout> tapLayouts = GetDataLoader().GetTapLayoutCtl().GetTapLayouts(flowCounter);

            // A counter used by at least one tap layout must not also be configured for an auto
            // cleaner. Counters without layouts skip this check.
            ValidateAutoCleanerExclusive(flowCounter, tapLayouts != null && tapLayouts.Count != 0, taltanorMessageContainer);

            if (tapLayouts != null && tapLayouts.Count != 0)
            {
                foreach (Data.TapLayout tapLayout in tapLayouts)
                {
                    Validate(smartProduct, taltanorMessageContainer, tapLayout);
                }
            }
            else
            {
                Validate(smartProduct, taltanorMessageContainer, null);
            }
        }

        internal void Validate(SmartProduct smartProduct, TaltanorMessageContainer taltanorMessageContainer, Data.TapLayout tapLayout)
        {
            if (smartProduct is not Data.FlowCounter)
            {
                taltanorMessageContainer.Add(MessageType.ERROR, smartProduct.GetTechnicalDescription(), Ausgabetexte.WrongSmartProductType.Replace("{0}", smartProduct.GetTechnicalDescription()).Replace("{1}", "FlowCounter"));
                return;
            }
            Data.FlowCounter flowCounter = (Data.FlowCounter)smartProduct;

            if (string.IsNullOrEmpty(flowCounter.Name))
            {
                taltanorMessageContainer.Add(MessageType.INFO, smartProduct.GetTechnicalDescription(), Ausgabetexte.MissingInput.Replace("{0}", Ausgabetexte.Description));
            }

            if (flowCounter.CanNode == null)
            {
                taltanorMessageContainer.Add(MessageType.ERROR, smartProduct.GetTechnicalDescription(), Ausgabetexte.Error_Data + " " + Ausgabetexte.NoCanNodeDefinedForFlowCounter);
            }
            // Only validate Number at insert, since update need validation on interface container for verification of tap layout relation, see ICC_FlowCounter.CheckRelatedTapLayout()
            else if (flowCounter.Id == int.MinValue && GetDataLoader().GetCircuitBoardCtl().GetCircuitBoard(flowCounter.CanNode, true)?.GetFlowCounterCanNodeNumbersAvailable(flowCounter).Contains(flowCounter.Number) == false)
            {
                taltanorMessageContainer.Add(MessageType.ERROR, smartProduct.GetTechnicalDescription(), flowCounter.Number.ToString() + " " + Ausgabetexte.AlreadyUsed);
            }

            // Both int.MinValue and 0 mean no number is set.
            if (flowCounter.Number == int.MinValue || flowCounter.Number == 0)
            {
                taltanorMessageContainer.Add(MessageType.ERROR, smartProduct.GetTechnicalDescription(), Ausgabetexte.NoXYZ.Replace("{0}", "CanNode Number"));
            }

            // State is converted with Convert.ToBoolean and a false result counts as deactivated.
            // It only draws a warning when the layout being checked belongs to a tap pool.
            if (!Convert.ToBoolean(flowCounter.State) && tapLayout != null && tapLayout.TapPool != null)
            {
                taltanorMessageContainer.Add(MessageType.WARNING, smartProduct.GetTechnicalDescription(), "Durchflusszähler mit Zapfpoolzuordnung dürfen nicht deaktiviert sein!");
            }

            // The tolerance check needs a template with both ImpulsesPerLiter and
            // AdjustTolerancePercent set (not int.MinValue). The bounds come from the template and
            // are inclusive.
            if (flowCounter.FlowCounterTemplate != null && flowCounter.FlowCounterTemplate.ImpulsesPerLiter != int.MinValue && flowCounter.FlowCounterTemplate.AdjustTolerancePercent != int.MinValue)
            {
                int minimum = flowCounter.FlowCounterTemplate.GetMinImpulsesPerLiter();
                int maximum = flowCounter.FlowCounterTemplate.GetMaxImpulsesPerLiter();

                if (flowCounter.ImpulsesPerLiter < minimum || flowCounter.ImpulsesPerLiter > maximum)
                {
                    taltanorMessageContainer.Add(MessageType.ERROR, smartProduct.GetTechnicalDescription(), "Toleranz überschritten Zählerjustierung prüfen." + Ausgabetexte.ImpulsesPerLiter + " sollte bei " + flowCounter.FlowCounterTemplate.Name + " zwischen " + minimum.ToString() + " und " + maximum.ToString() + " liegen.");
                }
            }

            if (tapLayout != null)
            {
                // TapLayoutValidator runs on a clone that is given this counter, so the layout is
                // judged with the counter as passed here. SetFlowCounter is not applied to the
                // tapLayout argument.
                Data.TapLayout cloneTapLayout = Data.TapLayout.Clone(tapLayout);

                cloneTapLayout.SetFlowCounter(flowCounter);

                taltanorMessageContainer.Messages.AddRange(new TapLayoutValidator().Validate(cloneTapLayout).Messages);
            }

            // These range checks run for every call, with or without a layout.
            taltanorMessageContainer.Add(ValidateRangeValue("ImpulsesPerLiter", flowCounter.ImpulsesPerLiter));
            taltanorMessageContainer.Add(ValidateRangeValue("ThresholdLowImpPerSec", flowCounter.ThresholdLowImpPerSec));
            taltanorMessageContainer.Add(ValidateRangeValue("StopCorrectionImpulses", flowCounter.StopCorrectionImpulses));

            // A fresh DomainValidator adds errors for duplicate CAN addresses across modules; it
            // adds nothing for counters without a CAN node.
            DomainValidator domainValidator = new DomainValidator();
            domainValidator.ValidateFlowCounter(flowCounter, taltanorMessageContainer);
        }

        internal void ValidateAutoCleanerExclusive(Data.FlowCounter flowCounter, Boolean usedElsewhere, TaltanorMessageContainer taltanorMessageContainer)
        {
            // Nothing is checked when the counter is null or is not used by any tap layout.
            if (!usedElsewhere || flowCounter == null)
            {
                return;
            }

            // A missing auto cleaner controller or no configuration for this counter means no
            // error. The message passes lblFlowCounter as its last argument.
            if(GetDataLoader().GetAutoCleanerConfigCtl()?.GetAutoCleanerConfig(flowCounter) != null)
            {
                taltanorMessageContainer.Add(MessageType.ERROR, flowCounter.GetTechnicalDescription(), Ausgabetexte.FlowCounterExclusiveToAutoCleaner.Replace("{0}", flowCounter.DisplayMember), "lblFlowCounter");
            }
        }
    }
}

/*
 * Validates the auto-cleaner configurations of a module and reports errors and warnings into a
 * shared message container. Validate(moduleNr) feeds each stored config into the per-item check.
 * The per-item check stops at the first missing prerequisite (wrong type, CAN node, flow counter).
 * After that it reports the remaining problems independently.
 */
using ObsaTra.Model.Data;
using ObsaTra.Model.DataCtl;
using ObsaTra.Model.Mux;
using ObsaTra.Model.Tools;

namespace ObsaTra.Model.Validater;

class AutoCleanerConfigValidator : TaltanorValidator
{
    internal override TaltanorMessageContainer Validate(Int16 moduleNr)
    {
        var taltanorMessageContainer = new TaltanorMessageContainer(Name);

        AutoCleanerConfigCtl autoCleanerConfigCtl = GetDataLoader().GetAutoCleanerConfigCtl();

        // The reservoir is filtered by module number, so configs of other modules are not checked
        // here.
        foreach (AutoCleanerConfig autoCleanerConfig in autoCleanerConfigCtl.GetReservoir().GetSmartProducts(moduleNr))
            Validate(autoCleanerConfig, taltanorMessageContainer);

        return taltanorMessageContainer;
    }

    internal override void Validate(SmartProduct smartProduct, TaltanorMessageContainer taltanorMessageContainer)
    {
        AutoCleanerConfig autoCleanerConfig = smartProduct as AutoCleanerConfig;
        if (autoCleanerConfig == null)
        {
            taltanorMessageContainer.Add(MessageType.ERROR, smartProduct.GetTechnicalDescription(),
                Ausgabetexte.WrongSmartProductType.Replace("{0}", smartProduct.GetTechnicalDescription()).Replace("{1}", "AutoCleanerConfig"));
            return;
        }

        if (autoCleanerConfig.CanNode == null)
        {
            taltanorMessageContainer.Add(MessageType.ERROR, smartProduct.GetTechnicalDescription(),
                Ausgabetexte.MissingThing_i.Replace("{0}", Ausgabetexte.CanNode));
            return;
        }

        // This return must stay ahead of the checks below, because they read FlowCounter's
        // properties.
        if (autoCleanerConfig.FlowCounter == null)
        {
            taltanorMessageContainer.Add(MessageType.ERROR, smartProduct.GetTechnicalDescription(),
                Ausgabetexte.MissingThing_i.Replace("{0}", Ausgabetexte.FlowCounter));
            return;
        }

        // A flow counter that any tap layout also uses is an error. The message is tied to the
        // "lblFlowCounter" field.
        if (GetDataLoader().GetTapLayoutCtl().GetTapLayouts(autoCleanerConfig.FlowCounter).Count != 0)
        {
            taltanorMessageContainer.Add(MessageType.ERROR, smartProduct.GetTechnicalDescription(),
                Ausgabetexte.FlowCounterExclusiveToAutoCleaner.Replace("{0}", autoCleanerConfig.FlowCounter.DisplayMember), "lblFlowCounter");
        }

        // A bus mismatch between cleaner and flow counter is only a warning and does not stop the
        // check.
        if (autoCleanerConfig.BusId != autoCleanerConfig.FlowCounter.BusId)
        {
            taltanorMessageContainer.Add(MessageType.WARNING, smartProduct.GetTechnicalDescription(), Ausgabetexte.FlowCounterDifferentCanBus);
        }

        // Only a lye tank is limited by the container volume; other lye types skip this check.
        if (autoCleanerConfig.LyeType == LyeTypeEnum.MANUAL_LYE_TANK && autoCleanerConfig.SupplyAmountMl > autoCleanerConfig.LyeContainerVolumeMl)
        {
            // Tied to the "lblSupplyAmountMl" field so the UI can point at the supply amount.
            taltanorMessageContainer.Add(MessageType.ERROR, smartProduct.GetTechnicalDescription(),
                Ausgabetexte.SupplyAmountExceedsLyeContainer, "lblSupplyAmountMl");
        }
    }
}

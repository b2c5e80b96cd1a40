/*
 * Checks the tap start venting entries of a module: the description, the venting valve and empty
 * indicator references, and eight timing and count settings against their named ranges. The valve
 * and empty indicator controllers are taken once from the data loader factory when the validator
 * is built. Each reference must resolve in its reservoir under the entry's own module number.
 */
using System;
using ObsaTra.Model.Data;
using ObsaTra.DataManager;
using ObsaTra.Model.DataCtl;
using ObsaTra.Model.Mux;

namespace ObsaTra.Model.Validater
{
    internal class TapStartVentingValidator : TaltanorValidator
    {
        readonly ValveCtl valveCtl = DataLoaderFactory.Instance.GetDataLoader().GetValveCtl();
        readonly EmptyIndicatorCtl emptyIndicatorCtl = DataLoaderFactory.Instance.GetDataLoader().GetEmptyIndicatorCtl();

        internal override TaltanorMessageContainer Validate(Int16 moduleNr)
        {
            TaltanorMessageContainer taltanorMessageContainer = new TaltanorMessageContainer(Name);

            // Without a venting controller the container stays empty.
            if (GetDataLoader().GetTapStartVentingCtl() != null)
            {
                foreach (TapStartVenting tapStartVenting in GetDataLoader().GetTapStartVentingCtl()
                    .GetReservoir().GetSmartProducts(moduleNr))
                    Validate(tapStartVenting, taltanorMessageContainer);
            }
            return taltanorMessageContainer;
        }

        internal override void Validate(SmartProduct smartProduct, TaltanorMessageContainer taltanorMessageContainer)
        {
            // An item that is not a venting entry adds one wrong-type error and ends the check.
            if (smartProduct is not TapStartVenting tapStartVenting)
            {
                taltanorMessageContainer.Add(MessageType.ERROR, smartProduct.GetTechnicalDescription(),
                    Ausgabetexte.WrongSmartProductType.Replace("{0}", smartProduct.GetTechnicalDescription())
                    .Replace("{1}", nameof(TapStartVenting)));
                return;
            }

            if (String.IsNullOrEmpty(tapStartVenting.Description))
                taltanorMessageContainer.Add(MessageType.ERROR, smartProduct.GetTechnicalDescription(),
                    $": {Ausgabetexte.MissingThing_i.Replace("{0}", "Description")}");
            // A valve that is set still fails when no valve with its Id exists in the entry's
            // module; both cases give the same message.
            if (tapStartVenting.VentingValve == null || valveCtl.GetReservoir().GetSmartProduct(
                new DBKey(tapStartVenting.ModuleNr, tapStartVenting.VentingValve.Id), true) == null)
                taltanorMessageContainer.Add(MessageType.ERROR, smartProduct.GetTechnicalDescription(),
                    $": {Ausgabetexte.MissingThing_i.Replace("{0}", "VentingValveId")}");
            // Unlike the valve, a missing empty indicator and one that is not found in the module
            // get different messages.
            if (tapStartVenting.EmptyIndicator == null)
                taltanorMessageContainer.Add(MessageType.ERROR, smartProduct.GetTechnicalDescription(),
                    $": {Ausgabetexte.MissingThing_i.Replace("{0}", "EmptyIndicator")}");
            else if (emptyIndicatorCtl.GetReservoir().GetSmartProduct(
                new DBKey(tapStartVenting.ModuleNr, tapStartVenting.EmptyIndicator.Id), true) == null)
                taltanorMessageContainer.Add(MessageType.ERROR, smartProduct.GetTechnicalDescription(),
                    $": {Ausgabetexte.MissingThing_i.Replace("{0}", "EmptyIndicatorId")}");
            // Each setting is checked under its own parameter name, and the result of every check
            // is added to the container.
            taltanorMessageContainer.Add(ValidateRangeValue("VentingMaxNumber", tapStartVenting.VentingMaxNumber));
            taltanorMessageContainer.Add(ValidateRangeValue("VentingTimeMsec", tapStartVenting.VentingTimeMsec));
            taltanorMessageContainer.Add(ValidateRangeValue("VentingPauseMsec", tapStartVenting.VentingPauseMsec));
            taltanorMessageContainer.Add(ValidateRangeValue("PostVentingNumber", tapStartVenting.PostVentingNumber));
            taltanorMessageContainer.Add(ValidateRangeValue("PostVentingTimeMsec", tapStartVenting.PostVentingTimeMsec));
            taltanorMessageContainer.Add(ValidateRangeValue("PostVentingPauseMsec", tapStartVenting.PostVentingPauseMsec));
            taltanorMessageContainer.Add(ValidateRangeValue("WaterFlushingTimeMsec", tapStartVenting.WaterFlushingTimeMsec));
            taltanorMessageContainer.Add(ValidateRangeValue("WaterFlushingDelayMsec", tapStartVenting.WaterFlushingDelayMsec));
        }

    }
}

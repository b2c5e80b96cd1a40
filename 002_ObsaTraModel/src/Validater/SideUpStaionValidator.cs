/*
 * Checks each side-up station of a module for a description and for the valves and empty
 * indicators it refers to by index. The module-wide Validate passes every station from the station
 * controller's reservoir to the per-product check, or returns an empty container when no
 * controller is loaded. The per-product check looks up each index within the station's own module:
 * valves in the valve controller, empty indicators in the empty-indicator controller. Every lookup
 * that finds nothing adds one error, so all missing references are listed in one pass.
 */
using ObsaTra.DataManager;
using ObsaTra.Model.DataCtl;
using System;

namespace ObsaTra.Model.Validater
{
    internal class SideUpStaionValidator : TaltanorValidator
    {
        /// <summary>
        /// Both controllers are read once, when the validator is built, from the data loader
        /// current at that moment. Later checks use these stored references instead of calling
        /// GetDataLoader() again.
        /// </summary>
        private readonly ValveCtl valveCtl = DataLoaderFactory.Instance.GetDataLoader().GetValveCtl();
        private readonly EmptyIndicatorCtl emptyIndicatorCtl = DataLoaderFactory.Instance.GetDataLoader().GetEmptyIndicatorCtl();

        internal override TaltanorMessageContainer Validate(short moduleNr)
        {
            var taltanorMessageContainer = new TaltanorMessageContainer(Name);
            if (GetDataLoader().GetSideUpStationCtl() != null)
            {
                foreach (Data.SideUpStation item in GetDataLoader().GetSideUpStationCtl().GetReservoir().GetSmartProducts(moduleNr))
                {
                    Validate(item, taltanorMessageContainer);
                }
            }
            return taltanorMessageContainer;
        }
        internal override void Validate(SmartProduct smartProduct, TaltanorMessageContainer taltanorMessageContainer)
        {
            if (!(smartProduct is Data.SideUpStation sideUpStation))
            {
                taltanorMessageContainer.Add(MessageType.ERROR, smartProduct.GetTechnicalDescription(), Ausgabetexte.WrongSmartProductType.Replace("{0}", smartProduct.GetTechnicalDescription()).Replace("{1}", "SideUpStation"));
                return;
            }
            // Each text begins with ": " and names the failing field by its property name. A null
            // or empty description is the first error checked.
            if(string.IsNullOrEmpty(sideUpStation.Description))
                taltanorMessageContainer.Add(MessageType.ERROR, smartProduct.GetTechnicalDescription(), ": " + Ausgabetexte.MissingThing_i.Replace("{0}", "Description"));
            // Every key pairs the station's ModuleNr with an index, so each lookup is made within
            // the station's own module.
            if (valveCtl.GetReservoir().GetSmartProduct(new DBKey(sideUpStation.ModuleNr, sideUpStation.ValveIndexS1), true) == null)
                taltanorMessageContainer.Add(MessageType.ERROR, smartProduct.GetTechnicalDescription(), ": " + Ausgabetexte.MissingThing_i.Replace("{0}", "ValveIndexS1"));
            if (valveCtl.GetReservoir().GetSmartProduct(new DBKey(sideUpStation.ModuleNr, sideUpStation.ValveIndexV1), true) == null)
                taltanorMessageContainer.Add(MessageType.ERROR, smartProduct.GetTechnicalDescription(), ": " + Ausgabetexte.MissingThing_i.Replace("{0}", "ValveIndexV1"));
            // S-indexes are looked up among empty indicators and V-indexes among valves, except
            // ValveIndexS1, which is looked up as a valve. The checks run S1, V1, then V2 with S2,
            // V3 with S3 and V4 with S4, and the messages follow that order.
            if (emptyIndicatorCtl.GetReservoir().GetSmartProduct(new DBKey(sideUpStation.ModuleNr, sideUpStation.EmptyIndexS1), true) == null)
                taltanorMessageContainer.Add(MessageType.ERROR, smartProduct.GetTechnicalDescription(), ": " + Ausgabetexte.MissingThing_i.Replace("{0}", "EmptyIndexS1"));
            if (valveCtl.GetReservoir().GetSmartProduct(new DBKey(sideUpStation.ModuleNr, sideUpStation.ValveIndexV2), true) == null)
                taltanorMessageContainer.Add(MessageType.ERROR, smartProduct.GetTechnicalDescription(), ": " + Ausgabetexte.MissingThing_i.Replace("{0}", "ValveIndexV2"));
            if (emptyIndicatorCtl.GetReservoir().GetSmartProduct(new DBKey(sideUpStation.ModuleNr, sideUpStation.EmptyIndexS2), true) == null)
                taltanorMessageContainer.Add(MessageType.ERROR, smartProduct.GetTechnicalDescription(), ": " + Ausgabetexte.MissingThing_i.Replace("{0}", "EmptyIndexS2"));
            if (valveCtl.GetReservoir().GetSmartProduct(new DBKey(sideUpStation.ModuleNr, sideUpStation.ValveIndexV3), true) == null)
                taltanorMessageContainer.Add(MessageType.ERROR, smartProduct.GetTechnicalDescription(), ": " + Ausgabetexte.MissingThing_i.Replace("{0}", "ValveIndexV3"));
            if (emptyIndicatorCtl.GetReservoir().GetSmartProduct(new DBKey(sideUpStation.ModuleNr, sideUpStation.EmptyIndexS3), true) == null)
                taltanorMessageContainer.Add(MessageType.ERROR, smartProduct.GetTechnicalDescription(), ": " + Ausgabetexte.MissingThing_i.Replace("{0}", "EmptyIndexS3"));
            if (valveCtl.GetReservoir().GetSmartProduct(new DBKey(sideUpStation.ModuleNr, sideUpStation.ValveIndexV4), true) == null)
                taltanorMessageContainer.Add(MessageType.ERROR, smartProduct.GetTechnicalDescription(), ": " + Ausgabetexte.MissingThing_i.Replace("{0}", "ValveIndexV4"));
            if (emptyIndicatorCtl.GetReservoir().GetSmartProduct(new DBKey(sideUpStation.ModuleNr, sideUpStation.EmptyIndexS4), true) == null)
                taltanorMessageContainer.Add(MessageType.ERROR, smartProduct.GetTechnicalDescription(), ": " + Ausgabetexte.MissingThing_i.Replace("{0}", "EmptyIndexS4"));
        }
    }
}

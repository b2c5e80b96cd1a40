/*
 * Validates the Cash entries of a module: their type, network interface, use of the onboard serial
 * port, HTTP protocol, allowed table ranges and bon format against the module's working mode.
 * Validate(moduleNr) passes each Cash of the module to the per-product check. That check collects
 * messages from a NetworkInterfaceValidator, an AllowedTableRangeValidator and
 * ValidateBonFormatWithKreditMode into one container. The bon format check can also run for a
 * whole module through the Module overload, which reuses the per-cash version with the given
 * module instead of looking it up.
 */
using ObsaTra.Model.Data;
using ObsaTra.Model.Mux;
using System.Linq;

namespace ObsaTra.Model.Validater
{
    internal class CashValidator : TaltanorValidator
    {
        internal override TaltanorMessageContainer Validate(Int16 moduleNr)
        {
            TaltanorMessageContainer TaltanorMessageContainer = new TaltanorMessageContainer(Name);

            foreach (Cash Cash in GetDataLoader().GetCasheCtl().GetReservoir().GetSmartProducts(moduleNr))
            {
                Validate(Cash, TaltanorMessageContainer);
            }

            return TaltanorMessageContainer;
        }

        internal override void Validate(SmartProduct smartProduct, TaltanorMessageContainer taltanorMessageContainer)
        {
            if (smartProduct == null)
                return;

            Cash Cash = smartProduct as Cash;

            if (Cash == null)
            {
                taltanorMessageContainer.Add(MessageType.ERROR, smartProduct.GetTechnicalDescription(), Ausgabetexte.WrongSmartProductType.Replace("{0}", smartProduct.GetTechnicalDescription()).Replace("{1}", "Cash"));
                return;
            }

            var networkInterfaceController = GetDataLoader().GetNetworkInterfaceCtl(); //We need a full DB init. This may fail if we request before INIT

            // Only a cash with a network interface gets the network interface check.
            if (Cash.NetworkInterface != null)
            {
                NetworkInterfaceValidator networkInterfaceValidator = new NetworkInterfaceValidator();
                taltanorMessageContainer.Add(networkInterfaceValidator.ValidateCash(Cash.NetworkInterface), true);

            }
            if (Cash.SerialInterface != null && Cash.SerialInterface.InterfaceBaseType == InterfaceBaseTypeEnum.SERIAL_ONBOARD)
            {
                //Uses internal serial port ?
                var cashesUsingOnboardPort = GetDataLoader().GetCasheCtl().GetReservoir().GetSmartProducts(Cash.ModuleNr)
                    .Where(x => x.SerialInterface != null && x.SerialInterface.InterfaceBaseType == InterfaceBaseTypeEnum.SERIAL_ONBOARD);

                // The first onboard-serial cash of the module in reservoir order keeps the port,
                // and every later one gets the error. For example, with cashes A and B both on the
                // onboard port, A passes and B is reported.
                if (cashesUsingOnboardPort.Count() >= 1 && cashesUsingOnboardPort.First().Id != Cash.Id)//could not be > 1 !!
                    taltanorMessageContainer.Add(MessageType.ERROR, smartProduct.GetTechnicalDescription(), Ausgabetexte.Seriell + " " + Ausgabetexte.AlreadyUsed);
            }

            //Check if more than one HTTP Cash is configured
            if (Cash.Protocol == CashEntryProtocolEnum.HTTP)
            {
                // Any other HTTP cash in the same module triggers the error, so with two HTTP
                // cashes both of them report it.
                if (GetDataLoader().GetCasheCtl().GetReservoir().GetSmartProducts(Cash.ModuleNr)
                    .Where(x => x.Protocol.Equals(CashEntryProtocolEnum.HTTP)).Any(x => x.Id != Cash.Id))
                    taltanorMessageContainer.Add(MessageType.ERROR, smartProduct.GetTechnicalDescription(), CashEntryProtocolEnum.HTTP.ToString() + " " + Ausgabetexte.AlreadyUsed);
            }
            AllowedTableRangeValidator allowedTableRangeValidator = new AllowedTableRangeValidator();
            // The table range check receives the cash together with its module, which is loaded by
            // ModuleNr.
            taltanorMessageContainer.Messages.AddRange(allowedTableRangeValidator.ValidateTableEProtokoll(Cash, GetDataLoader().GetModuleCtl().GetModule(Cash.ModuleNr)).Messages);

            taltanorMessageContainer.Messages.AddRange(ValidateBonFormatWithKreditMode(smartProduct).Messages);

        }

        internal TaltanorMessageContainer ValidateBonFormatWithKreditMode(Module argModule)
        {
            TaltanorMessageContainer taltanorMessageContainer = new TaltanorMessageContainer(Name);
            // Each cash of the module is checked against the passed module, so its WorkingMode is
            // used without a new lookup.
            foreach (Cash Cash in GetDataLoader().GetCasheCtl().GetReservoir().GetSmartProducts(argModule.ModuleNr))
            {
                taltanorMessageContainer.Messages.AddRange(ValidateBonFormatWithKreditMode(Cash, argModule).Messages);
            }
            return taltanorMessageContainer;
        }

        internal TaltanorMessageContainer ValidateBonFormatWithKreditMode(SmartProduct smartProduct, Module argModule = null)
        {
            Cash Cash = smartProduct as Cash;
            TaltanorMessageContainer taltanorMessageContainer = new TaltanorMessageContainer(Name);

            // Only protocols for which MuxCash.UsesBonParser is true are checked further, and only
            // for cashes with a serial or network interface.
            if (MuxCash.UsesBonParser(Cash.Protocol))
            {
                if (Cash.NetworkInterface != null || Cash.SerialInterface != null)
                {
                    // If no module is in the reservoir for that number, a serious error is added.
                    // With two or more active cashes, no message is added at all.
                    if (GetDataLoader().GetModuleCtl().GetReservoir().GetSmartProducts(Cash.ModuleNr).Count == 0)
                        taltanorMessageContainer.Add(MessageType.ERROR_SERIOUS, smartProduct.GetTechnicalDescription(), "NO Modules!!");
                    else if (ActiveCashes(smartProduct.ModuleNr).Count == 1)
                    {
                        Module module = null;
                        // The passed module takes priority; otherwise the first module listed for
                        // the cash's ModuleNr is used.
                        if (argModule != null)
                            module = argModule;
                        else
                            module = GetDataLoader().GetModuleCtl().GetReservoir().GetSmartProducts(Cash.ModuleNr)[0];

                        // Any working mode other than CREDIT_OPEN or CREDIT_STRICT gives an INFO,
                        // not an error.
                        if (module.WorkingMode != WorkingModeEnum.CREDIT_OPEN && module.WorkingMode != WorkingModeEnum.CREDIT_STRICT)
                            taltanorMessageContainer.Add(MessageType.INFO, smartProduct.GetTechnicalDescription(), Ausgabetexte.OnlyBonFormatWithKreditMode);
                    }
                }
            }
            return taltanorMessageContainer;
        }

        private System.Collections.Generic.List<Cash> ActiveCashes(Int16 moduleNr)
        {
            System.Collections.Generic.List<Cash> actives = new System.Collections.Generic.List<Cash>();
            foreach (Cash Cash in GetDataLoader().GetCasheCtl().GetReservoir().GetSmartProducts(moduleNr))
            {
                // A cash counts as active when it has a serial or a network interface; cashes with
                // neither are left out.
                if (Cash.SerialInterface != null || Cash.NetworkInterface != null)
                    actives.Add(Cash);
            }
            return actives;
        }

    }
}

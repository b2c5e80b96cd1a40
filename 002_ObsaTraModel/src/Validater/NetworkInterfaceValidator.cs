/*
 * Checks network interfaces used by cash entries and printers. Validate(short) runs only the
 * port-range check on each interface of the module. ValidateCash and ValidatePrinter first do the
 * type test, an IP check and a search for port clashes with other interfaces of the same module in
 * that role, and then run the port-range check. ValidateCash returns a new container, while
 * ValidatePrinter writes into the caller's.
 */
using ObsaTra.Model.DataCtl;
using ObsaTra.Model.Data;
using ObsaTra.DataManager;

namespace ObsaTra.Model.Validater
{
    internal class NetworkInterfaceValidator : TaltanorValidator
    {
        internal override TaltanorMessageContainer Validate(short moduleNr)
        {
            TaltanorMessageContainer container = new TaltanorMessageContainer(Name);

            foreach (var networkInterface in GetDataLoader().GetNetworkInterfaceCtl().GetReservoir().GetSmartProducts(moduleNr))
            {
                Validate(networkInterface, container);
            }

            return container;
        }

        internal TaltanorMessageContainer ValidateCash(SmartProduct smartProduct)
        {
            TaltanorMessageContainer container = new TaltanorMessageContainer(Name);
            var networkInterface = smartProduct as NetworkInterface;
            if (networkInterface == null)
            {
                container.Add(MessageType.ERROR, smartProduct.GetTechnicalDescription(), Ausgabetexte.WrongSmartProductType.Replace("{0}", smartProduct.GetTechnicalDescription()).Replace("{1}", nameof(NetworkInterface)));
                return container;
            }

            CashCtl casheCtl = GetDataLoader().GetCasheCtl();
            // An IP of 0 is not validated, so an empty address passes this check.
            if (networkInterface.Ip != 0L && !Util.IsValidIp(networkInterface.Ip, false))
            {
                container.Add(MessageType.ERROR, smartProduct.GetTechnicalDescription(), Ausgabetexte.InvalidThing.Replace("{0}", Ausgabetexte.IpAdresse));
            }

            int usageQuantity = 0;

            foreach (var cash in casheCtl.GetReservoir().GetSmartProducts(smartProduct.ModuleNr))
            {
                // Cash entries without an interface, or using this same interface, do not count as
                // clashes.
                if (cash.NetworkInterface == null || cash.NetworkInterface.Id == networkInterface.Id )
                    continue;

                // Cash entries using the TABLE_CHECK protocol may share the port without being
                // counted.
                if (cash.NetworkInterface.Port == networkInterface.Port && cash.Protocol != CashEntryProtocolEnum.TABLE_CHECK)
                {
                    usageQuantity++;
                }
            }

            // One clash is enough: the error is added once, however many entries share the port.
            if (usageQuantity >= 1)
            {
                container.Add(MessageType.ERROR, smartProduct.GetTechnicalDescription(), Ausgabetexte.Port + " " + Ausgabetexte.AlreadyUsed);
            }

            // Findings from the one-argument Validate are appended after the cash-specific
            // messages.
            container.Messages.AddRange(Validate(smartProduct).Messages);

            return container;
        }


        internal void ValidatePrinter(SmartProduct smartProduct, TaltanorMessageContainer taltanorMessageContainer)
        {
            var networkInterface = smartProduct as NetworkInterface;
            if (networkInterface == null)
            {
                taltanorMessageContainer.Add(MessageType.ERROR, smartProduct.GetTechnicalDescription(), Ausgabetexte.WrongSmartProductType.Replace("{0}", smartProduct.GetTechnicalDescription()).Replace("{1}", nameof(NetworkInterface)));
                return;
            }

            if (networkInterface.Ip != 0L && !Util.IsValidIp(networkInterface.Ip, false))
            {
                taltanorMessageContainer.Add(MessageType.ERROR, smartProduct.GetTechnicalDescription(), Ausgabetexte.InvalidThing.Replace("{0}", Ausgabetexte.IpAdresse));
            }

            int usageQuantity = 0;

            foreach (var printer in GetDataLoader().GetPrinterCtl().GetReservoir().GetSmartProducts(networkInterface.ModuleNr))
            {
                // Only printers on a network interface other than this one can clash by port.
                if (printer.Interface.IsNetwork && printer.Interface.Network.Id != networkInterface.Id)
                {
                    if (printer.Interface.Network.Port == networkInterface.Port)
                    {
                        usageQuantity++;
                    }
                }
            }

            if (usageQuantity >= 1)
            {
                taltanorMessageContainer.Add(MessageType.ERROR, smartProduct.GetTechnicalDescription(), Ausgabetexte.Port + " " + Ausgabetexte.AlreadyUsed);
            }

            // The port-range check runs last and writes into the same container.
            Validate(smartProduct, taltanorMessageContainer);
        }


        internal override void Validate(SmartProduct smartProduct, TaltanorMessageContainer taltanorMessageContainer)
        {
            var networkInterface = smartProduct as NetworkInterface;

            // Ports outside 1 to 65535 are errors, and ports of 49152 or above only warn. Example:
            // 0 gives an error, 50000 a warning and 8080 nothing.
            if (networkInterface.Port < 1 || networkInterface.Port > 65535)
            {
                taltanorMessageContainer.Add(MessageType.ERROR, smartProduct.GetTechnicalDescription(), Ausgabetexte.Port + " " + networkInterface.Port + " " + Ausgabetexte.InvalidThing.Replace("{0}", Ausgabetexte.Interface) + " " + Ausgabetexte.ValidPortArea.Replace("{0}", "1024").Replace("{1}", "49151"));
            }
            else if (networkInterface.Port >= 49152)
            {
                taltanorMessageContainer.Add(MessageType.WARNING, smartProduct.GetTechnicalDescription(), Ausgabetexte.ValidPortArea.Replace("{0}", "1024").Replace("{1}", "49151"));
            }
        }
    }
}

/*
 * Validates the printers of a module. Each printer is type-checked and its network interface, if
 * it has one, goes to NetworkInterfaceValidator. A serial printer on COM1 is reported when the
 * scanner control says COM1 is already used on that module. All messages go into one container
 * created for each module.
 */
using ObsaTra.Model.Data;
using System;
using System.Collections.Generic;

namespace ObsaTra.Model.Validater
{
    internal class PrinterValidator : TaltanorValidator
    {
        internal override TaltanorMessageContainer Validate(short moduleNr)
        {
            var taltanorMessageContainer = new TaltanorMessageContainer(Name);

            foreach (Printer printer in GetDataLoader().GetPrinterCtl().GetReservoir().GetSmartProducts(moduleNr))
            {
                Validate(printer, taltanorMessageContainer);
            }

            return taltanorMessageContainer;
        }

        /// <summary>
        /// A product that is not a Printer gets only the wrong type error.
        /// </summary>
        internal override void Validate(SmartProduct smartProduct, TaltanorMessageContainer taltanorMessageContainer)
        {
            Printer cloneDrinkArticle = smartProduct as Printer;

            if (cloneDrinkArticle == null)
            {
                taltanorMessageContainer.Add(MessageType.ERROR, smartProduct.GetTechnicalDescription(), Ausgabetexte.WrongSmartProductType.Replace("{0}", smartProduct.GetTechnicalDescription()).Replace("{1}","Printer"), "");
                return;
            }

            // One NetworkInterfaceValidator serves both network steps. The general checks come
            // back as a separate container whose messages are copied in, while ValidatePrinter
            // writes straight into this container.
            NetworkInterfaceValidator networkInterfaceValidator = new NetworkInterfaceValidator();
            if (cloneDrinkArticle.Interface.IsNetwork)
            {
                taltanorMessageContainer.Messages.AddRange(networkInterfaceValidator.Validate(cloneDrinkArticle.Interface.Network).Messages);
            }
            // The conflict is checked against the scanner control, the mirror of ScannerValidator,
            // which checks COM1 against the printer control.
            if (cloneDrinkArticle.Interface.IsSerial && cloneDrinkArticle.Interface.Serial.GetSerialInterfacePortEnum() == SerialInterfacePortEnum.COM1
                && GetDataLoader().GetScannerCtl().Com1IsUsed(cloneDrinkArticle.ModuleNr))
            {
                taltanorMessageContainer.Add(MessageType.ERROR, smartProduct.GetTechnicalDescription(), "COM 1 " + Ausgabetexte.AlreadyUsed, "");
            }
            if (cloneDrinkArticle.Interface.IsNetwork)
            {
                networkInterfaceValidator.ValidatePrinter(cloneDrinkArticle.Interface.Network, taltanorMessageContainer);
            }
        }
    }
}

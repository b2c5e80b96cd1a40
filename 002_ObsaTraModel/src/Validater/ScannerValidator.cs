/*
 * Validates the scanners of a module: COM1 conflicts with printers, the PIN length for types that
 * support it and, for button input scanners, the key node number, its CAN node and its key. The
 * CAN node and key controls are fetched once, when the validator is constructed, and reused for
 * every scanner.
 */
using ObsaTra.Model.Components;
using ObsaTra.Model.Data;
using ObsaTra.Model.DataCtl;
using ObsaTra.Model.Mux;
using System;

namespace ObsaTra.Model.Validater
{
    internal class ScannerValidator : TaltanorValidator
    {
        private readonly CanNodeCtl canNodeCtl = DataManager.DataLoaderFactory.Instance.GetDataLoader().GetCanNodeCtl();
        private readonly KeyCtl keyCtl = DataManager.DataLoaderFactory.Instance.GetDataLoader().GetKeyCtl(null);
        internal override TaltanorMessageContainer Validate(short moduleNr)
        {
            var taltanorMessageContainer = new TaltanorMessageContainer(Name);

            foreach (Scanner scanner in GetDataLoader().GetScannerCtl().GetReservoir().GetSmartProducts(moduleNr))
            {
                Validate(scanner, taltanorMessageContainer);
            }

            return taltanorMessageContainer;
        }

        internal override void Validate(SmartProduct smartProduct, TaltanorMessageContainer taltanorMessageContainer)
        {
            Scanner cloneScanner = smartProduct as Scanner;

            if (cloneScanner == null)
            {
                taltanorMessageContainer.Add(MessageType.ERROR, smartProduct.GetTechnicalDescription(), Ausgabetexte.WrongSmartProductType.Replace("{0}", smartProduct.GetTechnicalDescription()).Replace("{1}","Scanner"), "");
                return;
            }

            // A serial scanner on COM1 is reported when the printer control says COM1 is already
            // used on the same module.
            if (cloneScanner.Interface.IsSerial && cloneScanner.Interface.Serial.GetSerialInterfacePortEnum() == SerialInterfacePortEnum.COM1
                && GetDataLoader().GetPrinterCtl().Com1IsUsed(cloneScanner.ModuleNr))
            {
                taltanorMessageContainer.Add(MessageType.ERROR, smartProduct.GetTechnicalDescription(), "COM 1 " + Ausgabetexte.AlreadyUsed, "");
            }
            // A PIN length of 0 skips the range test. Any other value must lie within 4 to 25, so
            // 3 or 26 is reported.
            if (MuxScanner.SupportParameterPinLength(cloneScanner.Type) && cloneScanner.GetPinLength() != 0)
            {
                if (cloneScanner.GetPinLength() < 4 || cloneScanner.GetPinLength() > 25)
                {
                    taltanorMessageContainer.Add(MessageType.ERROR, smartProduct.GetTechnicalDescription(), Ausgabetexte.PinLength + " " + Ausgabetexte.ShouldBeZeroOrBetween.Replace("{0}", ((short)4).ToString()).Replace("{1}", ((short)25).ToString()), "");
                }
            }
            // The button input checks stop at the first failure: a key node number that cannot be
            // parsed, or a bus with no CAN node on the module, ends validation. A missing key is
            // only a warning.
            if (cloneScanner.Type == ScannerTypeEnum.BUTTON_INPUT)
            {
                if (!MuxScanner.TryParseKeyNodeNr(cloneScanner, out int busId, out int keyNumber))
                {
                    taltanorMessageContainer.Add(MessageType.ERROR, smartProduct.GetTechnicalDescription(), Ausgabetexte.Keynumber + " muss das Format 99.99 haben!", "");
                    return;
                }
                if (canNodeCtl.GetCanNodeByBus(cloneScanner.ModuleNr, busId) == null)
                {
                    taltanorMessageContainer.Add(MessageType.ERROR, smartProduct.GetTechnicalDescription(), "BusId:" + busId.ToString() + " " 
                        + Ausgabetexte.MissingThing_i.Replace("{0}", Ausgabetexte.CanNode), "");
                    return;
                }
                if (!DoesKeyExists(cloneScanner))
                {
                    taltanorMessageContainer.Add(MessageType.WARNING, smartProduct.GetTechnicalDescription(),  Ausgabetexte.MissingThing_i.Replace("{0}", Ausgabetexte.ProductKey), "");
                }
            }
        }
        /// <summary>
        /// Parses the bus id and key number from the scanner again and looks the key up on the
        /// scanner's module; a value that cannot be parsed counts as no key.
        /// </summary>
        internal bool DoesKeyExists(Scanner cloneScanner)
        {
            if (!MuxScanner.TryParseKeyNodeNr(cloneScanner, out int busId, out int keyNumber))
            {
                return false;
            }

            return keyCtl.GetKey(cloneScanner.ModuleNr, busId, keyNumber) != null;
        }
    }
}

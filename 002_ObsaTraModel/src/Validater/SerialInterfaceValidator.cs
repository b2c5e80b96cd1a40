/*
 * Checks that each serial interface's base type fits the port it is bound to. The module-wide
 * Validate runs the per-product check on every serial interface of the module held by the
 * controller's reservoir. The per-product check maps groups of ports to the base types allowed on
 * them and adds one error per mismatch, naming the base type and the port. Ports not listed in any
 * case always give an error. GetPrefixSerialMessage supplies the product description as a leading
 * label only when PrintKey is set.
 */
using System;

namespace ObsaTra.Model.Validater
{
    internal class SerialInterfaceValidator : TaltanorValidator
    {
        internal override TaltanorMessageContainer Validate(short moduleNr)
        {
            var taltanorMessageContainer = new TaltanorMessageContainer(Name);
            foreach (Data.SerialInterface item in GetDataLoader().GetSerialInterfaceCtl().GetReservoir().GetSmartProducts(moduleNr))
            {
                Validate(item, taltanorMessageContainer);
            }
            return taltanorMessageContainer;
        }

        internal override void Validate(SmartProduct smartProduct, TaltanorMessageContainer taltanorMessageContainer)
        {
            if (!(smartProduct is Data.SerialInterface serialInterface))
            {
                taltanorMessageContainer.Add(MessageType.ERROR, smartProduct.GetTechnicalDescription(), Ausgabetexte.WrongSmartProductType.Replace("{0}", smartProduct.GetTechnicalDescription()).Replace("{1}", nameof(Data.SerialInterface)));
                return;
            }
            var interfaceBaseType = serialInterface.InterfaceBaseType;
            var serialPort = serialInterface.GetSerialInterfacePortEnum();

            // NONE needs base type NONE; COM0, COM1, COM2, COM4 and COM5 need SERIAL_ONBOARD; USB0
            // to USB15 need SERIAL_CAN_DEVICE or SERIAL_CAN_SCANNER; SAS0 to SAS7 need
            // CAN_DEVICE_AP. For example, USB3 with SERIAL_ONBOARD fails, and the message has
            // SERIAL_ONBOARD in place of {0} and USB3 in place of {1}.
            switch (serialPort)
            {
                case SerialInterfacePortEnum.NONE:
                    {
                        if (interfaceBaseType != InterfaceBaseTypeEnum.NONE)
                        {
                            // In the NONE and COM groups the prefix is passed to Add as its own
                            // argument, while the USB, SAS and default branches join it in front
                            // of the message text.
                            taltanorMessageContainer.Add(MessageType.ERROR, GetPrefixSerialMessage(smartProduct), Ausgabetexte.NoValidThingForThing
                                .Replace("{0}", interfaceBaseType.ToString())
                                .Replace("{1}", serialPort.ToString()));
                        }
                    }
                    break;
                case SerialInterfacePortEnum.COM0:
                case SerialInterfacePortEnum.COM1:
                case SerialInterfacePortEnum.COM2:
                case SerialInterfacePortEnum.COM4:
                case SerialInterfacePortEnum.COM5:
                    {
                        if (interfaceBaseType != InterfaceBaseTypeEnum.SERIAL_ONBOARD)
                        {
                            taltanorMessageContainer.Add(MessageType.ERROR, GetPrefixSerialMessage(smartProduct), Ausgabetexte.NoValidThingForThing
                                .Replace("{0}", interfaceBaseType.ToString())
                                .Replace("{1}", serialPort.ToString()));
                        }
                    }
                    break;

                case SerialInterfacePortEnum.USB0:
                case SerialInterfacePortEnum.USB1:
                case SerialInterfacePortEnum.USB2:
                case SerialInterfacePortEnum.USB3:
                case SerialInterfacePortEnum.USB4:
                case SerialInterfacePortEnum.USB5:
                case SerialInterfacePortEnum.USB6:
                case SerialInterfacePortEnum.USB7:
                case SerialInterfacePortEnum.USB8:
                case SerialInterfacePortEnum.USB9:
                case SerialInterfacePortEnum.USB10:
                case SerialInterfacePortEnum.USB11:
                case SerialInterfacePortEnum.USB12:
                case SerialInterfacePortEnum.USB13:
                case SerialInterfacePortEnum.USB14:
                case SerialInterfacePortEnum.USB15:
                    {
                        if (interfaceBaseType != InterfaceBaseTypeEnum.SERIAL_CAN_DEVICE && interfaceBaseType != InterfaceBaseTypeEnum.SERIAL_CAN_SCANNER)
                        {
                            taltanorMessageContainer.Add(MessageType.ERROR, GetPrefixSerialMessage(smartProduct) + Ausgabetexte.NoValidThingForThing
                                .Replace("{0}", interfaceBaseType.ToString())
                                .Replace("{1}", serialPort.ToString()));
                        }
                    }
                    break;
                case SerialInterfacePortEnum.SAS0:
                case SerialInterfacePortEnum.SAS1:
                case SerialInterfacePortEnum.SAS2:
                case SerialInterfacePortEnum.SAS3:
                case SerialInterfacePortEnum.SAS4:
                case SerialInterfacePortEnum.SAS5:
                case SerialInterfacePortEnum.SAS6:
                case SerialInterfacePortEnum.SAS7:
                    {
                        if (interfaceBaseType != InterfaceBaseTypeEnum.CAN_DEVICE_AP)
                        {
                            taltanorMessageContainer.Add(MessageType.ERROR, GetPrefixSerialMessage(smartProduct) + Ausgabetexte.NoValidThingForThing
                                .Replace("{0}", interfaceBaseType.ToString())
                                .Replace("{1}", serialPort.ToString()));
                        }
                    }
                    break;
                // The default branch has no allowed base type, so any port reaching it is reported
                // whatever its base type.
                default:
                    taltanorMessageContainer.Add(MessageType.ERROR, GetPrefixSerialMessage(smartProduct) + Ausgabetexte.NoValidThingForThing
                        .Replace("{0}", interfaceBaseType.ToString())
                        .Replace("{1}", serialPort.ToString()));
                    break;
            }
        }

        /// <summary>
        /// Returns the technical description followed by a space when PrintKey is true, and
        /// otherwise an empty string, so with PrintKey false the text carries no product label.
        /// PrintKey is true by default from the base constructor.
        /// </summary>
        internal string GetPrefixSerialMessage(SmartProduct smartProduct)
        {
            if (PrintKey)
                return smartProduct.GetTechnicalDescription() + " ";
            return "";
        }
    }
}

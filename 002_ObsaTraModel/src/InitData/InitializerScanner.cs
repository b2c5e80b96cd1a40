/*
 * Sets up scanners. FirstInit resets the parameters and picks a description by scanner type; the
 * manual-input type also gets a PIN length of 5. ForecastSerialInterface chooses the connection by
 * type. USB HID scanners get a USB interface with no parameters. Manual and button input get no
 * interface. Any other type gets the module's onboard serial port 1 at 115200 baud, unless that
 * port is already used in the module.
 */
using ObsaTra.Model.Data;
using ObsaTra.Model.DataCtl;
using ObsaTra.DataManager;

namespace ObsaTra.Model.InitData
{
    /// <summary>
    /// Liefert für gefordertes Produkt einen initialisierten Wert: Wird für den neu gebildeten Stamm angewendet.
    /// </summary>
    internal class InitializerScanner : InitializerSmartProduct
    {
        internal override Type TargetType => typeof(Scanner);

        private SerialInterfaceCtl SerialInterfaceCtl => DataLoaderFactory.Instance.GetDataLoader().GetSerialInterfaceCtl();
        private ScannerCtl ScannerCtl => DataLoaderFactory.Instance.GetDataLoader().GetScannerCtl();

        /// <inheritdoc/>
        internal override void FirstInit(SmartProduct smartProduct)
        {
            Scanner firstScanner = smartProduct as Scanner;
            // PinLength is assigned further down, after this call, so the value 5 is set once the
            // parameters have been reset.
            firstScanner.SetParameters(string.Empty);
            if (firstScanner.Type == ScannerTypeEnum.MANUAL_INPUT)
            {
                // wer soll sonst SetParameters() mit der Pin-Länge verwenden
                firstScanner.Description = "Codeeingabe";
                firstScanner.ScannerParameter.PinLength = 5;
            }
            else
            {
                firstScanner.Description = "Scanner";
            }
        }

        internal void ForecastSerialInterface(Scanner scanner)
        {
            if (scanner.Type == ScannerTypeEnum.USB_HID)
            {
                scanner.SetInterface(DeviceInterface.WithoutParameters(InterfaceBaseTypeEnum.USB));
            }
            else if (scanner.Type == ScannerTypeEnum.MANUAL_INPUT || scanner.Type == ScannerTypeEnum.BUTTON_INPUT)
            {
                scanner.SetInterface(DeviceInterface.None());
            }
            else
            {
                // Onboard ist noch nicht benutzt, das wäre Com1 --> Gleicher Anschluss wie die Scheinprüfung
                if (ScannerCtl.Com1IsUsed(scanner.ModuleNr))
                {
                    // When Com1 is already taken in this module, the scanner gets no interface and
                    // does not share the port.
                    scanner.SetInterface(DeviceInterface.None());
                }
                else
                {
                    // Takes the existing onboard serial interface 1 of the module or creates it,
                    // then sets its baud rate to 115200 before the scanner is attached to it.
                    SerialInterface serialInterface = SerialInterfaceCtl.GetOrCreateDefault(scanner.ModuleNr, InterfaceBaseTypeEnum.SERIAL_ONBOARD, 1);
                    serialInterface.Baud = 115200;
                    scanner.SetInterface(DeviceInterface.ForSerial(serialInterface));
                }

            }
        }
    }
}

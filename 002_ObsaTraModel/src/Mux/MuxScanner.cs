/*
 * Scanner capability rules keyed on scanner type, interface base type and serial port. The
 * SupportParameter checks that take a scanner type throw NotSupportedException for an unlisted
 * type, while the interface-based checks fall back to false. Button-input scanners carry a key
 * node number "busId.seq" in their prefix parameter, which TryParseKeyNodeNr splits into two
 * integers. Ports are mapped to interface base types, and IsPortAllowed combines scanner type,
 * MuxInterface's range check and a few per-type exclusions to accept or reject a port.
 */
using System;
using System.Text.RegularExpressions;
using ObsaTra.Model;
using ObsaTra.Model.Data;

namespace ObsaTra.Model.Mux
{
    static class MuxScanner
    {
        /// <summary>
        /// Anchored pattern: exactly two runs of decimal digits around one dot, nothing before or
        /// after, so "3.12" matches while "3.12 ", "3." and "-1.2" do not; group 1 is the bus id,
        /// group 2 the sequence.
        /// </summary>
        private static readonly Regex KeyNodeNrPattern = new Regex(@"^(\d+)\.(\d+)$");

        internal static bool SupportParameterPinLength(ScannerTypeEnum type)
        {
            switch (type)
            {
                case ScannerTypeEnum.MANUAL_INPUT:
                    return true;

                case ScannerTypeEnum.BARCODE:
                case ScannerTypeEnum.DUALI_ABCM6:
                case ScannerTypeEnum.BUTTON_INPUT:
                    return false;

                default:
                    // An unlisted type throws rather than returning false, so a new scanner type
                    // fails at its first call here instead of silently hiding the field.
                    throw new NotSupportedException(type.ToString());
            }
        }

        internal static bool SupportParameterPrefix(InterfaceBaseTypeEnum interfaceBaseType)
        {
            switch (interfaceBaseType)
            {
                case InterfaceBaseTypeEnum.USB:
                case InterfaceBaseTypeEnum.HTTP:
                    return true;

                case InterfaceBaseTypeEnum.NONE:
                case InterfaceBaseTypeEnum.SERIAL_ONBOARD:
                case InterfaceBaseTypeEnum.SERIAL_CAN_SCANNER:
                    return false;

                // Unlike the type-based checks, an unlisted interface type gets false and no
                // exception.
                default:
                    return false;
            }
        }

        internal static bool SupportParameterPrefixKey(ScannerTypeEnum type)
        {
            switch (type)
            {
                case ScannerTypeEnum.MANUAL_INPUT:
                case ScannerTypeEnum.BARCODE:
                case ScannerTypeEnum.DUALI_ABCM6:
                    return false;

                case ScannerTypeEnum.BUTTON_INPUT:
                    return true;

                default:
                    throw new NotSupportedException(type.ToString());
            }
        }

        internal static bool SupportParameterCutPrefix(InterfaceBaseTypeEnum interfaceBaseType)
        {
            // The cut-prefix option follows the prefix option exactly, so it is offered for USB
            // and HTTP only.
            return SupportParameterPrefix(interfaceBaseType);
        }

        internal static bool SupportParameterProductPreselection(ScannerTypeEnum type)
        {
            switch (type)
            {
                case ScannerTypeEnum.MANUAL_INPUT:
                    return true;

                case ScannerTypeEnum.BARCODE:
                case ScannerTypeEnum.DUALI_ABCM6:
                case ScannerTypeEnum.BUTTON_INPUT:
                    return false;

                default:
                    throw new NotSupportedException(type.ToString());
            }
        }

        /**
         * <summary>
         * Effektiver ProductPreselection-Zustand: nur die Handeingabe-Scanner kennen das Flag,
         * bei allen anderen Typen ist er immer aus.
         * </summary>
         */
        internal static bool HasProductPreselection(ScannerTypeEnum type, bool productPreselectionEnabled)
        {
            // For any type but MANUAL_INPUT the stored flag is ignored, e.g. BARCODE with
            // productPreselectionEnabled true yields false; an unlisted type throws from the
            // support check before the flag is read.
            return SupportParameterProductPreselection(type) && productPreselectionEnabled;
        }

        /**
         * <summary>
         * Feldname des Prefix-Feldes im Scanner-Detailformular. Button-Input-Scanner übergeben
         * ihre node.nr über das Prefix-Feld - daher die abweichende Bezeichnung.
         * </summary>
         */
        internal static string GetPrefixLabel(ScannerTypeEnum type)
        {
            return type == ScannerTypeEnum.BUTTON_INPUT ? "Key node.nr" : Ausgabetexte.Prefix;
        }

        /**
         * <summary>
         * Zerlegt eine Key-nr "busId.seq" in seine Bestandteile. False bei leerer oder fehlerhafter Notation.
         * </summary>
         */
        internal static bool TryParseKeyNodeNr(string keyNodeNr, out int busId, out int sequenceNumber)
        {
            // Zeroed first so the early false returns leave both outputs at 0.
            busId = 0;
            sequenceNumber = 0;

            if (String.IsNullOrEmpty(keyNodeNr))
            {
                return false;
            }

            var match = KeyNodeNrPattern.Match(keyNodeNr);
            if (!match.Success)
            {
                return false;
            }

            // Digit-only groups can still fail when they overflow Int32, e.g. "1.99999999999"
            // matches the pattern but returns false, and busId then keeps the first value 1;
            // "2.17" gives busId 2 and sequenceNumber 17.
            return Int32.TryParse(match.Groups[1].Value, out busId) && Int32.TryParse(match.Groups[2].Value, out sequenceNumber);
        }

        /**
         * <summary>
         * Liest Bus-ID und Sequenznummer aus einem Button-Input-Scanner. False bei jedem anderen Scanner-Typ
         * oder bei nicht definierter node.nr.
         * </summary>
         */
        internal static bool TryParseKeyNodeNr(Scanner scanner, out int busId, out int sequenceNumber)
        {
            busId = 0;
            sequenceNumber = 0;

            // Only a BUTTON_INPUT scanner with parameters is parsed; any other type returns false
            // even if its prefix looks like "1.2".
            if (scanner == null || scanner.Type != ScannerTypeEnum.BUTTON_INPUT || scanner.ScannerParameter == null)
            {
                return false;
            }

            return TryParseKeyNodeNr(scanner.ScannerParameter.Prefix, out busId, out sequenceNumber);
        }

        internal static bool IsBarcode(ScannerTypeEnum type)
        {
            return type == ScannerTypeEnum.BARCODE;
        }

        internal static bool IsSerial(InterfaceBaseTypeEnum interfaceBaseType)
        {
            // Every value not listed as NONE, USB or HTTP counts as serial, since the default
            // branch shares the true result.
            switch (interfaceBaseType)
            {
                case InterfaceBaseTypeEnum.NONE:
                case InterfaceBaseTypeEnum.USB:
                case InterfaceBaseTypeEnum.HTTP:
                    return false;

                case InterfaceBaseTypeEnum.SERIAL_ONBOARD:
                case InterfaceBaseTypeEnum.SERIAL_CAN_SCANNER:
                default:
                    return true;
            }
        }

        /// <summary>
        /// Ports map by group: COM1, COM2, COM4 and COM5 are onboard serial, COM10 to COM25 and all
        /// TAP_DISPLAY ports are SERIAL_CAN_SCANNER. Unlike MuxPrinter's version this one also maps
        /// USB and HTTP and logs unknown ports.
        /// </summary>
        internal static InterfaceBaseTypeEnum GetSerialInterfaceBaseType(SerialInterfacePortEnum serialInterfaceEnum)
        {
            switch (serialInterfaceEnum)
            {
                case SerialInterfacePortEnum.NONE:
                    return InterfaceBaseTypeEnum.NONE;

                case SerialInterfacePortEnum.USB:
                    return InterfaceBaseTypeEnum.USB;

                case SerialInterfacePortEnum.HTTP:
                    return InterfaceBaseTypeEnum.HTTP;

                case SerialInterfacePortEnum.COM1:
                case SerialInterfacePortEnum.COM2:
                case SerialInterfacePortEnum.COM4:
                case SerialInterfacePortEnum.COM5:
                    return InterfaceBaseTypeEnum.SERIAL_ONBOARD;

                case SerialInterfacePortEnum.COM10:
                case SerialInterfacePortEnum.COM11:
                case SerialInterfacePortEnum.COM12:
                case SerialInterfacePortEnum.COM13:
                case SerialInterfacePortEnum.COM14:
                case SerialInterfacePortEnum.COM15:
                case SerialInterfacePortEnum.COM16:
                case SerialInterfacePortEnum.COM17:
                case SerialInterfacePortEnum.COM18:
                case SerialInterfacePortEnum.COM19:
                case SerialInterfacePortEnum.COM20:
                case SerialInterfacePortEnum.COM21:
                case SerialInterfacePortEnum.COM22:
                case SerialInterfacePortEnum.COM23:
                case SerialInterfacePortEnum.COM24:
                case SerialInterfacePortEnum.COM25:
                    return InterfaceBaseTypeEnum.SERIAL_CAN_SCANNER;

                case SerialInterfacePortEnum.TAP_DISPLAY_1:
                case SerialInterfacePortEnum.TAP_DISPLAY_2:
                case SerialInterfacePortEnum.TAP_DISPLAY_3:
                case SerialInterfacePortEnum.TAP_DISPLAY_4:
                case SerialInterfacePortEnum.TAP_DISPLAY_5:
                case SerialInterfacePortEnum.TAP_DISPLAY_6:
                case SerialInterfacePortEnum.TAP_DISPLAY_7:
                case SerialInterfacePortEnum.TAP_DISPLAY_8:
                    return InterfaceBaseTypeEnum.SERIAL_CAN_SCANNER;

                // COM0 and any unlisted port write an error log entry and return NONE, so callers
                // get NONE rather than an exception.
                case SerialInterfacePortEnum.COM0:
                default:
                    LogWriter.Instance.Log(MessageType.ERROR, "MuxScanner: Für " + serialInterfaceEnum + " kann kein InterfaceBaseType ermittelt werden!");
                    return InterfaceBaseTypeEnum.NONE;
            }
        }

        /**
         * <summary>
         * Liefert true, wenn der gewählte Anschluss für den gegebenen Scanner-Typ erlaubt ist.
         * Manual- und Button-Input-Scanner haben ausschließlich den NONE-Anschluss, Duali-ABCM6 schließt
         * TAP_DISPLAY_2 und TAP_DISPLAY_3 aus, USB und HTTP sind nur für Barcode-Scanner erlaubt.
         * </summary>
         */
        internal static bool IsPortAllowed(ScannerTypeEnum scannerType, SerialInterfacePortEnum port)
        {
            // Manual and button input accept only NONE and return before any range check.
            if (scannerType == ScannerTypeEnum.MANUAL_INPUT || scannerType == ScannerTypeEnum.BUTTON_INPUT)
            {
                return port == SerialInterfacePortEnum.NONE;
            }

            // Only ports that MuxInterface treats as serial must lie in the scanner range; a
            // serial port outside it is rejected for every remaining scanner type.
            if (MuxInterface.IsSerialPort(port) && !MuxInterface.IsPortInRange(InterfaceBaseUserTypeEnum.SCANNER, port))
            {
                return false;
            }

            if (scannerType == ScannerTypeEnum.DUALI_ABCM6)
            {
                if (port == SerialInterfacePortEnum.TAP_DISPLAY_2 || port == SerialInterfacePortEnum.TAP_DISPLAY_3)
                {
                    return false;
                }
            }

            // Every type but BARCODE is refused USB and HTTP, so DUALI_ABCM6 on USB ends as false.
            if (scannerType != ScannerTypeEnum.BARCODE)
            {
                if (port == SerialInterfacePortEnum.USB || port == SerialInterfacePortEnum.HTTP)
                {
                    return false;
                }
            }

            // A port that passed every rule is allowed, e.g. BARCODE on COM12 when COM12 lies in
            // the scanner range.
            return true;
        }
    }
}

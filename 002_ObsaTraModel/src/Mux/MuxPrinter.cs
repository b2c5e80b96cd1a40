/*
 * Printer interface defaults: the printer's fixed serial port comes from MuxInterface, TCP gets a
 * default port number, and the interface base types offered depend on whether a different printer
 * is already the connected one.
 */
using System.Collections.Generic;
using ObsaTra.Model.Data;

namespace ObsaTra.Model.Mux
{
    static class MuxPrinter
    {
        internal static SerialInterfacePortEnum DefaultSerialPort
        {
            get { return MuxInterface.GetFixedSerialPort(InterfaceBaseUserTypeEnum.PRINTER); }
        }

        internal static int? GetDefaultPort(NetworkProtocolEnum networkProtocol)
        {
            switch (networkProtocol)
            {
                case NetworkProtocolEnum.TCP:
                    // Only TCP gets 9100; UDP and every other protocol get null, so no default
                    // port is proposed.
                    return 9100;

                case NetworkProtocolEnum.UDP:
                default:
                    return null;
            }
        }

        internal static InterfaceBaseTypeEnum GetSerialInterfaceBaseType(SerialInterfacePortEnum serialInterfaceEnum)
        {
            // Only COM1, COM2, COM4 and COM5 count as onboard serial; every other port value
            // except NONE falls to SERIAL_CAN_SCANNER.
            switch (serialInterfaceEnum)
            {
                case SerialInterfacePortEnum.NONE:
                    return InterfaceBaseTypeEnum.NONE;

                case SerialInterfacePortEnum.COM1:
                case SerialInterfacePortEnum.COM2:
                case SerialInterfacePortEnum.COM4:
                case SerialInterfacePortEnum.COM5:
                    return InterfaceBaseTypeEnum.SERIAL_ONBOARD;

                default:
                    return InterfaceBaseTypeEnum.SERIAL_CAN_SCANNER;
            }
        }

        internal static List<InterfaceBaseTypeEnum> GetValidInterfaceBaseTypes(Printer printer, Printer connectedPrinter)
        {
            // With no connected printer, or when the connected printer has this printer's Id, the
            // full choice is offered; any other printer is limited to NONE, so a second printer
            // cannot pick a real interface while one is connected.
            if (connectedPrinter == null || connectedPrinter.Id == printer.Id)
            {
                return new List<InterfaceBaseTypeEnum>
                {
                    InterfaceBaseTypeEnum.NONE,
                    InterfaceBaseTypeEnum.SERIAL_ONBOARD,
                    InterfaceBaseTypeEnum.NETWORK,
                    InterfaceBaseTypeEnum.USB
                };
            }

            return new List<InterfaceBaseTypeEnum> { InterfaceBaseTypeEnum.NONE };
        }
    }
}

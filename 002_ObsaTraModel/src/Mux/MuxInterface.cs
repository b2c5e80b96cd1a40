/*
 * Classifies interface types and serial port enum values, and converts port numbers between the
 * enum and their stored form. The type predicates choose which port family applies. IsPortInRange
 * checks a port against a user role, and GetFixedSerialPort returns the single port for the two
 * roles that have one. ToDbPort strips the CAN offset before storing, ToPortEnum adds it back for
 * every type except onboard serial, and GetCanBus subtracts it again to get the bus number.
 */
using System;

namespace ObsaTra.Model.Mux
{
    /// <summary>
    /// Pure helpers for interface/port logic.
    /// </summary>
    internal static class MuxInterface
    {
        /// <summary>
        /// Stored CAN port numbers lie below this offset. ToPortEnum adds it for non-onboard types,
        /// and ToDbPort and GetCanBus take it off.
        /// </summary>
        internal const int CanPortOffset = 100;

        internal static bool UsesSerialInterface(InterfaceBaseTypeEnum type)
        {
            // Besides onboard serial, the two serial CAN types and CAN_DEVICE_AP count as serial.
            // Only NETWORK counts as network, so any other type is false for both.
            return type == InterfaceBaseTypeEnum.SERIAL_ONBOARD
                || type == InterfaceBaseTypeEnum.SERIAL_CAN_DEVICE
                || type == InterfaceBaseTypeEnum.SERIAL_CAN_SCANNER
                || type == InterfaceBaseTypeEnum.CAN_DEVICE_AP;
        }

        internal static bool UsesNetworkInterface(InterfaceBaseTypeEnum type)
        {
            return type == InterfaceBaseTypeEnum.NETWORK;
        }

        internal static bool IsPortInRange(InterfaceBaseUserTypeEnum user, SerialInterfacePortEnum port)
        {
            // NONE gives false, but a user value without a case throws NotSupportedException.
            switch (user)
            {
                case InterfaceBaseUserTypeEnum.CASH:
                    return port == SerialInterfacePortEnum.COM0;
                case InterfaceBaseUserTypeEnum.PRINTER:
                    return port == SerialInterfacePortEnum.COM1;
                case InterfaceBaseUserTypeEnum.SCANNER:
                    return port == SerialInterfacePortEnum.COM1 || IsTapDisplayPort(port);
                case InterfaceBaseUserTypeEnum.DEVICE:
                    return port == SerialInterfacePortEnum.COM2
                        || port == SerialInterfacePortEnum.COM4
                        || port == SerialInterfacePortEnum.COM5
                        || IsTapDisplayPort(port)
                        || IsDeviceApPort(port);
                case InterfaceBaseUserTypeEnum.NONE:
                    return false;
                default:
                    throw new NotSupportedException(user.ToString());
            }
        }

        internal static SerialInterfacePortEnum GetFixedSerialPort(InterfaceBaseUserTypeEnum user)
        {
            switch (user)
            {
                case InterfaceBaseUserTypeEnum.CASH:
                    return SerialInterfacePortEnum.COM0;
                case InterfaceBaseUserTypeEnum.PRINTER:
                    return SerialInterfacePortEnum.COM1;
                // Only CASH and PRINTER have a fixed port, matching their single allowed port in
                // IsPortInRange; every other user throws.
                default:
                    throw new NotSupportedException(user.ToString());
            }
        }

        internal static bool IsSerialPort(SerialInterfacePortEnum port)
        {
            // Every value except NONE, USB and HTTP counts, including the display, DA and CAN
            // ranges.
            return port != SerialInterfacePortEnum.NONE
                && port != SerialInterfacePortEnum.USB
                && port != SerialInterfacePortEnum.HTTP;
        }

        internal static bool IsTapDisplayPort(SerialInterfacePortEnum port)
        {
            return port >= SerialInterfacePortEnum.D0 && port <= SerialInterfacePortEnum.D61;
        }

        internal static bool IsDeviceApPort(SerialInterfacePortEnum port)
        {
            return port >= SerialInterfacePortEnum.DA0 && port <= SerialInterfacePortEnum.DA15;
        }

        internal static bool IsCanPort(SerialInterfacePortEnum port)
        {
            // There is no upper bound: every value from canD0 upward is a CAN port.
            return port >= SerialInterfacePortEnum.canD0;
        }

        internal static int ToDbPort(int portValue)
        {
            // Values below the offset are stored unchanged; the offset and larger values lose the
            // offset, so 105 is stored as 5 and 100 as 0.
            return portValue < CanPortOffset ? portValue : portValue - CanPortOffset;
        }

        internal static SerialInterfacePortEnum ToPortEnum(InterfaceBaseTypeEnum type, int dbPort)
        {
            // Example: stored port 5 becomes enum value 5 for SERIAL_ONBOARD and 105 for every
            // other type; ToDbPort(105) gives 5 again.
            return type == InterfaceBaseTypeEnum.SERIAL_ONBOARD
                ? (SerialInterfacePortEnum)dbPort
                : (SerialInterfacePortEnum)(CanPortOffset + dbPort);
        }

        internal static int GetCanBus(SerialInterfacePortEnum port)
        {
            // Port value 105 gives bus 5; a value below the offset gives a negative result.
            return (int)port - CanPortOffset;
        }
    }
}

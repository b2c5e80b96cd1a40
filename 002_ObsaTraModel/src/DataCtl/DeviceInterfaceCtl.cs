/*
 * Writes a device's serial and network interfaces before the device itself, and after a change
 * deletes the old interface rows. Both persist calls run for every interface.
 */
using ObsaTra.DataManager;
using ObsaTra.Model.Data;

namespace ObsaTra.Model.DataCtl
{
    internal static class DeviceInterfaceCtl
    {
        internal static void PersistBeforeDevice(DataLoader dataLoader, DeviceInterface deviceInterface)
        {
            dataLoader.GetSerialInterfaceCtl().Persist(deviceInterface);
            dataLoader.GetNetworkInterfaceCtl().Persist(deviceInterface);
        }

        internal static void CleanupAfterDevice(DataLoader dataLoader, DeviceInterface previous, DeviceInterface? current)
        {
            if (previous == null)
            {
                return;
            }

            // An old row is dropped only when it is replaced: a serial row that is not the same as
            // the new one, or a network whose Id differs or that is no longer present.
            if (previous.IsSerial && !previous.Serial.IsSameRow(current?.Serial))
            {
                dataLoader.GetSerialInterfaceCtl().DeleteIfUnused(
                    previous.Serial.ModuleNr,
                    previous.Serial.InterfaceBaseType,
                    previous.Serial.Port);
            }

            if (previous.IsNetwork
                && (current == null || !current.IsNetwork || current.Network.Id != previous.Network.Id))
            {
                dataLoader.GetNetworkInterfaceCtl().DeleteIfUnused(previous.Network.ModuleNr, previous.Network.Id);
            }
        }
    }
}

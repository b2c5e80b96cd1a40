using System;
using ObsaTra.DataManager;
using ObsaTra.Model.Data;
using ObsaTra.Model.Mux;

namespace ObsaTra.Model.InitData
{
    /// <summary>
    /// Fills new Device entries: with no previous entry every setting is predicted, otherwise the
    /// last entry is copied and the protocol-dependent settings are predicted again.
    /// </summary>
    internal class InitializerDevice : RememberingInitializer
    {
        internal override Type TargetType
        {
            get
            {
                return typeof(Device);
            }
        }

        internal override void FirstInit(SmartProduct smartProduct)
        {
            Device device = smartProduct as Device;
            ForecastSettings(device);
        }

        internal override void NextInit(SmartProduct smartProduct, SmartProduct initData)
        {
            Device device = smartProduct as Device;
            Device initDevice = initData as Device;
            // The protocol chosen for the new device is kept, because Update would otherwise
            // overwrite it with the protocol of the last entry.
            DeviceProtocolEnum protocol = device.Protocol;
            device.Update(initDevice);
            device.Protocol = protocol;
            // Es kann sein, dass Mode und Polling noch evaluiert werden müssen abhängig vom ausgewählten Protokoll.
            // Wurde dies noch nicht automatisch evaluiert, dann immer neu setzen.
            // Dieses Problem gab es immer wieder, weil ggf. die Init-Werte einfach nur aus der vorhandenen Device übernommen werden.
            // Die eigentlich erwünschte FirstInit wurde so nicht angestoßen, obwohl das so eigentlich gedacht war.
            ForecastSettings(device);
        }

        /// <summary>
        /// Predicts protocol, lock display lock, timeout, polling interval and mode. An undefined
        /// or UNKNOWN protocol becomes CSI before the switch, so the switch never sees it.
        /// </summary>
        internal void ForecastSettings(Device device)
        {
            if (!Enum.IsDefined(typeof(DeviceProtocolEnum), device.Protocol) || device.Protocol == DeviceProtocolEnum.UNKNOWN)
            {
                device.Protocol = DeviceProtocolEnum.CSI;
            }
            device.SetLockDisplayLock(DataLoaderFactory.Instance.GetDataLoader().GetLockDisplayLockCtl().CreateLockDisplayLock(device.ModuleNr, 0));
            // Only an entry whose Id is still int.MinValue gets its description cleared.
            if (device.Id == int.MinValue)
            {
                device.Description = ""; // alle Protokolle
            }
            // ersteinmal für alle auf Standard. Nachher in den Subklassen ist die Behandlung von speziellen Protokollen zu finden.
            device.TimeoutMs = 900;

            switch (device.Protocol)
            {
                case DeviceProtocolEnum.EEXTERNAL:
                    device.PollingIntervalMs = 350; // möglichst wenig CAN-Verkehr, Vance wird nachgesendet
                    device.Mode = DeviceEntryOperatingModeEnum.NO_KEY_NO_WAITER;
                    break;
                case DeviceProtocolEnum.EINTERNAL:
                    device.PollingIntervalMs = 350; // möglichst wenig CAN-Verkehr, Vance wird nachgesendet
                    device.Mode = DeviceEntryOperatingModeEnum.KEY_NO_INFO;
                    break;
                case DeviceProtocolEnum.VMPS:
                    device.PollingIntervalMs = 300;// möglichst wenig CAN-Verkehr, Vance wird nachgesendet
                    device.Mode = DeviceEntryOperatingModeEnum.NO_KEY_NO_WAITER;
                    break;
                case DeviceProtocolEnum.ADDIMAT:
                    device.PollingIntervalMs = 100;
                    device.Mode = DeviceEntryOperatingModeEnum.NO_KEY_NO_WAITER;
                    break;

                
                case DeviceProtocolEnum.POURER_CNC_FREEHAND:                  
                    device.Description = "New PouringDevice";
                    device.TimeoutMs = 1000;
                    // PollingIntervalMs is not touched here and keeps its earlier value unless the
                    // SupportsPolling check below overwrites it.
                    device.Mode = DeviceEntryOperatingModeEnum.INVALID;
                    break;
                default:
                    device.PollingIntervalMs = 100; // viel CAN-Verkehr, aber ohne Nachsenden
                    device.Mode = DeviceEntryOperatingModeEnum.KEY_NO_INFO;
                    break;
            }
            // Runs after the switch so that a protocol without polling always ends with
            // Int32.MinValue, whatever the switch set.
            if (!MuxDevice.SupportsPolling(device.Protocol))
            {
                device.PollingIntervalMs = Int32.MinValue;
            }
        }

        internal override void InitUpdate(SmartProduct oldInit, SmartProduct newInit)
        {
            Device device = oldInit as Device;
            Device initDevice = newInit as Device;
            device.Update(initDevice);
        }

        internal override SmartProduct Clone(SmartProduct smartProduct)
        {
            return Device.Clone(smartProduct as Device);
        }
    }
}

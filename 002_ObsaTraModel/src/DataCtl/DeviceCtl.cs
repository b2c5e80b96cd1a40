/*
 * Manages devices: it rebinds their serial interfaces after loading, finds devices by lock display
 * lock, key or module, and saves or deletes a device together with the records that hang on it.
 * Saving runs the device insert or update first, and only on success writes the serial interface
 * and, in the DSPI variant, the DSPI record. Updates also rewire the stored reservoir copy so it
 * shares the same interface object. Deletion removes the device's keys, serial interface and DSPI
 * record before the device itself.
 */
using ObsaTra.Model.Data;
using ObsaTra.Model.DataFactory;
using ObsaTra.Model.Reservoir;

namespace ObsaTra.Model.DataCtl
{
    /// <summary>
    /// SmartProductCtl wird über Factory und Reservoir konstruiert.
    /// 
    /// Factory hat behavior und Reservoir hat die Daten verantwortung.
    /// Das ist aufgeteilt wie in dem "Entity-Boundary Objects" Modell.
    /// Das Reservoir stellt die Daten Exklusiv und Schützt die Daten vor "Clients"
    /// Dabei wird mit Referenzen aufeinander aufgebaut und Sperren wann immer nötig.
    /// Hier einmal der Lebenszyklus umrissen:
    /// Factory:    1. Laden von DB
    /// Reservoir:  2. Referenzen zuordnen
    /// Factory:    3. Abgleich alter und neuer Daten: Insert, Update, Delete.
    /// </summary>
    public class DeviceCtl : SmartProductCtl
    {
        public DeviceCtl(DeviceFactory smartFactory, DeviceReservoir smartReservoir)
        {
            this.SetReservoir(smartReservoir);
            this.SetFactory(smartFactory);
        }

        internal DeviceReservoir GetReservoir()
        {
            return this.smartReservoir as DeviceReservoir;
        }

        /// <summary>
        /// Swaps each device's placeholder serial interface for the reservoir entry found by
        /// module, interface base type and port, not by DBKey.
        /// </summary>
        internal void SetSerialInterfaces(SerialInterfaceReservoir serialInterfaceReservoir)
        {
            foreach (short moduleNr in GetReservoir().GetModuleNumbers())
            {
                foreach (Device device in GetReservoir().GetSmartProducts(moduleNr))
                {
                    if (device.SerialInterface != null)
                    {
                        // The placeholder is kept so its description can still be logged if the
                        // lookup leaves the device without an interface.
                        SerialInterface tempSerialInterface = device.SerialInterface;
                        device.SetSerialInterface(serialInterfaceReservoir
                            .GetSmartProduct(
                                device.ModuleNr,
                                tempSerialInterface.InterfaceBaseType,
					            tempSerialInterface.Port,
                                false));
                        if (device.SerialInterface == null)
                        {
                            LogWriter.Instance.Log(MessageType.ERROR, "Das Interface des Devices " + device.GetTechnicalDescription() + " konnte nicht geladen werden!");
                            LogWriter.Instance.Log(MessageType.ERROR, "Gesucht: " + tempSerialInterface.GetTechnicalDescription());
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Matches devices in the lock's module whose lock display lock has the same type and
        /// index; a null lock gives an empty list.
        /// </summary>
        internal List<Device> GetDevives(LockDisplayLock lockDisplayLock)
        {
            List<Device> devices = new List<Device>();
            if (lockDisplayLock == null)
            {
                return devices;
            }

            foreach (Device deviceInList in GetReservoir().GetSmartProducts(lockDisplayLock.ModuleNr))
            {
                if (deviceInList.LockDisplayLock != null &&
                    deviceInList.LockDisplayLock.Type == lockDisplayLock.Type &&
                    deviceInList.LockDisplayLock.Index == lockDisplayLock.Index)
                {
                    devices.Add(deviceInList);
                }
            }

            return devices;
        }

        /// <summary>
        /// Only DEVICE keys point at a device: the key's ParentId is compared with the device Id in
        /// the key's module. Other key types are logged and give null.
        /// </summary>
        internal Device GetDevice(Key argKey)
        {
            if (argKey == null)
            {
                return null;
            }

            if (argKey.Type != KeyTypeEnum.DEVICE)
            {
                LogWriter.Instance.Log(MessageType.ERROR, "Wrong KeyType: DEVICE expected. " + argKey.ToJson());
                return null;
            }

            return GetReservoir().GetSmartProducts(argKey.ModuleNr)
                .Where(x => x.Id == argKey.ParentId).First();
        }

        /// <summary>
        /// Gibt die Device Liste ohne CNC-Geräte zurück. Die gehören nicht zu den "Tastengeräten".
        /// </summary>
        internal List<Device> GetDevives(short moduleNr)
        {
            List<Device> devices = new List<Device>();

            // Both CNC pourer protocols, mounted and freehand, are filtered out; the result is a
            // new list in reservoir order.
            foreach (Device device in GetReservoir().GetSmartProducts(moduleNr)
                        .Where(x => x.Protocol != DeviceProtocolEnum.POURER_CNC_MOUNTED && x.Protocol != DeviceProtocolEnum.POURER_CNC_FREEHAND))
            {
                devices.Add(device);
            }
            return devices;
        }

        internal bool SaveWithSerialInterfaceAndDspi(Device device, DspiDevice dspiDevice, bool newEntry)
        {
            // If the device save fails, neither the DSPI record nor anything after it is written.
            if (!SaveWithSerialInterface(device, newEntry))
            {
                return false;
            }

            // Prefers the reservoir's instance with this DBKey, so the DSPI record links to the
            // shared object; the passed device is the fallback when none is found.
            Device stored = GetReservoir().GetSmartProduct(device.DBKey, true) ?? device;
            PersistDspiDevice(stored, dspiDevice);
            return true;
        }

        internal bool SaveWithSerialInterface(Device device, bool newEntry)
        {
            // newEntry picks Insert or Update; a failed write returns false before the serial
            // interface is touched.
            if (!(newEntry ? Insert(device) : Update(device, device.DBKey)))
            {
                return false;
            }

            GetDataLoader().GetSerialInterfaceCtl().Alter(device.SerialInterface);
            // Only updates rewire, so that the reservoir copy and the passed device share the
            // serial interface instance from the serial interface reservoir.
            if (!newEntry)
            {
                Device stored = GetReservoir().GetSmartProduct(device.DBKey, true);
                RewireSerialInterface(device, stored);
            }
            return true;
        }
        /// <summary>
        /// A given DSPI device is attached to the device and written through Alter. Passing null
        /// instead deletes any DSPI record already stored for the device, so null means the device
        /// has none.
        /// </summary>
        private void PersistDspiDevice(Device device, DspiDevice dspiDevice)
        {
            DspiDeviceCtl ctl = GetDataLoader().GetDspiDeviceCtl();
            if (dspiDevice != null)
            {
                dspiDevice.SetDevice(device);
                ctl.Alter(dspiDevice);
                return;
            }

            DspiDevice stored = ctl.GetDspiDevice(device);
            if (stored != null)
            {
                ctl.Delete(stored);
            }
        }

        /// <summary>
        /// Replaces the device's interface with the reservoir instance that has the same DBKey,
        /// then sets it on the stored copy when there is one, so both refer to one object.
        /// </summary>
        private void RewireSerialInterface(Device device, Device stored)
        {
            if (device.SerialInterface != null)
            {
                device.SetSerialInterface(GetDataLoader().GetSerialInterfaceCtl().GetReservoir().GetSmartProduct(device.SerialInterface.DBKey, false));
            }
            stored?.SetSerialInterface(device.SerialInterface);
        }

        internal override bool Delete(SmartProduct smartProduct, ReportQueue preReporting = null)
        {
            LogWriter.Instance.Log(MessageType.BASIC, "Start löschen Device ", smartProduct);
            Device device = (Device)smartProduct;
            // Dependent records go first: keys, then the serial interface, then the DSPI record,
            // and the device last. ToArray copies the keys so deleting them cannot disturb the
            // loop. preReporting is passed to every delete.
            foreach (Key key in GetDataLoader().GetKeyCtl().GetKeys(device).ToArray())
            {
                GetDataLoader().GetKeyCtl().Delete(key, preReporting);
            }
            if (device.SerialInterface != null)
            {
                GetDataLoader().GetSerialInterfaceCtl().Delete(device.SerialInterface, preReporting);
            }
            if (GetDataLoader().GetDspiDeviceCtl().GetDspiDevice(device) != null)
            {
                GetDataLoader().GetDspiDeviceCtl().Delete(GetDataLoader().GetDspiDeviceCtl().GetDspiDevice(device), preReporting);
            }

            return base.Delete(device, preReporting);
        }

        /// <summary>
        /// Collects the keys of devices in the CAN node's module whose lock display lock is a
        /// display or main lock with an index equal to the node's BusId; e.g. BusId 3 picks devices
        /// whose lock index is 3.
        /// </summary>
        public List<Key> GetKeys(CanNode canNode)
        {
            List<Key> keys = new List<Key>();
            foreach (Device device in GetReservoir().GetSmartProducts(canNode.ModuleNr))
            {
                if (device.LockDisplayLock != null)
                {
                    if (device.LockDisplayLock.IsDisplayLock() || device.LockDisplayLock.IsMainLock())
                    {
                        if (device.LockDisplayLock.Index == canNode.BusId)
                        {
                            keys.AddRange(GetDataLoader().GetKeyCtl().GetKeys(device));
                        }
                    }
                }
            }

            return keys;
        }
    }
}

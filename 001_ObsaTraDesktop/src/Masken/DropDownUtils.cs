/*
 * Builds the selection lists for the scanner and device masks: lock and display entries, serial
 * ports, device protocols and operating modes. Port lists start from every SerialInterfacePortEnum
 * value. Ports the Mux rules do not allow are removed. Ports held by other scanners or devices in
 * the active module are removed as well. Tap display ports are relabelled with their CAN bus. The
 * Auswahl methods pair a list with the entry matching the product's current value, so a mask can
 * fill a drop-down and preselect it in one call.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using ObsaTra.DataManager;
using ObsaTra.Model;
using ObsaTra.Model.Data;
using ObsaTra.Model.DataCtl;
using ObsaTra.Model.Mux;

namespace ObsaTra.Desktop.Masken
{
    /// <summary>
    /// Zentrale Auswahllogik für die Drop-Down-Listen von Scanner- und Device-Maske.
    /// </summary>
    public static class DropDownUtils
    {
        /// <summary>
        /// Clears and refills ziel in place. It returns the entry from the rebuilt collection that
        /// equals actLockDisplayLock, not the argument itself. It returns null when
        /// actLockDisplayLock is null or has no equal. Without a canDisplayCtl, only locks are
        /// offered.
        /// </summary>
        public static LockDisplayLock FillDrpDisplaysAndMainLocks(short moduleNr, ObservableCollection<LockDisplayLock> ziel, LockDisplayLock actLockDisplayLock, LockCtl lockCtl, CanDisplayCtl? canDisplayCtl, bool addAllLocks, bool useLockType)
        {
            var displays = canDisplayCtl?.GetReservoir().GetSmartProducts(moduleNr) ?? [];
            var selector = new SelectorDisplaysAndMainLocks(lockCtl.GetReservoir().GetSmartProducts(moduleNr), displays, addAllLocks, useLockType);
            ziel.Clear();
            foreach (var item in selector.GetSelectors())
            {
                // The as cast puts null into ziel for any tag that is not a LockDisplayLock; the
                // search below skips such entries.
                ziel.Add(item.Tag as LockDisplayLock);
            }

            if (actLockDisplayLock == null)
            {
                return null;
            }

            return ziel.FirstOrDefault(x => x != null && x.Equals(actLockDisplayLock));
        }

        /// <summary>
        /// Schnittstellen, die von anderen Produkten (Scanner/Device) bereits belegt sind.
        /// </summary>
        public static List<SerialInterface> GetUsedInterfaces()
        {
            // Covers every scanner and then every device of the active module, including the
            // product being edited. The port filters therefore skip the product's own current port
            // explicitly.
            var moduleNr = DataLoaderFactory.Instance.GetActiveModuleNr();
            var result = new List<SerialInterface>();
            foreach (var scanner in DataLoaderFactory.Instance.GetDataLoader().GetScannerCtl().GetReservoir().GetSmartProducts(moduleNr))
            {
                result.Add(SerialInterface.Clone(scanner.Interface.Serial));
            }

            foreach (var device in DataLoaderFactory.Instance.GetDataLoader().GetDeviceCtl().GetReservoir().GetSmartProducts(moduleNr))
            {
                result.Add(SerialInterface.Clone(device.SerialInterface));
            }

            return result;
        }

        public static List<SelectorItem> GetSelectorSerialInterface(Scanner actScanner, List<SerialInterface> usedInterfaces)
        {
            var selector = new Selector(typeof(SerialInterfacePortEnum));
            foreach (SerialInterfacePortEnum port in Enum.GetValues(typeof(SerialInterfacePortEnum)))
            {
                // Starts with all ports and removes those the scanner type may not use.
                if (!MuxScanner.IsPortAllowed(actScanner.Type, port))
                {
                    selector.Remove(selector.GetSelectorItem((int)port));
                }
            }

            var myInterfaceEnum = actScanner.Interface.GetPortSelection();
            foreach (var itf in usedInterfaces)
            {
                // A used port is removed only if it is defined and differs from the scanner's own
                // selection. Its base type must also be the one MuxScanner expects for that port.
                // Example: another scanner on port X with the expected base type removes X, unless
                // this scanner is currently on X.
                if (itf != null && itf.GetSerialInterfacePortEnum() != SerialInterfacePortEnum.Undefined && myInterfaceEnum != itf.GetSerialInterfacePortEnum()
                                     && itf.InterfaceBaseType == MuxScanner.GetSerialInterfaceBaseType(itf.GetSerialInterfacePortEnum()))
                {
                    selector.Remove(selector.GetSelectorItem((int)itf.GetSerialInterfacePortEnum()));
                }
            }

            foreach (var item in selector.GetSelectors())
            {
                if (MuxInterface.IsTapDisplayPort((SerialInterfacePortEnum)item.Id))
                {
                    // Tap display ports show "Zapfdisplay" followed by their CAN bus.
                    item.Text = Ausgabetexte.Zapfdisplay + " " + MuxInterface.GetCanBus((SerialInterfacePortEnum)item.Id);
                }
            }

            return selector.GetSelectors().ToList();
        }

        public static List<SelectorItem> GetSelectorSerialInterface(Device actDevice, List<SerialInterface> usedInterfaces)
        {
            if (actDevice == null)
            {
                // A null device gets a single error entry; its id int.MinValue keeps it from
                // matching a real port.
                return [new SelectorItem("ERROR", int.MinValue, Ausgabetexte.Error)];
            }

            var major = DataLoaderFactory.Instance.GetMajorVersion();
            // The major version and the SSA21 hardware flag both decide which ports MuxDevice
            // allows.
            var ssa21 = DataLoaderFactory.Instance.GetActModule().HardwareIsSSA21();

            var selector = new Selector(typeof(SerialInterfacePortEnum));
            foreach (SerialInterfacePortEnum port in Enum.GetValues(typeof(SerialInterfacePortEnum)))
            {
                if (!MuxDevice.IsPortAllowed(port, actDevice.Protocol, major, ssa21))
                {
                    selector.Remove(selector.GetSelectorItem((int)port));
                }
            }

            foreach (var itf in usedInterfaces)
            {
                // Same rule as for scanners. A device without a SerialInterface has no own port to
                // keep, so every matching used port is removed.
                if (itf != null && itf.GetSerialInterfacePortEnum() != SerialInterfacePortEnum.Undefined
                                && (actDevice.SerialInterface == null || actDevice.SerialInterface.GetSerialInterfacePortEnum() != itf.GetSerialInterfacePortEnum())
                                && itf.InterfaceBaseType == MuxDevice.GetSerialInterfaceBaseType(itf.GetSerialInterfacePortEnum()))
                {
                    selector.Remove(selector.GetSelectorItem((int)itf.GetSerialInterfacePortEnum()));
                }
            }

            // For an MDB master, the Undefined entry is replaced by one labelled MDB_SLAVE with
            // the same id. Either way, the Undefined id is moved to the front.
            if (actDevice.Protocol == DeviceProtocolEnum.MDBMASTER)
            {
                selector.Remove(selector.GetSelectorItem((int)SerialInterfacePortEnum.Undefined));
                selector.Add(new SelectorItem("MDB_SLAVE", (int)SerialInterfacePortEnum.Undefined, InterfaceBaseTypeEnum.MDB_SLAVE.EnumTranslate()));
                selector.SetFirst(selector.GetSelectorItem((int)SerialInterfacePortEnum.Undefined));
            }
            else
            {
                selector.SetFirst(selector.GetSelectorItem((int)SerialInterfacePortEnum.Undefined));
            }

            foreach (var item in selector.GetSelectors())
            {
                if (MuxInterface.IsTapDisplayPort((SerialInterfacePortEnum)item.Id))
                {
                    item.Text = Ausgabetexte.Zapfdisplay + " " + MuxInterface.GetCanBus((SerialInterfacePortEnum)item.Id);
                }
            }

            var canNodeCtl = DataLoaderFactory.Instance.GetDataLoader().GetCanNodeCtl();
            var result = new List<SelectorItem>();
            // Non-CAN ports pass straight through. A CAN port stays only if a node exists on that
            // bus for the device's module and it is not marked DoNotTouch. A missing node drops
            // the port.
            foreach (var item in selector.GetSelectors())
            {
                if (!MuxInterface.IsCanPort((SerialInterfacePortEnum)item.Id))
                {
                    result.Add(item);
                    continue;
                }

                var canNode = canNodeCtl.GetCanNodeByBus(actDevice.ModuleNr, MuxInterface.GetCanBus((SerialInterfacePortEnum)item.Id));
                if (canNode is { DoNotTouch: false })
                {
                    result.Add(item);
                }
            }

            return result;
        }

        /// <returns>Auswahlliste der Schnittstellen sowie die aktuell gewählte.</returns>
        public static (List<SelectorItem> Auswahl, SelectorItem? Aktuell) SerialInterfaceAuswahl(Device actDevice)
        {
            var list = GetSelectorSerialInterface(actDevice, GetUsedInterfaces());
            // -1 stands for "no interface", so Aktuell is null unless the list holds an entry with
            // id -1.
            var id = actDevice.SerialInterface != null ? (int)actDevice.SerialInterface.GetSerialInterfacePortEnum() : -1;
            return (list, list.FirstOrDefault(x => x.Id == id));
        }

        /// <returns>Auswahlliste der Protokolle sowie das aktuell gewählte.</returns>
        public static (List<SelectorItem> Auswahl, SelectorItem? Aktuell) ProtocolAuswahl(Device actDevice, DeviceCtl deviceCtl, FormConnectorEnum connectorEnum)
        {
            // All devices of the active module; they decide whether MDBMASTER may still be
            // offered.
            var isMasterIn = deviceCtl.GetReservoir().GetSmartProducts(DataLoaderFactory.Instance.GetActiveModuleNr());
            var mdbMasterAvailable = MuxDevice.IsMdbMasterAvailableForDevice(actDevice, isMasterIn, DataLoaderFactory.Instance.GetMajorVersion());
            var auswahl = new List<SelectorItem>();
            foreach (var item in new Selector(typeof(DeviceProtocolEnum)).GetSelectors())
            {
                var protocol = (DeviceProtocolEnum)item.Id;
                // Protocols that do not belong to this connector form are left out entirely.
                if (!ObsaTra.Model.Mux.MuxDevice.IsProtocolRelevantForForm(protocol, connectorEnum))
                {
                    continue;
                }

                // MDBMASTER appears only while available; every other relevant protocol is always
                // listed.
                if (protocol != DeviceProtocolEnum.MDBMASTER || mdbMasterAvailable)
                {
                    auswahl.Add(item);
                }
            }

            // Aktuell is null when the device's current protocol was filtered out of the list.
            var aktuell = actDevice == null ? null : auswahl.FirstOrDefault(x => x.Id == (int)actDevice.Protocol);
            return (auswahl, aktuell);
        }

        /// <returns>Auswahlliste der Betriebsmodi sowie der aktuell gewählte.</returns>
        public static (List<SelectorItem> Auswahl, SelectorItem? Aktuell) OperatingModeAuswahl(Device actDevice)
        {
            var auswahl = MuxDevice.GetValidOperatingMode(actDevice.Protocol).Select(m => new SelectorItem(m.EnumTranslate(), (int)m)).ToList();
            // Falls back to the first valid mode when the device's mode is not valid for its
            // protocol. Aktuell is null only if no mode is valid.
            var aktuell = auswahl.FirstOrDefault(x => x.Id == (int)actDevice.Mode) ?? auswahl.FirstOrDefault();
            return (auswahl, aktuell);
        }
    }
}

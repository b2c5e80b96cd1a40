/*
 * Manages scanners per module and keeps their device interfaces in step with the serial interface
 * rows. After loading, SetSerialInterfaces gives each serial scanner the stored row for its port,
 * or a default when none exists. Save and Delete wrap the inherited insert, update and delete with
 * DeviceInterfaceCtl calls, persisting the interface before the scanner and cleaning up the
 * previous one afterwards. The class also counts serial port usage for SerialInterfaceCtl and
 * builds a module key from a scanner's key node number.
 */
using System;
using System.Linq;
using System.Data.SQLite;

using ObsaTra.Model.DataFactory;
using ObsaTra.Model.Reservoir;
using ObsaTra.Model.Data;
using ObsaTra.Model.Validater;
using ObsaTra.Model.Mux;

namespace ObsaTra.Model.DataCtl
{
    public class ScannerCtl : SmartProductCtl
    {
        public ScannerCtl(ScannerFactory smartFactory, ScannerReservoir smartReservoir)
        {
            SetReservoir(smartReservoir);
            SetFactory(smartFactory);
        }

        internal ScannerReservoir GetReservoir()
        {
            return smartReservoir as ScannerReservoir;
        }

        /// <summary>
        /// Walks every module in the reservoir and touches only scanners with a serial interface.
        /// When no row matches the scanner's module, base type and port, the scanner gets a default
        /// interface for the same port, and the error log states that standard parameters apply.
        /// </summary>
        internal void SetSerialInterfaces(SerialInterfaceReservoir serialInterfaceReservoir)
        {
            foreach (short moduleNr in GetReservoir().GetModuleNumbers())
            {
                foreach (Scanner scanner in GetReservoir().GetSmartProducts(moduleNr))
                {
                    if (scanner.Interface.IsSerial)
                    {
                        SerialInterface serialInterface = scanner.Interface.Serial;
                        SerialInterface sis = serialInterfaceReservoir.GetSmartProduct(
                            scanner.ModuleNr, serialInterface.InterfaceBaseType, serialInterface.Port, false);
                        if (sis == null)
                        {
                            LogWriter.Instance.Log(MessageType.ERROR,
                                "Das Interface des Scanners " + scanner.GetTechnicalDescription() +
                                " konnte nicht geladen werden: " + serialInterface.GetTechnicalDescription() +
                                " fehlt in SerialInterfaces, es gelten Standardparameter.");
                            scanner.SetInterface(DeviceInterface.ForSerial(
                                SerialInterface.CreateDefault(scanner.ModuleNr,
                                serialInterface.InterfaceBaseType, (int)serialInterface.GetSerialInterfacePortEnum())));
                        }
                        else
                        {
                            scanner.SetInterface(DeviceInterface.ForSerial(SerialInterface.Clone(sis)));
                        }
                    }
                }
            }
        }

        internal bool Com1IsUsed(short moduleNr)
        {
            // Only serial interfaces on port COM1 count; the method returns at the first match.
            foreach (Scanner scanner in GetReservoir().GetSmartProducts(moduleNr))
            {
                if (scanner.Interface.IsSerial &&
                    scanner.Interface.Serial.GetSerialInterfacePortEnum() == SerialInterfacePortEnum.COM1)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Counts the module's scanners whose serial interface refers to the same row as the given
        /// one, logging each user. SerialInterfaceCtl.Delete adds this count to the printer count
        /// and deletes only if the total is at most one.
        /// </summary>
        internal int SerialInterfaceUsedCount(short moduleNr, SerialInterface serialInterface)
        {
            int ct = 0;
            foreach (Scanner scanner in GetReservoir().GetSmartProducts(moduleNr))
            {
                if (scanner.Interface.IsSerial && scanner.Interface.Serial.IsSameRow(serialInterface)) 
                {
                    ct++;
                    LogWriter.Instance.Log(MessageType.INFO, serialInterface.GetTechnicalDescription() +
                        " wird genutzt in " + scanner.GetTechnicalDescription());
                }
            }
            return ct;
        }

        internal bool Save(Scanner scanner, bool newEntry)
        {
            // The previously stored interface is read before anything is written, so the cleanup
            // can compare it with the new one; a new entry has nothing to clean up.
            DeviceInterface storedIface = newEntry
                ? null
                : GetReservoir().GetSmartProduct(scanner.DBKey, true)?.Interface;

            DeviceInterfaceCtl.PersistBeforeDevice(GetDataLoader(), scanner.Interface);

            // If the scanner insert or update fails, the method returns early, and the old
            // interface is not cleaned up even though the new one was already persisted.
            if (!(newEntry ? Insert(scanner) : Update(scanner, scanner.DBKey)))
            {
                return false;
            }

            DeviceInterfaceCtl.CleanupAfterDevice(GetDataLoader(), storedIface, scanner.Interface);
            return true;
        }

        internal Key CreateMissingButtonInputKey(Scanner scanner)
        {
            // Returns null when the key node number cannot be parsed, when the module has no CAN
            // node with that bus id, or when a key with the same module, bus id and sequence
            // number already exists. Otherwise the new key is returned without being inserted.
            if (!MuxScanner.TryParseKeyNodeNr(scanner, out int canNodeBusId, out int sequenceNumber))
            {
                return null;
            }

            CanNode canNode = GetDataLoader().GetCanNodeCtl().GetCanNodeByBus((short)scanner.ModuleNr, canNodeBusId);
            if (canNode == null)
            {
                LogWriter.Instance.Log(MessageType.WARNING,
                    "Zur Tastenkennung des Scanners gibt es keinen CAN-Knoten mit BusId " +
                    canNodeBusId, scanner);
                return null;
            }

            KeyCtl keyCtl = GetDataLoader().GetKeyCtl(null);
            Key key = keyCtl.CreateNewKey(sequenceNumber, canNode, KeyTypeEnum.MODULE);
            if (keyCtl.GetKey(key.ModuleNr, key.GetBusId(), key.SequenceNumber) != null)
            {
                // Schon gelernt – keine neue Taste anlegen.
                return null;
            }

            return key;
        }

        internal bool PersistButtonInputKey(Key key, TaltanorMessageContainer taltanorMessageContainer)
        {
            // Validation messages are added to the caller's container, and HasError checks the
            // whole container, so any error it already held also stops the insert.
            new KeyValidator().Validate(key, taltanorMessageContainer);
            if (taltanorMessageContainer.HasError())
            {
                return false;
            }
            return GetDataLoader().GetKeyCtl(null).Insert(key);
        }

        internal override bool Delete(SmartProduct smartProduct, ReportQueue preReporting = null)
        {
            LogWriter.Instance.Log(MessageType.BASIC, "Start löschen Scanner ", smartProduct);
            Scanner scanner = (Scanner)smartProduct;
            // The interface is captured before the scanner is deleted so it can be cleaned up
            // afterwards.
            DeviceInterface iface = scanner.Interface; 
            // Self-service points that reference this scanner are deleted first. The loop runs
            // over a ToArray copy, so it does not enumerate the list that the deletes inside it
            // may change.
            foreach (SelfservicePoint selfservicePoint in
                GetDataLoader().GetSelfservicePointCtl().GetReservoir().GetSmartProducts(scanner.ModuleNr).ToArray())
            {
                if (selfservicePoint.Scanner.DBKey.Equals(smartProduct.DBKey))
                {
                    GetDataLoader().GetSelfservicePointCtl().Delete(selfservicePoint, preReporting);
                }
            }
            bool ok = base.Delete(scanner, preReporting);
            // Interface cleanup runs only after a successful delete, and only when no preReporting
            // queue was passed.
            if (ok && preReporting == null)
            {
                DeviceInterfaceCtl.CleanupAfterDevice(GetDataLoader(), iface, null);
            }
            return ok;
        }
    }
}

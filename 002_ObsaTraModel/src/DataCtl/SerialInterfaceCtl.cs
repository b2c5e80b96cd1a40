/*
 * Manages serial interface rows per module, matched by base type and port. Persist inserts or
 * updates the row behind a device interface. DeleteIfUnused removes a row only when no scanner,
 * printer, device or cash record refers to it. Delete and DeleteIfUnused never remove the onboard
 * COM1 row, and Delete and Alter keep a row while more than one scanner or printer uses it.
 */
using ObsaTra.Model.DataFactory;
using ObsaTra.Model.Reservoir;
using ObsaTra.Model.Data;
using ObsaTra.Model.Validater;

namespace ObsaTra.Model.DataCtl
{
    public class SerialInterfaceCtl : SmartProductCtl
    {
        public SerialInterfaceCtl(SerialInterfaceFactory smartFactory, SerialInterfaceReservoir smartReservoir)
        {
            SetReservoir(smartReservoir);
            SetFactory(smartFactory);
        }

        internal SerialInterfaceReservoir GetReservoir()
        {
            return smartReservoir as SerialInterfaceReservoir;
        }

        internal override bool Delete(SmartProduct smartProduct, ReportQueue preReporting = null)
        {
            LogWriter.Instance.Log(MessageType.BASIC, "Start löschen SerialInterface ", smartProduct);
            SerialInterface serialInterface = (SerialInterface)smartProduct;
            // The onboard COM1 row is never deleted, and the method reports false for it.
            if (serialInterface.InterfaceBaseType == InterfaceBaseTypeEnum.SERIAL_ONBOARD &&
                serialInterface.GetSerialInterfacePortEnum() == SerialInterfacePortEnum.COM1)
            {
                LogWriter.Instance.Log(MessageType.INFO, "Serielles Interface COM1 soll nicht gelösch werden.");
                return false;
            }
            // Scanner and printer usage are summed, and the delete proceeds when the total is at
            // most one. Example: one scanner and one printer on the same port give 2, so the row
            // stays and its delete flag is reset.
            int ct =
                GetDataLoader().GetScannerCtl().SerialInterfaceUsedCount(serialInterface.ModuleNr, serialInterface) +
                GetDataLoader().GetPrinterCtl().SerialInterfaceUsedCount(serialInterface.ModuleNr, serialInterface);
            if (ct <= 1)
            {
                return base.Delete(serialInterface, preReporting);
            }
            LogWriter.Instance.Log(MessageType.INFO, "Serielles Interface sollte gelösch werden. Wurde es aber nicht, weil es noch genutzt wird.");
            serialInterface.DeleteMeFlag = false;
            return false;
        }

        internal override bool Alter(SmartProduct smartProduct)
        {
            if (smartProduct == null)
            {
                return false;
            }

            if (smartProduct.DeleteMeFlag)
            {
                LogWriter.Instance.Log(MessageType.BASIC, "SmartProductCtl: Datensatz soll gelöscht werden.");

                // A flagged product goes through Delete, so the COM1 and usage checks also apply
                // to alters.
                return Delete(smartProduct);
            }

            // Keine Referenz hier, Daten müssen kopiert werden.
            SerialInterface newSerialInterface = smartProduct as SerialInterface;
            // The existing row is found by module, base type and port rather than by DBKey.
            SerialInterface oldSerialInterface = GetInterfaceOrNull(newSerialInterface.ModuleNr,
                newSerialInterface.InterfaceBaseType, newSerialInterface.Port);

            // No matching row means an insert; this includes USB types and a port of int.MinValue,
            // for which GetInterfaceOrNull always returns null.
            if (oldSerialInterface == null)
            {
                return Insert(newSerialInterface);
            }

            // The incoming object takes the stored row id, the stored object takes the new values,
            // and the stored object is then written under the incoming DBKey.
            newSerialInterface.RowID = oldSerialInterface.RowID;
            oldSerialInterface.Update(newSerialInterface);  // dieses Objekt schreiben, nicht "newSerialInterface"
            return Update(oldSerialInterface, newSerialInterface.DBKey);
        }

        internal SerialInterface GetOrCreateDefault(short moduleNr, InterfaceBaseTypeEnum type, int port)
        {
            // Falls back to CreateDefault for the same module, type and port whenever the Clone
            // result is null.
            return SerialInterface.Clone(GetReservoir().GetSmartProduct(moduleNr, type, port, false))
                ?? SerialInterface.CreateDefault(moduleNr, type, port);
        }

        internal void Persist(DeviceInterface deviceInterface)
        {
            // Null and non-serial interfaces are ignored. Insert and Update receive
            // SerialInterface.Clone results, not the device's object or the reservoir's object
            // directly.
            if (deviceInterface == null || !deviceInterface.IsSerial)
            {
                return;
            }
            SerialInterface serial = deviceInterface.Serial;
            SerialInterface storedSerial = GetReservoir().GetSmartProduct(
                serial.ModuleNr, serial.InterfaceBaseType, serial.Port, false);

            if (storedSerial == null)
            {
                // noch nicht vorhanden: anlegen
                Insert(SerialInterface.Clone(serial));
            }
            else
            {
                // schon vorhanden: aktualisieren
                SerialInterface ser = SerialInterface.Clone(storedSerial);
                ser.Update(serial);
                Update(ser, storedSerial.DBKey);
            }
        }

        /// <summary>
        /// Unlike Delete, this method checks all four kinds of user through IsUsed and then calls
        /// base.Delete directly, bypassing the override and its scanner and printer count.
        /// </summary>
        internal void DeleteIfUnused(short moduleNr, InterfaceBaseTypeEnum type, int port)
        {
            SerialInterface stored = GetReservoir().GetSmartProduct(moduleNr, type, port, false);
            if (stored == null)
            {
                return;
            }
            if (stored.InterfaceBaseType == InterfaceBaseTypeEnum.SERIAL_ONBOARD &&
                stored.GetSerialInterfacePortEnum() == SerialInterfacePortEnum.COM1)
            {
                LogWriter.Instance.Log(MessageType.INFO, "Serielles Interface COM1 bleibt stehen.");
                return;
            }
            if (IsUsed(stored))
            {
                LogWriter.Instance.Log(MessageType.INFO, stored.GetTechnicalDescription() +
                    " wird noch genutzt und bleibt stehen.");
                return;
            }

            base.Delete(stored, null);
        }

        /// <summary>
        /// Scanners and printers match through their device interface. Devices and cash records
        /// match only while their serial interface is not flagged for deletion, so a pending
        /// removal does not keep the row.
        /// </summary>
        internal bool IsUsed(SerialInterface stored)
        {
            short moduleNr = stored.ModuleNr;

            foreach (Scanner sc in GetDataLoader().GetScannerCtl().GetReservoir().GetSmartProducts(moduleNr))
            {
                if (sc.Interface.IsSerial && sc.Interface.Serial.IsSameRow(stored))
                    return true;
            }
            foreach (Printer pr in GetDataLoader().GetPrinterCtl().GetReservoir().GetSmartProducts(moduleNr))
            {
                if (pr.Interface.IsSerial && pr.Interface.Serial.IsSameRow(stored))
                    return true;
            }
            foreach (Device dv in GetDataLoader().GetDeviceCtl().GetReservoir().GetSmartProducts(moduleNr))
            {
                if (dv.SerialInterface != null && !dv.SerialInterface.DeleteMeFlag &&
                    dv.SerialInterface.IsSameRow(stored))
                    return true;
            }
            foreach (Cash ca in GetDataLoader().GetCasheCtl().GetReservoir().GetSmartProducts(moduleNr))
            {
                if (ca.SerialInterface != null && !ca.SerialInterface.DeleteMeFlag &&
                    ca.SerialInterface.IsSameRow(stored))
                    return true;
            }
            return false;
        }

        internal SerialInterface GetInterfaceOrNull(short moduleNr, InterfaceBaseTypeEnum type, int port)
        {
            // USB types and a port of int.MinValue never match any row.
            if (port == int.MinValue || type == InterfaceBaseTypeEnum.USB)
            {
                return null;
            }
            return GetReservoir().GetSmartProducts(moduleNr).Find(x => x.InterfaceBaseType == type && x.Port == port);
        }

        internal bool Equal(SerialInterface serialInterface_1, SerialInterface serialInterface_2)
        {
            // Two nulls are equal, and so are a null and a flagged-for-deletion interface in
            // either order. Otherwise the first interface must be non-null and Equal to the
            // second. Example: null against an unflagged interface gives false.
            if (serialInterface_1 == null && serialInterface_2 == null)
            {
                return true;
            }

            if (serialInterface_1 == null && serialInterface_2 != null && serialInterface_2.DeleteMeFlag)
            {
                return true;
            }

            if (serialInterface_2 == null && serialInterface_1 != null && serialInterface_1.DeleteMeFlag)
            {
                return true;
            }

            return serialInterface_1 != null && serialInterface_1.Equals(serialInterface_2);
        }

        internal string GetPrefixSerialMessage(SmartProduct smartProduct, bool printKey)
        {
            // The log prefix is the technical description plus a space, or an empty string when
            // printKey is false.
            if (printKey)
            {
                return smartProduct.GetTechnicalDescription() + " ";
            }
            return "";
        }
    }
}

/*
 * Manages printers in the PrinterReservoir together with their device interfaces, which may be
 * serial, network, USB or none. After loading, SetSerialInterfaces and SetNetworkInterfaces
 * replace each printer's interface with one built from the loaded interface reservoirs. When an
 * entry is missing they fall back to a default serial interface or to no interface. The query
 * methods select, count or check printers per module by interface kind. Save stores the interface
 * before the printer and then cleans up by comparing old and new interface, and Delete cleans up
 * the removed printer's interface in the same way.
 */
using System;
using ObsaTra.Model.DataFactory;
using ObsaTra.Model.Reservoir;
using ObsaTra.Model.Data;
namespace ObsaTra.Model.DataCtl
{
    public class PrinterCtl : SmartProductCtl
    {
        public PrinterCtl(PrinterFactory smartFactory, PrinterReservoir smartReservoir)
        {
            SetReservoir(smartReservoir);
            SetFactory(smartFactory);
        }

        internal PrinterReservoir GetReservoir()
        {
            return smartReservoir as PrinterReservoir;
        }

        internal void SetSerialInterfaces(SerialInterfaceReservoir serialInterfaceReservoir)
        {
            foreach (var moduleNr in GetReservoir().GetModuleNumbers())
            {
                foreach (Printer printer in GetReservoir().GetSmartProducts(moduleNr))
                {
                    if (printer.Interface.IsSerial)
                    {
                        // Serial printers always get the fixed onboard port for the PRINTER user
                        // type, whatever port the printer had when loaded.
                        int portNumber = (int)Mux.MuxInterface.GetFixedSerialPort(InterfaceBaseUserTypeEnum.PRINTER);
                        SerialInterface item = serialInterfaceReservoir.GetSmartProduct(printer.ModuleNr, InterfaceBaseTypeEnum.SERIAL_ONBOARD, portNumber, false);
                        if (item == null)
                        {
                            LogWriter.Instance.Log(MessageType.ERROR, "Für den Drucker " + printer.GetTechnicalDescription() + " konnte das Interface COM1 nicht geladen werden, "
                                                + "es gelten Standardparameter.");
                            // If the reservoir entry is missing, a default interface on that port
                            // is used, so a serial printer keeps a serial interface.
                            printer.SetInterface(DeviceInterface.ForSerial(SerialInterface.CreateDefault(printer.ModuleNr, InterfaceBaseTypeEnum.SERIAL_ONBOARD, portNumber)));
                        }
                        else
                        {
                            printer.SetInterface(DeviceInterface.ForSerial(SerialInterface.Clone(item)));
                        }
                    }
                }
            }
        }

        internal void SetNetworkInterfaces(NetworkInterfaceReservoir networkInterfaceReservoir)
        {
            foreach (var moduleNr in GetReservoir().GetModuleNumbers())
            {

                foreach (Printer printer in GetReservoir().GetSmartProducts(moduleNr))
                {
                    if (printer.Interface.IsNetwork)
                    {
                        // The network interface is looked up by the printer's module and its
                        // stored network Id.
                        NetworkInterface item = networkInterfaceReservoir.GetSmartProduct((new DBKey(moduleNr, printer.Interface.Network.Id)), true);
                        if (item == null)
                        {
                            LogWriter.Instance.Log(MessageType.ERROR, "Für den Drucker " + printer.GetTechnicalDescription()
                                                    + " konnte die Netzwerkschnittstelle " + printer.Interface.Network.Id.ToString() + " nicht geladen werden.");
                            // Unlike the serial case there is no default, so the printer is left
                            // without an interface.
                            printer.SetInterface(DeviceInterface.None());
                        }
                        else
                        {
                            printer.SetInterface(DeviceInterface.ForNetwork(NetworkInterface.Clone(item)));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Liefert den Drucker mit Netzwerk- oder serieller Schnittstelle, ansonsten einen USB-Drucker.
        /// Achtung: GetConnectedPrinter kann null zurückgeben, wenn gar kein Drucker angeschlossen / aktiviert ist!
        /// </summary>
        /// <param name="moduleNr"></param>
        /// <returns></returns>
        internal Printer GetConnectedPrinter(short moduleNr)
        {
            Printer connectedPrinter = null;

            // The loops do not stop at a match, so the last network or serial printer wins, and
            // USB printers are considered only if none of those exist. Example: P1 USB, P2 serial,
            // P3 network gives P3; with only P1 and a second USB printer P4, P4 is returned.
            foreach (Printer item in GetReservoir().GetSmartProducts(moduleNr))
            {
                if (item.Interface.IsNetwork || item.Interface.IsSerial)
                {
                    connectedPrinter = item;
                }
            }

            if(connectedPrinter == null)
            {
                foreach (Printer item in GetReservoir().GetSmartProducts(moduleNr))
                {
                    if (item.Interface.Type == InterfaceBaseTypeEnum.USB)
                    {
                        connectedPrinter = item;
                    }
                }
            }

            return connectedPrinter;
        }

        internal int CountConnectedPrinter(short moduleNr)
        {
            int connectedPrinterCount = 0;

            foreach (Printer item in GetReservoir().GetSmartProducts(moduleNr))
            {
                // Every interface other than none counts, USB included.
                if (!item.Interface.IsNone)
                {
                    connectedPrinterCount++;
                }
            }

            return connectedPrinterCount;
        }

        internal bool Com1IsUsed(short moduleNr)
        {
            foreach (Printer item in GetReservoir().GetSmartProducts(moduleNr))
            {
                // A printer counts only when its serial interface reports port COM1.
                if (item.Interface.IsSerial && item.Interface.Serial.GetSerialInterfacePortEnum() == SerialInterfacePortEnum.COM1)
                {
                    return true;
                }
            }

            return false;
        }

        internal int SerialInterfaceUsedCount(short moduleNr, SerialInterface serialInterface)
        {
            int useCounter = 0;
            foreach (Printer item in GetReservoir().GetSmartProducts(moduleNr))
            {
                // Matching is by IsSameRow, and each match is logged with the printer that uses
                // the interface.
                if (item.Interface.IsSerial && item.Interface.Serial.IsSameRow(serialInterface))
                {
                    useCounter++;
                    LogWriter.Instance.Log(MessageType.INFO, serialInterface.GetTechnicalDescription() + " wird genutzt in " + item.GetTechnicalDescription());
                }
            }
            return useCounter;
        }

        internal bool Save(Printer printer, bool newEntry)
        {
            // The previous interface is read from the reservoir before anything is stored; a new
            // entry has none.
            DeviceInterface beforePersist = newEntry ? null : GetReservoir().GetSmartProduct(printer.DBKey, true)?.Interface;
            // The interface is persisted before the printer, which is then stored with Insert or
            // Update depending on newEntry.
            DeviceInterfaceCtl.PersistBeforeDevice(GetDataLoader(), printer.Interface);
            bool result = newEntry ? Insert(printer) : Update(printer, printer.DBKey);
            if (!result)
            {
                // On failure the cleanup is skipped, so the previous interface is left untouched.
                return false;
            }
            // Cleanup receives both the old and the new interface so it can compare them.
            DeviceInterfaceCtl.CleanupAfterDevice(GetDataLoader(), beforePersist, printer.Interface);
            return true;
        }

        internal override bool Delete(SmartProduct smartProduct, ReportQueue preReporting = null)
        {
            LogWriter.Instance.Log(MessageType.BASIC, "Start löschen Printer ", smartProduct);
            Printer printer = (Printer)smartProduct;
            // The interface is taken before the base delete so it can be cleaned up afterwards;
            // cleanup runs only if the delete succeeded and no preReporting queue was given.
            DeviceInterface beforeDelete = printer.Interface;

            bool result = base.Delete(printer, preReporting);

            if (result && preReporting == null)
            {
                DeviceInterfaceCtl.CleanupAfterDevice(GetDataLoader(), beforeDelete, null);
            }

            return result;
        }
    }
}

/*
 * Keeps code cap devices, each linked to a valve and a scanner and possibly to a lock display
 * lock. After loading, SetValve and SetScanner swap each device's placeholder references for the
 * reservoir instances and log a serious error for any device left without one. Lookup methods find
 * devices by valve, scanner or lock. The availability methods build on those lookups and offer a
 * device only the barcode scanners and code cap valves that no other device uses.
 */
using ObsaTra.Model.Data;
using ObsaTra.Model.DataFactory;
using ObsaTra.Model.Mux;
using ObsaTra.Model.Reservoir;
using System.Collections.Generic;

namespace ObsaTra.Model.DataCtl
{


    public class CodeCapDeviceCtl : SmartProductCtl
    {


        public CodeCapDeviceCtl(CodeCapDeviceFactory smartFactory, CodeCapDeviceReservoir smartReservoir)
        {
            SetReservoir(smartReservoir);
            SetFactory(smartFactory);
        }

        internal CodeCapDeviceReservoir GetReservoir()
        {
            return smartReservoir as CodeCapDeviceReservoir;
        }

        /// <summary>
        /// The null check comes after the lookup and runs whether or not the device had a valve, so
        /// both a missing reference and a failed lookup are logged as serious errors.
        /// </summary>
        internal void SetValve(ValveReservoir valveReservoir)
        {
            foreach (short moduleNr in GetReservoir().GetModuleNumbers())
            {
                foreach (Data.CodeCapDevice codeCapDevice in GetReservoir().GetSmartProducts(moduleNr))
                {
                    if (codeCapDevice.Valve != null)
                    {
                        codeCapDevice.SetValve(valveReservoir.GetSmartProduct(codeCapDevice.Valve.DBKey));
                    }
                    if (codeCapDevice.Valve == null)
                    {
                        LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, "Ventil des CodeCaps konnte nicht geladen werden!");
                        LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, "Ventil: ", codeCapDevice);
                    }
                }
            }
        }


        /// <summary>
        /// Works like SetValve, with scanners instead of valves.
        /// </summary>
        internal void SetScanner(ScannerReservoir scannerReservoir)
        {
            foreach (short moduleNr in GetReservoir().GetModuleNumbers())
            {
                foreach (Data.CodeCapDevice codeCapDevice in GetReservoir().GetSmartProducts(moduleNr))
                {
                    if (codeCapDevice.Scanner != null)
                    {
                        codeCapDevice.SetScanner(scannerReservoir.GetSmartProduct(codeCapDevice.Scanner.DBKey));
                    }
                    if (codeCapDevice.Scanner == null)
                    {
                        LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, "Scanner des CodeCaps konnte nicht geladen werden!");
                        LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, "CodeCap: ", codeCapDevice);
                    }
                }
            }
        }


        /// <summary>
        /// Collects across all modules; a scanner used by several devices appears once for each
        /// device.
        /// </summary>
        public List<Data.Scanner> GetUsedScanner()
        {
            List<Data.Scanner> result = new List<Data.Scanner>();
            foreach (short moduleNr in GetReservoir().GetModuleNumbers())
            {
                foreach (Data.CodeCapDevice codeCapDevice in GetReservoir().GetSmartProducts(moduleNr))
                {
                    if (codeCapDevice.Scanner != null)
                    {
                        result.Add(codeCapDevice.Scanner);
                    }
                }
            }
            return result;
        }


        /// <summary>Liefert die Codecaps für einen Verriegelungsanzeige</summary>
        internal List<Data.CodeCapDevice> GetCodeCapDevices(Data.LockDisplayLock lockDisplayLock)
        {
            List<Data.CodeCapDevice> result = new List<Data.CodeCapDevice>();
            if (lockDisplayLock == null)
            {
                return result;
            }

            // Devices are matched by the lock's Type and Index within the lock's module, not by
            // DBKey.
            foreach (Data.CodeCapDevice codeCapDevice in GetReservoir().GetSmartProducts(lockDisplayLock.ModuleNr))
            {
                if (codeCapDevice.LockDisplayLock != null && codeCapDevice.LockDisplayLock.Type == lockDisplayLock.Type && codeCapDevice.LockDisplayLock.Index == lockDisplayLock.Index)
                {
                    result.Add(codeCapDevice);
                }
            }
            return result;
        }

        /// <summary>Liefert die Codecaps für ein Ventil</summary>
        internal List<Data.CodeCapDevice> GetCodeCapDevices(Data.Valve valve)
        {
            // Only the valve's module is searched, matching by DBKey; a null valve gives an empty
            // list.
            if (valve == null) { return new List<Data.CodeCapDevice>(); }
            return GetReservoir().GetSmartProducts(valve.ModuleNr).FindAll(delegate (Data.CodeCapDevice x) {
                return x.Valve != null && x.Valve.DBKey.Equals(valve.DBKey);
            });
        }

        /// <summary>Liefert die Codecaps für einen Scanner</summary>
        internal List<Data.CodeCapDevice> GetCodeCapDevices(Data.Scanner scanner)
        {
            // Only the scanner's module is searched, matching by DBKey; a null scanner gives an
            // empty list.
            if (scanner == null) { return new List<Data.CodeCapDevice>(); }
            return GetReservoir().GetSmartProducts(scanner.ModuleNr).FindAll(delegate (Data.CodeCapDevice x) {
                return x.Scanner != null && x.Scanner.DBKey.Equals(scanner.DBKey);
            });
        }

        /// <summary>Liefert die Scanner, die an diesem Codecap genutzt werden könnten, d.h. die selbst oder noch von keinem Codecap genutzt werden</summary>
        internal List<Data.Scanner> GetScannersAvailableToUse(Data.CodeCapDevice codeCapDevice)
        {
            List<Data.Scanner> result = new List<Data.Scanner>();
            // Only barcode scanners in the device's module qualify. Example: a scanner used only
            // by device A is offered to A but not to B, an unused scanner is offered to both, and
            // one used by A and B is offered to neither. Each candidate triggers a full pass over
            // the module's devices.
            foreach (Data.Scanner scanner in GetDataLoader().GetScannerCtl().GetReservoir().GetSmartProducts(codeCapDevice.ModuleNr))
            {
                if (MuxScanner.IsBarcode(scanner.Type) && IsFreeOrOwnedBy(GetCodeCapDevices(scanner), codeCapDevice))
                {
                    result.Add(scanner);
                }
            }
            return result;
        }

        /// <summary>Liefert die Ventil, die an diesem Codecap genutzt werden könnten, d.h. die selbst oder noch von keinem Codecap genutzt werden</summary>
        internal List<Data.Valve> GetValvesAvailableToUse(Data.CodeCapDevice codeCapDevice)
        {
            List<Data.Valve> result = new List<Data.Valve>();
            // Same rule as for scanners, applied to valves that MuxValve.IsCodeCap accepts.
            foreach (Data.Valve valve in GetDataLoader().GetValveCtl().GetReservoir().GetSmartProducts(codeCapDevice.ModuleNr))
            {
                if (MuxValve.IsCodeCap(valve) && IsFreeOrOwnedBy(GetCodeCapDevices(valve), codeCapDevice))
                {
                    result.Add(valve);
                }
            }
            return result;
        }


        private static bool IsFreeOrOwnedBy(List<Data.CodeCapDevice> owners, Data.CodeCapDevice codeCapDevice)
        {
            // TrueForAll is true for an empty list, so an unused scanner or valve counts as free;
            // otherwise every user must have the device's DBKey.
            return owners.TrueForAll(delegate (Data.CodeCapDevice x) {
                return x.DBKey.Equals(codeCapDevice.DBKey);
            });
        }



        internal override bool Delete(SmartProduct smartProduct, ReportQueue preReporting = null)
        {
            LogWriter.Instance.Log(MessageType.BASIC, "Start löschen CodeCapDevice ", smartProduct);
            // Deleting a device only logs and delegates; its valve and scanner are left in place.
            Data.CodeCapDevice codeCapDevice = (Data.CodeCapDevice)smartProduct;

            return base.Delete(codeCapDevice, preReporting);
        }

    }
}

/*
 * Manages self-service points per module. After loading, it resolves each point's scanner and
 * remote point from their reservoirs. It also lists the scanners in use and the sources of product
 * preselection. It converts the point's JSON parameter string to and from a
 * SelfservicePointParameter: loading fills only the values the point's remote type supports, with
 * defaults for missing ones, and UpdateParameters writes the instance back.
 */
using System;
using System.Collections.Generic;

using ObsaTra.Model.DataFactory;
using ObsaTra.Model.Reservoir;
using ObsaTra.Model.Data;
using ObsaTra.Model.Validater;
using ObsaTra.Model.Mux;

namespace ObsaTra.Model.DataCtl
{
    public class SelfservicePointCtl : SmartProductCtl
    {
        /// <summary>
        /// A single placeholder scanner built from DBKey(0, -1); SetScanner assigns this same
        /// instance to every point whose stored scanner id is -1, with no reservoir lookup.
        /// </summary>
        internal Scanner noScanner = new Scanner(0, new DBKey(0, -1));

        public SelfservicePointCtl(SelfservicePointFactory smartFactory, SelfservicePointReservoir smartReservoir)
        {
            SetReservoir(smartReservoir);
            SetFactory(smartFactory);
        }

        internal SelfservicePointReservoir GetReservoir()
        {
            return smartReservoir as SelfservicePointReservoir;
        }

        internal override bool Delete(SmartProduct smartProduct, ReportQueue preReporting = null)
        {
            LogWriter.Instance.Log(MessageType.BASIC, "Start löschen SelfservicePoint ", smartProduct);
            SelfservicePoint selfservicePoint = (SelfservicePoint)smartProduct;
            return base.Delete(selfservicePoint, preReporting);
        }

        /// <summary>
        /// Points whose scanner id is -1 get noScanner; the others get the reservoir result for
        /// their scanner's DBKey. A point whose Scanner is null afterwards, whether it was never
        /// set or not found, is logged as a serious error but kept.
        /// </summary>
        internal void SetScanner(ScannerReservoir scannerReservoir)
        {
            foreach (short moduleNr in GetReservoir().GetModuleNumbers())
            {
                foreach (SelfservicePoint selfservicePoint in GetReservoir().GetSmartProducts(moduleNr))
                {
                    if (selfservicePoint.Scanner != null)
                    {
                        if (selfservicePoint.Scanner.Id == -1)
                        {
                            selfservicePoint.SetScanner(noScanner);
                        }
                        else 
                        {
                            selfservicePoint.SetScanner(
                                scannerReservoir.GetSmartProduct(
                                    selfservicePoint.Scanner.DBKey, true));
                        }
                    }
                    if (selfservicePoint.Scanner == null)
                    {
                        LogWriter.Instance.Log(MessageType.ERROR_SERIOUS,
                            "Scanner des SelfserviceRemotePoint konnte nicht geladen werden!");
                        LogWriter.Instance.Log(MessageType.ERROR_SERIOUS,
                            "SelfserviceRemotePoint: ", selfservicePoint);
                    }
                }
            }
        }

        /// <summary>
        /// Resolves the remote point by DBKey in the same way. A point left with a null
        /// SelfserviceRemotePoint is logged as a serious error but not removed.
        /// </summary>
        internal void SetSelfserviceRemotePoint(SelfserviceRemotePointReservoir selfserviceRemotePointReservoir)
        {
            foreach (short moduleNr in GetReservoir().GetModuleNumbers())
            {
                foreach (SelfservicePoint selfservicePoint in GetReservoir().GetSmartProducts(moduleNr))
                {
                    if (selfservicePoint.SelfserviceRemotePoint != null)
                    {
                        selfservicePoint.SetSelfserviceRemotePoint(
                            selfserviceRemotePointReservoir.GetSmartProduct(
                                selfservicePoint.SelfserviceRemotePoint.DBKey, true));
                    }
                    if (selfservicePoint.SelfserviceRemotePoint == null)
                    {
                        LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, "SelfserviceRemotePoint des SercicePoints konnte nicht geladen werden!");
                        LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, "SercicePoints: ", selfservicePoint);
                    }
                }
            }
        }

        /// <summary>
        /// Liste liefert alle im Modul genutzten Scanner.
        /// </summary>
        /// <param name="moduleNr">Modul</param>
        /// <returns>Liste aller genutzten Scanner</returns>
        internal List<Scanner> GetUsedScanner(short moduleNr)
        {
            // The same scanner appears once per point that uses it, and the noScanner placeholder
            // is included wherever it was assigned.
            List<Scanner> scanners = new List<Scanner>();
            foreach (SelfservicePoint selfservicePoint in GetReservoir().GetSmartProducts(moduleNr))
            {
                if (selfservicePoint.Scanner != null)
                {
                    scanners.Add(selfservicePoint.Scanner);
                }
            }
            return scanners;
        }

        internal List<string> GetProductKeyPreselectionSources(short moduleNr)
        {
            List<string> sources = new List<string>();
            // Returns the empty list immediately when the module has no self-service points,
            // without looking at locks or scanners.
            if (GetReservoir().GetSmartProducts(moduleNr).Count == 0)
            {
                return sources;
            }

            LockCtl lockCtl = GetDataLoader().GetLockCtl();
            foreach (Lock l in lockCtl.GetReservoir().GetSmartProducts(moduleNr))
            {
                // For each lock, only the first default user whose Id is 996 produces an entry;
                // the break stops the search for that lock.
                foreach (User user in lockCtl.GetDefaultUsers(l))
                {
                    if (user.Id == 996)
                    {
                        sources.Add(l.DisplayMember + " (" + Ausgabetexte.DefaultUser
                            + " " + user.DisplayMember + ")");
                        break;
                    }
                }
            }

            foreach (Scanner scanner in GetDataLoader().GetScannerCtl().GetReservoir().GetSmartProducts(moduleNr))
            {
                // Scanners without ScannerParameter are skipped; the others are listed when their
                // type and the enabled flag together allow product preselection.
                if (scanner.ScannerParameter != null
                    && MuxScanner.HasProductPreselection(scanner.Type, scanner.ScannerParameter.ProductPreselectionEnabled))
                {
                    sources.Add(Ausgabetexte.Scanner + " " + scanner.Description + " (" + Util.EnumTranslate(scanner.Type) + ")");
                }
            }

            return sources;
        }

        internal void UpdateParameters(SelfservicePoint selfservicePoint,
            SelfservicePointParameter paramData)
        {
            // Replaces the stored JSON string as a whole; fields are not merged with the previous
            // string at this point.
            selfservicePoint.Parameters = paramData.ToJsonOrNull();
        }

        // Lädt die JSON-Parameter aus der DB und liefert eine nicht-null
        // Instanz, deren Wertefelder mit Defaults vorbelegt sind.
        internal SelfservicePointParameter LoadParams(SelfservicePoint selfservicePoint)
        {
            SelfservicePointParameter stored = SelfservicePointParameter.LoadParameter(
                selfservicePoint.Parameters);

            // Unbekannte JSON-Felder werden zuvor per TakeUnknownParametersFrom aus
            // der geladenen Instanz übernommen, damit sie beim Re-Serialize nicht
            // verloren gehen (Forward-Kompatibilität).
            SelfservicePointParameter paramData = new SelfservicePointParameter();
            paramData.TakeUnknownParametersFrom(stored);

            // Without a remote point, no values are filled, and the result carries only the
            // unknown fields taken over above. Example: a stored InactiveTimeoutSeconds of null
            // gives 30, while a stored 45 stays 45; InitialButtonPage falls back to 0.
            if (selfservicePoint.SelfserviceRemotePoint != null)
            {
                LoadSpecialParams(selfservicePoint, stored, paramData);
                paramData.InactiveTimeoutSeconds = stored.InactiveTimeoutSeconds.GetValueOrDefault(30);
                paramData.InitialButtonPage = stored.InitialButtonPage.GetValueOrDefault(0);
                // The branch code is filled only for point types where it applies; a missing
                // stored value becomes an empty string, not null.
                if (MuxSelfservicePoint.IsUniposBranchcodeRelevant(selfservicePoint.PointType))
                {
                    paramData.UniposBranchcode = stored.UniposBranchcode ?? string.Empty;
                }
            }

            return paramData;
        }

        /// <summary>
        /// Typspezifische Parameter aus der DB in die UI-Instanz uebernehmen, falls der
        /// Selfservice-Typ den entsprechenden Wert unterstuetzt.
        /// </summary>
        private static void LoadSpecialParams(SelfservicePoint selfservicePoint,
            SelfservicePointParameter stored, SelfservicePointParameter paramData)
        {
            // Each group is checked on its own against the remote point's service type, so a type
            // may receive none, some or all of them. A missing stored value becomes default(T) of
            // its nullable type.
            SelfserviceRemotePointEnum type = selfservicePoint.SelfserviceRemotePoint.ServiceType;
            if (MuxSelfServiceRemotePoint.SupportPaymentZvt(type))
            {
                paramData.ZvtMinimumAge = stored.ZvtMinimumAge.GetValueOrDefault();
            }
            if (MuxSelfServiceRemotePoint.SupportAgeRestriction(type))
            {
                paramData.AgeRestriction = stored.AgeRestriction.GetValueOrDefault();
            }
            if (MuxSelfServiceRemotePoint.SupportHotelCategory(type))
            {
                paramData.CategoryA = stored.CategoryA.GetValueOrDefault();
                paramData.CategoryB = stored.CategoryB.GetValueOrDefault();
                paramData.CategoryC = stored.CategoryC.GetValueOrDefault();
            }
        }
    }    
}

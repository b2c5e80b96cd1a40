/*
 * Manages self-service remote points across modules. Deleting a remote point first deletes,
 * through the SelfservicePointCtl, every self-service point on any module that references it, and
 * then runs the base deletion. ResetPasswords resets the parameters of every remote point in each
 * module and writes each one back with Update. GetOwnerModuleNr picks the owning module number
 * from the major version.
 */
using ObsaTra.Model.Data;
using ObsaTra.Model.DataFactory;
using ObsaTra.Model.Reservoir;
using System;
using System.Linq;

namespace ObsaTra.Model.DataCtl
{
    public class SelfserviceRemotePointCtl: SmartProductCtl
    {
        public SelfserviceRemotePointCtl(SelfserviceRemotePointFactory smartFactory, SelfserviceRemotePointReservoir smartReservoir)
            : base()
        {
            SetReservoir(smartReservoir);
            SetFactory(smartFactory);
        }

        internal SelfserviceRemotePointReservoir GetReservoir()
        {
            return smartReservoir as SelfserviceRemotePointReservoir;
        }

        /// <summary>
        /// Major version 62 with active module 3 gives 3, while version 63 or higher gives 0.
        /// </summary>
        internal static Int16 GetOwnerModuleNr(int majorVersion, Int16 activeModuleNr)
        {
            if (majorVersion < 63)
            {
                return activeModuleNr;
            }
            else
            {
                return 0;
            }
        }

        internal override bool Delete(SmartProduct smartProduct, ReportQueue preReporting = null)
        {
            LogWriter.Instance.Log(MessageType.BASIC, "Start löschen SelfserviceRemotePoint ", smartProduct); 
            // The cast throws InvalidCastException if another SmartProduct type is passed.
            SelfserviceRemotePoint deletingSelfserviceRemotePoint = ((SelfserviceRemotePoint)smartProduct);

            foreach(DataManager.ObsaTraModule obsaTraModule in DataManager.DataLoaderFactory.Instance.GetModuls())
            {
                // ToArray copies each module's list, so deleting points inside the loop does not
                // change the collection being enumerated.
                foreach (SelfservicePoint selfservicePoint in (GetDataLoader().GetSelfservicePointCtl().GetReservoir().GetSmartProducts(obsaTraModule.Number)).ToArray())
                {
                    // Points without a remote point are skipped. The rest match on DBKey equality,
                    // and each deletion receives the same preReporting queue.
                    if (selfservicePoint.SelfserviceRemotePoint != null && selfservicePoint.SelfserviceRemotePoint.DBKey.Equals(deletingSelfserviceRemotePoint.DBKey))
                    {
                        GetDataLoader().GetSelfservicePointCtl().Delete(selfservicePoint, preReporting);
                    }
                }
            }

            return base.Delete(deletingSelfserviceRemotePoint, preReporting);
        }

        internal bool ResetPasswords()
        {
            bool changed = false;
            foreach (Int16 moduleNr in GetReservoir().GetModuleNumbers())
            {
                foreach (SelfserviceRemotePoint selfserviceRemotePoint in GetReservoir().GetSmartProducts(moduleNr))
                {
                    // The flag turns true as soon as any remote point exists, whether or not a
                    // reset changes anything. It stays false only when no remote point exists.
                    changed = true;
                    selfserviceRemotePoint.SelfserviceRemotePointParameter.ResetPasswords();
                    // Each remote point is written back separately under its own DBKey.
                    Update(selfserviceRemotePoint, selfserviceRemotePoint.DBKey);
                }
            }
            return changed;
        }
    }
}

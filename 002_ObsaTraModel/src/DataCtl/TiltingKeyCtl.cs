/*
 * Manages tilting keys, which bind a key to a tilting station and are stored per module under a
 * DBKey built from the key's module number and Id. Alter decides whether a change is an insert, a
 * delete or an update. SetKey and SetTiltingStation resolve the loaded references against their
 * reservoirs and log entries they cannot resolve.
 */
using ObsaTra.Model.Data;
using ObsaTra.Model.DataFactory;
using ObsaTra.Model.Reservoir;

namespace ObsaTra.Model.DataCtl
{
    public class TiltingKeyCtl : SmartProductCtl
    {
        public TiltingKeyCtl(TiltingKeyFactory smartFactory, TiltingKeyReservoir smartReservoir)
            : base()
        {
            SetReservoir(smartReservoir);
            SetFactory(smartFactory);
        }

        internal TiltingKeyReservoir GetReservoir()
        {
            return smartReservoir as TiltingKeyReservoir;
        }

        internal override bool Delete(SmartProduct smartProduct, ReportQueue preReporting = null)
        {
            LogWriter.Instance.Log(MessageType.BASIC, "Start löschen TiltingKeyCtl ", smartProduct);
            TiltingKey tiltingKey = (TiltingKey)smartProduct;
            return base.Delete(tiltingKey, preReporting);
        }

        internal override bool Alter(SmartProduct smartProduct)
        {
            bool result = false;
            // A null argument or one of the wrong type ends in the logged branch and returns
            // false.
            TiltingKey tiltingKey = ((smartProduct != null) ? (smartProduct as TiltingKey) : null);
            if (tiltingKey != null)
            {
                // Not stored yet means insert. A stored key that is flagged for deletion or has a
                // StationId of -1 or int.MinValue is deleted, so unassigning the station removes
                // the record. For example, a stored key with StationId -1 is deleted, not updated.
                if (GetTiltingKey(tiltingKey.Key) == null)
                {
                    result = Insert(smartProduct);
                }
                else if (tiltingKey.DeleteMeFlag || tiltingKey.StationId == -1 || tiltingKey.StationId == int.MinValue)
                {
                    result = Delete(smartProduct);
                }
                else
                {
                    result = Update(smartProduct, smartProduct.DBKey);
                }
            }
            else
            {
                LogWriter.Instance.Log(MessageType.ERROR, "KeyCtl.Alter wurde ohne key oder mit falschen Typ aufgerufen.", smartProduct);
            }
            return result;
        }

        internal IEnumerable<TiltingKey> GetTiltingKeys(TiltingStation tiltingStation)
        {
            // Filters by StationId against the station's Id within the station's module. The query
            // runs each time it is enumerated.
            return from x in GetReservoir().GetSmartProducts(tiltingStation.ModuleNr)
                where x.StationId == tiltingStation.Id
                select x;
        }

        internal TiltingKey GetTiltingKey(Key key)
        {
            // The tilting key shares the DBKey of its key, and a miss returns null without
            // logging.
            DBKey dBKey = new DBKey(key.ModuleNr, key.Id);
            return GetReservoir().GetSmartProduct(dBKey, false);
        }

        private TiltingKey GetTiltingKey(short moduleNr, int keyId)
        {
            DBKey dBKey = new DBKey(moduleNr, keyId);
            return GetReservoir().GetSmartProduct(dBKey, false);
        }

        internal void SetKey(KeyReservoir keyReservoir)
        {
            foreach (short moduleNumber in GetReservoir().GetModuleNumbers())
            {
                foreach (TiltingKey smartProduct in GetReservoir().GetSmartProducts(moduleNumber))
                {
                    Key key = keyReservoir.GetSmartProduct(smartProduct.Key.DBKey, true);
                    // An unresolved key is logged with a delete statement for that key id and the
                    // configuration connection string as the suggested remedy, and the old
                    // reference is left in place.
                    if (key == null)
                    {
                        LogWriter.Instance.LogErrorAndSolution(MessageType.ERROR_SERIOUS, "TiltingKeyCtl.SetKey() konnte das Key nicht setzen.", "DELETE FROM TiltingKeys WHERE KeyId = " + smartProduct.GetKeyId(), smartFactory.GetConnectionString(smartProduct.ModuleNr, DbId.CONFIG_MODULE));
                    }
                    else
                    {
                        smartProduct.Key = key;
                    }
                }
            }
        }

        internal void SetTiltingStation(TiltingStationReservoir tiltingStationReservoir)
        {
            foreach (short moduleNumber in GetReservoir().GetModuleNumbers())
            {
                foreach (TiltingKey smartProduct in GetReservoir().GetSmartProducts(moduleNumber))
                {
                    TiltingStation tiltingStation = tiltingStationReservoir.GetSmartProduct(smartProduct.TiltingStation.DBKey, true);
                    // An unresolved station is logged and the old reference stays, as in SetKey.
                    if (tiltingStation == null)
                    {
                        LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, "TiltingKeyCtl.SetTiltingStation() konnte die TiltingStation nicht setzen! ", smartProduct);
                    }
                    else
                    {
                        smartProduct.TiltingStation = tiltingStation;
                    }
                }
            }
        }
    }
}

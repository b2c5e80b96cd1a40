/*
 * Manages the TapKey products held in a TapKeyReservoir and built by a TapKeyFactory, both
 * registered through the base class setters in the constructor. Lookups use a Key's DBKey. After
 * loading, SetKeys links each TapKey's Key and StartKey references to the instances held in a
 * KeyReservoir and logs serious errors for references it cannot resolve. Delete logs and then
 * defers to the base class, and Alter goes through AlterByIndex.
 */
using System.Collections.Generic;
using ObsaTra.Model.Data;
using ObsaTra.Model.DataFactory;
using ObsaTra.Model.Reservoir;

namespace ObsaTra.Model.DataCtl
{
    public class TapKeyCtl : SmartProductCtl
    {
        public TapKeyCtl(TapKeyFactory smartFactory, TapKeyReservoir smartReservoir)
        {
            SetReservoir(smartReservoir);
            SetFactory(smartFactory);
        }

        internal TapKey GetDomaintProduct(Key key)
        {
            return GetTapKey(key);
        }

        internal TapKeyReservoir GetReservoir() 
        { 
            // Uses an "as" cast, so this yields null when the stored reservoir is not a
            // TapKeyReservoir.
            return this.smartReservoir as TapKeyReservoir;
        }
        internal TapKey GetTapKey(Key key)
        {
            return GetReservoir().GetSmartProduct(key.DBKey, false);
        }

        internal List<TapKey> GetTapKeys(List<Key> keys)
        {
            List<TapKey> tapKeys = new List<TapKey>();
            foreach (Key key in keys)
            {
                // Keys with no matching TapKey are skipped, so the result can be shorter than the
                // input while keeping its order; three keys with one unknown give two entries.
                TapKey t = GetTapKey(key);
                if (t != null)
                    tapKeys.Add(t);
            }
            return tapKeys;
        }

        internal void SetKeys(TapKeyReservoir tapKeyReservoir, KeyReservoir keyReservoir)
        {
            // Module numbers come from the controller's own reservoir, while the TapKeys are read
            // from the tapKeyReservoir argument for each of those modules.
            foreach (short moduleNr in GetSmartReservoir().GetModuleNumbers()) 
            { 
                foreach (TapKey tapKey in tapKeyReservoir.GetSmartProducts(moduleNr))
                { 
                    if (tapKey.Key != null) 
                    { 
                        // On failure the log entry carries a suggested DELETE for the key id plus
                        // the module's config connection string, and the TapKey keeps its
                        // unresolved Key.
                        Key key = keyReservoir.GetSmartProduct(tapKey.Key.DBKey, true);
                        if (key != null) 
                            tapKey.SetKey(key); 
                        else 
                            LogWriter.Instance.LogErrorAndSolution(MessageType.ERROR_SERIOUS, "Fehler in der Datenbank TapKeys: " + "Der Key mit der ID " + tapKey.Key.DBKey.ToString() + " konnte nicht geladen werden ", "DELETE FROM TapKeys WHERE keyId=" + tapKey.Key.DBKey.Key1.KeyInt32.ToString(), smartFactory.GetConnectionString(tapKey.ModuleNr, DbId.CONFIG_MODULE));
                    }
                    // Because a failed lookup leaves Key unchanged, this only reports TapKeys
                    // whose Key was null to begin with.
                    if (tapKey.Key == null) 
                        LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, "Fehler in der Datenbank. Für die TapKey konnte kein Key für PK:Key eingelesen werden! ", tapKey);

                    // A missing start key and one with an empty DBKey are both stored as null.
                    if (tapKey.StartKey == null || tapKey.StartKey.DBKeyIsEmpty())
                    {
                        tapKey.SetStartKey(null);
                    }
                    else
                    {
                        Key startKey = keyReservoir.GetSmartProduct(tapKey.StartKey.DBKey, true);
                        if (startKey == null) LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, "Fehler in der Datenbank. Für die TapKey konnte kein Key für StartKeyId eingelesen werden! ", tapKey);
                        else
                        {
                            // The start key is assigned before its type is checked, so a non-START
                            // key stays linked and is only logged.
                            tapKey.SetStartKey(startKey);
                            if (startKey.Type != KeyTypeEnum.START) LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, "Fehler in der Datenbank. Die Starttaste hat den falschen Typ ", tapKey);
                        }
                    }
                }
            }
        }

        internal override bool Delete(SmartProduct smartProduct, ReportQueue preReporting = null)
        {
            LogWriter.Instance.Log(MessageType.BASIC, "Start löschen TapKey ", smartProduct);
            // The cast throws if the product is not a TapKey.
            TapKey tapKey = (TapKey)smartProduct;
            return base.Delete(tapKey, preReporting);
        }



        internal override bool Alter(SmartProduct smartProduct)
        {
            return AlterByIndex(smartProduct);
        }
    }
}

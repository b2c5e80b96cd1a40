/*
 * Keeps HappyHour objects for module id 0, finds them by database key and refreshes a stored one
 * in place from an incoming object.
 */
using ObsaTra.Model.Data;
using System.Collections.Generic;
using System.Diagnostics;

namespace ObsaTra.Model.Reservoir
{
    [System.Serializable]
    public class HappyHourReservoir : SmartReservoir
    {
        public HappyHourReservoir()
        {
            InitDictionary(new List<short> { 0 });
        }
        internal override void Update(SmartProduct? smartProduct, DBKey? dbKey)
        {
            if (smartProduct != null)
            {
                // Passing true means a key that is not stored is logged, with a stack trace,
                // before the copy is tried.
                HappyHour? hh = GetSmartProduct(dbKey, true);
                HappyHour? source = smartProduct as HappyHour;
                hh.Update(source);
                // Set after Update, so the stored item ends with the source's DeleteMeFlag.
                hh.DeleteMeFlag = source.DeleteMeFlag;
                if (testNachUpdate)
                    Util.TestNachUpdate(hh, smartProduct);
            }
        }
        public List<HappyHour> GetSmartProducts()
        {
            List<HappyHour> retValue = [];
            retValue.AddRange(GetSmartProducts<HappyHour>());
            return retValue;
        }
        public HappyHour? GetSmartProduct(DBKey? dBKey, bool logError = true)
        {
            // A null or empty key returns null without logging.
            if (DBUtilities.IsNullOrEmpty(dBKey))
                return null;
            List<HappyHour> sourceSP = GetSmartProducts();
            foreach (HappyHour sp in sourceSP)
            {
                // The first item whose DBKey equals the key is returned; later duplicates are
                // never reached.
                if (sp.DBKey.Equals(dBKey))
                    return sp;
            }
            if (logError)
            {
                LogWriter.Instance.Log(MessageType.ERROR, "HappyHour mit dem Key " + dBKey?.ToString() + " konnte nicht eingelesen werden!");
                StackTrace stackTrace = new ();
                LogWriter.Instance.Log(MessageType.ERROR, stackTrace.ToString());
            }
            return null;
        }
    }
}

/*
 * Keeps CanSensorTemplate objects for the single module id 0, finds them by database key and
 * refreshes a stored one in place from an incoming product. Update looks up the stored item
 * through GetSmartProduct and copies the incoming values onto that same instance, so code holding
 * its reference sees the change.
 */
using ObsaTra.Model.Data;
using System.Collections.Generic;
using System.Diagnostics;

namespace ObsaTra.Model.Reservoir
{
    [System.Serializable]
    public class CanSensorTemplateReservoir : SmartReservoir
    {
        public CanSensorTemplateReservoir()
        {
            InitDictionary(new List<short> { 0 });
        }
        internal override void Update(SmartProduct? smartProduct, DBKey? dbKey)
        {
            if(smartProduct != null)
            {
                // Passing true means a key that is not stored gets logged, with a stack trace,
                // before the copy is tried.
                CanSensorTemplate? cst = GetSmartProduct(dbKey, true);
                CanSensorTemplate? source = smartProduct as CanSensorTemplate;
                cst.Update(source);
                // DeleteMeFlag is set after Update, so the stored item ends with the source's flag
                // whatever Update did with it.
                cst.DeleteMeFlag = source.DeleteMeFlag;
                if (testNachUpdate)
                    Util.TestNachUpdate(cst, smartProduct);
            }

        }
        public List<CanSensorTemplate> GetSmartProducts()
        {
            List<CanSensorTemplate> retValue = [];
            retValue.AddRange(GetSmartProducts<CanSensorTemplate>());
            return retValue;
        }
        public CanSensorTemplate? GetSmartProduct(DBKey? dBKey, bool logError = true)
        {
            // A null or empty key returns null at once and is not logged.
            if (DBUtilities.IsNullOrEmpty(dBKey))
                return null;
            List<CanSensorTemplate> sourceSP = GetSmartProducts();
            // Linear scan over a fresh copy of the list; the first item whose DBKey equals the key
            // is returned.
            foreach (CanSensorTemplate sp in sourceSP)
            {
                if (sp.DBKey.Equals(dBKey))
                    return sp;
            }
            if (logError)
            {
                LogWriter.Instance.Log(MessageType.ERROR, "CanSensorTemplate mit dem Key " + dBKey?.ToString() + " konnte nicht eingelesen werden!");
                StackTrace stackTrace = new ();
                LogWriter.Instance.Log(MessageType.ERROR, stackTrace.ToString());
            }
            return null;
        }
    }
}

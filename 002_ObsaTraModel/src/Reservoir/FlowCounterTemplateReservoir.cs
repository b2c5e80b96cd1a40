/*
 * Keeps FlowCounterTemplate objects for module id 0, finds them by database key and refreshes a
 * stored one in place from an incoming template. A second lookup returns a caller-given fallback
 * when the key is not stored.
 */
using ObsaTra.Model.Data;
using System.Collections.Generic;
using System.Diagnostics;

namespace ObsaTra.Model.Reservoir
{
    [System.Serializable]
    public class FlowCounterTemplateReservoir : SmartReservoir
    {
        public FlowCounterTemplateReservoir()
        {
            InitDictionary(new List<short> { 0 });
        }
        internal override void Update(SmartProduct? smartProduct, DBKey? dbKey)
        {
            if(smartProduct != null)
            {
                // Passing true means a missing key is logged, with a stack trace, before the copy
                // is tried.
                FlowCounterTemplate? fct = GetSmartProduct(dbKey, true);
                FlowCounterTemplate? source = smartProduct as FlowCounterTemplate;
                fct.Update(source);
                // Set after Update, so the stored template ends with the source's DeleteMeFlag.
                fct.DeleteMeFlag = source.DeleteMeFlag;
                if (testNachUpdate)
                    Util.TestNachUpdate(fct, smartProduct);
            }

        }
        public List<FlowCounterTemplate> GetSmartProducts()
        {
            List<FlowCounterTemplate> retValue = [];
            retValue.AddRange(GetSmartProducts<FlowCounterTemplate>());
            return retValue;
        }
        public FlowCounterTemplate? GetSmartProduct(DBKey? dBKey, bool logError = true)
        {
            if (DBUtilities.IsNullOrEmpty(dBKey))
                return null;
            List<FlowCounterTemplate> sourceSP = GetSmartProducts();
            // Linear scan over a fresh copy of the list; the first template whose DBKey equals the
            // key wins.
            foreach (FlowCounterTemplate sp in sourceSP)
            {
                if (sp.DBKey.Equals(dBKey))
                    return sp;
            }
            if (logError)
            {
                LogWriter.Instance.Log(MessageType.ERROR, "FlowCounterTemplate mit dem Key " + dBKey?.ToString() + " konnte nicht eingelesen werden!");
                StackTrace stackTrace = new ();
                LogWriter.Instance.Log(MessageType.ERROR, stackTrace.ToString());
            }
            return null;
        }
        public FlowCounterTemplate? GetSmartProduct(DBKey? dBKey, FlowCounterTemplate? fallback)
        {
            // Uses logError's default of true, so a miss is logged even though the fallback is
            // returned. Example: an unknown key with fallback F yields F plus two ERROR log
            // entries.
            FlowCounterTemplate? retValue = GetSmartProduct(dBKey);
            if (retValue != null)
                return retValue;
            return fallback;
        }
    }
}

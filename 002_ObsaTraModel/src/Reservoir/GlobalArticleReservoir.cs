/*
 * Keeps GlobalArticle objects for module id 0, finds them by database key and refreshes a stored
 * one in place from an incoming article.
 */
using ObsaTra.Model.Data;
using System.Collections.Generic;
using System.Diagnostics;

namespace ObsaTra.Model.Reservoir
{
    [System.Serializable]
    public class GlobalArticleReservoir : SmartReservoir
    {
        public GlobalArticleReservoir()
        {
            InitDictionary(new List<short> { 0 });
        }
        internal override void Update(SmartProduct? smartProduct, DBKey? dbKey)
        {
            if (smartProduct != null)
            {
                // Passing true means a key that is not stored is logged before the copy is tried.
                GlobalArticle? ga = GetSmartProduct(dbKey, true);
                GlobalArticle? source = smartProduct as GlobalArticle;
                ga.Update(source);
                // Set after Update, so the stored article ends with the source's DeleteMeFlag.
                ga.DeleteMeFlag = source.DeleteMeFlag;
                if (testNachUpdate)
                    Util.TestNachUpdate(ga, smartProduct);
            }
        }
        public List<GlobalArticle> GetSmartProducts()
        {
            List<GlobalArticle> retValue = [];
            retValue.AddRange(GetSmartProducts<GlobalArticle>());
            return retValue;
        }
        public GlobalArticle? GetSmartProduct(DBKey? dBKey, bool logError = true)
        {
            // No empty-key check comes before the scan, so a null or empty key is compared with
            // each stored key and, when none matches, logged as an error if logError is true.
            List<GlobalArticle> sourceSP = GetSmartProducts();
            foreach (GlobalArticle sp in sourceSP)
            {
                if (sp.DBKey.Equals(dBKey))
                    return sp;
            }
            if (logError)
            {
                LogWriter.Instance.Log(MessageType.ERROR, "GlobalArticle mit dem Key " + dBKey?.ToString() + " konnte nicht eingelesen werden!");
                StackTrace stackTrace = new ();
                LogWriter.Instance.Log(MessageType.ERROR, stackTrace.ToString());
            }
            return null;
        }
    }
}

/*
 * Keeps DrinkArticle objects for module id 0, finds them by database key or by article type and
 * refreshes a stored one in place from an incoming article. A second key lookup returns a
 * caller-given fallback when the key is not stored.
 */
using ObsaTra.Model.Data;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace ObsaTra.Model.Reservoir
{
    [System.Serializable]
    public class DrinkArticleReservoir : SmartReservoir
    {
        public DrinkArticleReservoir()
        {
            InitDictionary(new List<short> { 0 });
        }
        internal override void Update(SmartProduct? smartProduct, DBKey? dbKey)
        {
            if (smartProduct != null)
            {
                DrinkArticle? da = GetSmartProduct(dbKey, true);
                DrinkArticle? source = smartProduct as DrinkArticle;
                da.Update(source);
                // Set after Update, so the stored article ends with the source's DeleteMeFlag.
                da.DeleteMeFlag = source.DeleteMeFlag;
                if (testNachUpdate)
                    Util.TestNachUpdate(da, smartProduct);
            }
        }
        public DrinkArticle? GetSmartProduct(DBKey? dBKey, bool logError = true)
        {
            if (DBUtilities.IsNullOrEmpty(dBKey))
                return null;
            List<DrinkArticle> sourceSP = GetSmartProducts();
            foreach (DrinkArticle sp in sourceSP)
            {
                if (sp.DBKey.Equals(dBKey))
                    return sp;
            }
            if (logError)
            {
                // The message names the key, or says NULL when dBKey is null.
                if (dBKey != null)
                    LogWriter.Instance.Log(MessageType.ERROR, "DrinkArticle " + dBKey.ToString() + " konnte nicht eingelesen werden!");
                else
                    LogWriter.Instance.Log(MessageType.ERROR, "DrinkArticle NULL konnte nicht eingelesen werden!");
                StackTrace stackTrace = new ();
                LogWriter.Instance.Log(MessageType.ERROR, stackTrace.ToString());
            }
            return null;
        }
        public DrinkArticle? GetSmartProduct(DBKey? dBKey, DrinkArticle? fallback)
        {
            // Uses logError's default of true, so a miss is still logged before the fallback is
            // returned.
            DrinkArticle? retValue = GetSmartProduct(dBKey);
            if (retValue != null)
                return retValue;
            return fallback;
        }
        public List<DrinkArticle> GetSmartProducts()
        {
            List<DrinkArticle> retValue = [];
            retValue.AddRange(GetSmartProducts<DrinkArticle>());
            return retValue;
        }
        public List<DrinkArticle> GetSmartProducts(DrinkArticleTypeEnum status)
        {
            // Entries that are null are skipped before Type is compared.
            return [.. GetSmartProducts().Where(x => x is not null && x.Type == status)];
        }
    }
}

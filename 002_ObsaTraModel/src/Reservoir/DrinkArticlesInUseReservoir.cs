/*
 * Keeps DrinkArticlesInUse objects for module id 0, finds them by database key and refreshes a
 * stored one in place from an incoming one. Besides the values Update copies, the stored item is
 * given the source's drink article together with its module id.
 */
using ObsaTra.Model.Data;
using System.Collections.Generic;
using System.Diagnostics;

namespace ObsaTra.Model.Reservoir
{
    [System.Serializable]
    public class DrinkArticlesInUseReservoir : SmartReservoir
    {
        public DrinkArticlesInUseReservoir()
        {
            InitDictionary(new List<short> { 0 });
        }
        internal override void Update(SmartProduct? smartProduct, DBKey? dbKey)
        {
            if (smartProduct != null)
            {
                DrinkArticlesInUse? daiu = GetSmartProduct(dbKey, true);
                DrinkArticlesInUse? source = smartProduct as DrinkArticlesInUse;
                daiu.Update(source);
                // The drink article is handed over with the source's ModuleId in a separate call
                // after Update, so both reach the stored item together.
                daiu.SetDrinkArticle(source.DrinkArticle, source.ModuleId);
                daiu.DeleteMeFlag = source.DeleteMeFlag;
                if (testNachUpdate)
                    Util.TestNachUpdate(daiu, smartProduct);
            }
        }
        public List<DrinkArticlesInUse> GetSmartProducts()
        {
            List<DrinkArticlesInUse> retValue = [];
            retValue.AddRange(GetSmartProducts<DrinkArticlesInUse>());
            return retValue;
        }
        public DrinkArticlesInUse? GetSmartProduct(DBKey? dBKey, bool logError = true)
        {
            // A null or empty key returns null without logging.
            if (DBUtilities.IsNullOrEmpty(dBKey))
                return null;
            List<DrinkArticlesInUse> sourceSP = GetSmartProducts();
            // The list is a fresh copy; the first item whose DBKey equals the key is returned.
            foreach (DrinkArticlesInUse sp in sourceSP)
            {
                if (sp.DBKey.Equals(dBKey))
                    return sp;
            }
            if (logError)
            {
                LogWriter.Instance.Log(MessageType.ERROR, "DrinkArticlesInUse mit dem Key " + dBKey?.ToString() + " konnte nicht eingelesen werden!");
                StackTrace stackTrace = new ();
                LogWriter.Instance.Log(MessageType.ERROR, stackTrace.ToString());
            }
            return null;
        }
    }
}

/*
 * Keeps AdditionalValidArticle records grouped by module number in the per-module lists of the
 * base SmartReservoir. The constructor creates a list for each given module. GetSmartProduct scans
 * one module's list for a key. Update uses that lookup to find the stored item and copies an
 * incoming item's values into it. Because the stored instance is edited in place, other code
 * holding a reference to it sees the change.
 */
using ObsaTra.Model.Data;
using System.Diagnostics;


namespace ObsaTra.Model.Reservoir
{
    [Serializable()]
    public class AdditionalValidArticleReservoir : SmartReservoir
    {

        public AdditionalValidArticleReservoir(List<short> modules)
        {
            base.InitDictionary(modules);
        }


        public List<AdditionalValidArticle> GetSmartProducts(short moduleNr)
        {

            // A new list is built on every call, so callers can add to or remove from it without
            // touching the reservoir, though the items in it are the stored objects.
            List<AdditionalValidArticle> result = new List<AdditionalValidArticle>();
            result.AddRange(base.GetSmartProducts<AdditionalValidArticle>(moduleNr));
            return result;
        }

        public AdditionalValidArticle? GetSmartProduct(DBKey dBKey, bool logError = true)
        {
            if (DBUtilities.IsNullOrEmpty(dBKey))
            {
                return null;
            }
            foreach (SmartProduct item in base.myListDictionary[((short)dBKey.ModuleNr)])
            {
                if (item.DBKey.Equals(dBKey))
                {
                    return (item as AdditionalValidArticle);
                }
            }

            if (logError)
            {
                LogWriter.Instance.Log(MessageType.ERROR, "AdditionalValidArticle mit dem Key " + dBKey.ToString() + " konnte nicht eingelesen werden!");
                StackTrace st = new StackTrace();
                LogWriter.Instance.Log(MessageType.ERROR, st.ToString());
            }
            return null;
        }

        internal override void Update(SmartProduct smartProduct, DBKey dbKey)
        {
            if (smartProduct != null)
            {

                AdditionalValidArticle original = GetSmartProduct(dbKey, true);

                AdditionalValidArticle other = smartProduct as AdditionalValidArticle;

                original.Update(other);
                original.SetDrinkArticle(other.DrinkArticle);
                original.SetKey(other.Key);
                original.DeleteMeFlag = other.DeleteMeFlag;

                if (testNachUpdate)
                {
                    Util.TestNachUpdate(original, smartProduct);
                }
            }
        }
    }
}

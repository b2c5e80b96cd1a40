/*
 * Keeps BonParserCash records for each module number in SmartReservoir's lists. Callers can list
 * one module's records or look one up by key. Update finds the stored record for a key and copies
 * an incoming record's values and delete flag into it.
 */
using ObsaTra.Model.Data;
using System.Diagnostics;


namespace ObsaTra.Model.Reservoir
{
    [Serializable()]
    public class BonParserCashReservoir : SmartReservoir
    {

        public BonParserCashReservoir(List<short> modules)
        {
            base.InitDictionary(modules);
        }


        public List<BonParserCash> GetSmartProducts(short moduleNr)
        {

            List<BonParserCash> result = new List<BonParserCash>();
            result.AddRange(base.GetSmartProducts<BonParserCash>(moduleNr));
            return result;
        }

        public BonParserCash? GetSmartProduct(DBKey dBKey, bool logError = true)
        {
            if (DBUtilities.IsNullOrEmpty(dBKey))
            {
                return null;
            }
            // Lookup cost grows with the number of records in the module, since each item's key is
            // compared in turn; items of other modules are never examined.
            foreach (SmartProduct item in base.myListDictionary[((short)dBKey.ModuleNr)])
            {
                if (item.DBKey.Equals(dBKey))
                {
                    return (item as BonParserCash);
                }
            }

            if (logError)
            {
                LogWriter.Instance.Log(MessageType.ERROR, "BonParserCash mit dem Key " + dBKey.ToString() + " konnte nicht eingelesen werden!");
                StackTrace st = new StackTrace();
                LogWriter.Instance.Log(MessageType.ERROR, st.ToString());
            }
            return null;
        }

        internal override void Update(SmartProduct smartProduct, DBKey dbKey)
        {
            if (smartProduct != null)
            {

                BonParserCash original = GetSmartProduct(dbKey, true);

                BonParserCash other = smartProduct as BonParserCash;

                original.Update(other);
                original.DeleteMeFlag = other.DeleteMeFlag;

                // The check with Util.TestNachUpdate runs only when the inherited testNachUpdate
                // flag is set, after all values are copied.
                if (testNachUpdate)
                {
                    Util.TestNachUpdate(original, smartProduct);
                }
            }
        }
    }
}

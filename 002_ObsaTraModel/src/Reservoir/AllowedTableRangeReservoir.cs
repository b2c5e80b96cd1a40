/*
 * Stores AllowedTableRange records per module number on top of SmartReservoir, and offers typed
 * listing, lookup by key and in-place update of a stored record from an incoming one. Update
 * depends on GetSmartProduct to find the record already held under the same key.
 */
using ObsaTra.Model.Data;
using System.Diagnostics;


namespace ObsaTra.Model.Reservoir
{
    [Serializable()]
    public class AllowedTableRangeReservoir : SmartReservoir
    {

        public AllowedTableRangeReservoir(List<short> modules)
        {
            base.InitDictionary(modules);
        }

        internal override void Update(SmartProduct smartProduct, DBKey dbKey)
        {
            if (smartProduct != null)
            {

                AllowedTableRange original = GetSmartProduct(dbKey, true);

                AllowedTableRange other = smartProduct as AllowedTableRange;

                original.Update(other);
                original.DeleteMeFlag = other.DeleteMeFlag;

                if (testNachUpdate)
                {
                    Util.TestNachUpdate(original, smartProduct);
                }
            }
        }


        public List<AllowedTableRange> GetSmartProducts(short moduleNr)
        {

            List<AllowedTableRange> result = new List<AllowedTableRange>();
            result.AddRange(base.GetSmartProducts<AllowedTableRange>(moduleNr));
            return result;
        }

        public AllowedTableRange? GetSmartProduct(DBKey dBKey, bool logError = true)
        {
            if (DBUtilities.IsNullOrEmpty(dBKey))
            {
                return null;
            }
            // Only the list of the key's own module is searched, so a key with ModuleNr 3 cannot
            // match a record stored under module 5; with duplicate keys the first one in the list
            // is returned.
            foreach (SmartProduct item in base.myListDictionary[((short)dBKey.ModuleNr)])
            {
                if (item.DBKey.Equals(dBKey))
                {
                    return (item as AllowedTableRange);
                }
            }

            if (logError)
            {
                // A miss logs the key and the current call stack when logError is true, then
                // yields null.
                LogWriter.Instance.Log(MessageType.ERROR, "AllowedTableRange mit dem Key " + dBKey.ToString() + " konnte nicht eingelesen werden!");
                StackTrace st = new StackTrace();
                LogWriter.Instance.Log(MessageType.ERROR, st.ToString());
            }
            return null;
        }
    }
}

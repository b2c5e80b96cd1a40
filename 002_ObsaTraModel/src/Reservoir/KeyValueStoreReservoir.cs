/*
 * Holds KeyValueStore entries in a single list under module number 0 of SmartReservoir, not one
 * list per module. GetSmartProducts returns all entries as a new typed list, and GetSmartProduct
 * scans that list for a key. Update copies an incoming entry's values and delete flag into the
 * stored entry with the same key.
 */
using ObsaTra.Model.Data;
using System.Diagnostics;


namespace ObsaTra.Model.Reservoir
{
    [Serializable()]
    public class KeyValueStoreReservoir : SmartReservoir
    {

        public KeyValueStoreReservoir() : base()
        {
            // Only module 0 is registered, so all entries share that one list.
            List<short> m = new List<short>();
            m.Add(0);
            base.InitDictionary(m);
        }

        internal override void Update(SmartProduct smartProduct, DBKey dbKey)
        {
            if (smartProduct != null)
            {

                KeyValueStore original = GetSmartProduct(dbKey, true);

                KeyValueStore other = smartProduct as KeyValueStore;

                original.Update(other);
                original.DeleteMeFlag = other.DeleteMeFlag;

                if (testNachUpdate)
                {
                    Util.TestNachUpdate(original, smartProduct);
                }
            }
        }

        public List<KeyValueStore> GetSmartProducts()
        {
            List<KeyValueStore> result = new List<KeyValueStore>();
            result.AddRange(base.GetSmartProducts<KeyValueStore>(false));
            return result;
        }

        public KeyValueStore? GetSmartProduct(DBKey dBKey, bool logError = true)
        {
            if (DBUtilities.IsNullOrEmpty(dBKey))
            {
                return null;
            }
            // The search runs over a fresh copy from GetSmartProducts, and the key's ModuleNr is
            // not used to pick a list.
            foreach (KeyValueStore item in GetSmartProducts())
            {
                if (item.DBKey.Equals(dBKey))
                {
                    return item;
                }
            }

            if (logError)
            {
                LogWriter.Instance.Log(MessageType.ERROR, "KeyValueStore mit dem Key " + dBKey.ToString() + " konnte nicht eingelesen werden!");
                StackTrace st = new StackTrace();
                LogWriter.Instance.Log(MessageType.ERROR, st.ToString());
            }
            return null;
        }
    }
}

/*
 * Holds AutoCleanerConfig records per module in the base SmartReservoir lists. Callers can list a
 * module's records, fetch one by key, or overwrite a stored record with the values of an incoming
 * one. The lookup searches only the module named in the key.
 */
using ObsaTra.Model.Data;
using System.Diagnostics;


namespace ObsaTra.Model.Reservoir
{
    [Serializable()]
    public class AutoCleanerConfigReservoir : SmartReservoir
    {

        public AutoCleanerConfigReservoir(List<short> modules)
        {
            base.InitDictionary(modules);
        }


        public List<AutoCleanerConfig> GetSmartProducts(short moduleNr)
        {

            List<AutoCleanerConfig> result = new List<AutoCleanerConfig>();
            result.AddRange(base.GetSmartProducts<AutoCleanerConfig>(moduleNr));
            return result;
        }

        public AutoCleanerConfig? GetSmartProduct(DBKey dBKey, bool logError = true)
        {
            if (DBUtilities.IsNullOrEmpty(dBKey))
            {
                return null;
            }
            foreach (SmartProduct item in base.myListDictionary[((short)dBKey.ModuleNr)])
            {
                if (item.DBKey.Equals(dBKey))
                {
                    return (item as AutoCleanerConfig);
                }
            }

            if (logError)
            {
                LogWriter.Instance.Log(MessageType.ERROR, "AutoCleanerConfig mit dem Key " + dBKey.ToString() + " konnte nicht eingelesen werden!");
                StackTrace st = new StackTrace();
                LogWriter.Instance.Log(MessageType.ERROR, st.ToString());
            }
            return null;
        }

        internal override void Update(SmartProduct smartProduct, DBKey dbKey)
        {
            if (smartProduct != null)
            {

                AutoCleanerConfig original = GetSmartProduct(dbKey, true);

                AutoCleanerConfig other = smartProduct as AutoCleanerConfig;

                // Update is called with a second argument of true, as in
                // BaseLoadSwitcherReservoir; the delete flag is copied separately after it, so its
                // final value comes from the incoming record.
                original.Update(other, true);
                original.DeleteMeFlag = other.DeleteMeFlag;

                // When the inherited testNachUpdate flag is set, Util.TestNachUpdate receives the
                // updated stored record and the incoming one.
                if (testNachUpdate)
                {
                    Util.TestNachUpdate(original, smartProduct);
                }
            }
        }
    }
}

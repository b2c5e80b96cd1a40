/*
 * Stores BaseLoadSwitcher records in per-module lists inherited from SmartReservoir, with typed
 * listing, lookup by key, and an Update that overwrites the stored record found under a key with
 * an incoming record's values. Because the stored object is changed rather than replaced,
 * references to it held elsewhere stay valid.
 */
using ObsaTra.Model.Data;
using System.Diagnostics;


namespace ObsaTra.Model.Reservoir
{
    [Serializable()]
    public class BaseLoadSwitcherReservoir : SmartReservoir
    {

        public BaseLoadSwitcherReservoir(List<short> modules)
        {
            base.InitDictionary(modules);
        }


        public List<BaseLoadSwitcher> GetSmartProducts(short moduleNr)
        {

            // Returns a fresh list on each call; adding to or removing from it does not change the
            // reservoir, but changing an item does.
            List<BaseLoadSwitcher> result = new List<BaseLoadSwitcher>();
            result.AddRange(base.GetSmartProducts<BaseLoadSwitcher>(moduleNr));
            return result;
        }

        public BaseLoadSwitcher? GetSmartProduct(DBKey dBKey, bool logError = true)
        {
            if (DBUtilities.IsNullOrEmpty(dBKey))
            {
                return null;
            }
            foreach (SmartProduct item in base.myListDictionary[((short)dBKey.ModuleNr)])
            {
                if (item.DBKey.Equals(dBKey))
                {
                    return (item as BaseLoadSwitcher);
                }
            }

            if (logError)
            {
                // A failed lookup logs the key followed by the call stack, which shows which
                // caller asked.
                LogWriter.Instance.Log(MessageType.ERROR, "BaseLoadSwitcher mit dem Key " + dBKey.ToString() + " konnte nicht eingelesen werden!");
                StackTrace st = new StackTrace();
                LogWriter.Instance.Log(MessageType.ERROR, st.ToString());
            }
            return null;
        }

        internal override void Update(SmartProduct smartProduct, DBKey dbKey)
        {
            if (smartProduct != null)
            {

                BaseLoadSwitcher original = GetSmartProduct(dbKey, true);

                BaseLoadSwitcher other = smartProduct as BaseLoadSwitcher;

                original.Update(other, true);
                original.DeleteMeFlag = other.DeleteMeFlag;

                if (testNachUpdate)
                {
                    Util.TestNachUpdate(original, smartProduct);
                }
            }
        }
    }
}

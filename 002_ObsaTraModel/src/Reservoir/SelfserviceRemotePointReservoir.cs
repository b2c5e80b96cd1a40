/*
 * Keeps SelfserviceRemotePoint records per module in SmartReservoir lists, with typed listing,
 * lookup by key and in-place Update. Unlike the other per-module reservoirs here, the lookup
 * matches keys field by field instead of through DBKey.Equals.
 */
using ObsaTra.Model.Data;
using System.Diagnostics;


namespace ObsaTra.Model.Reservoir
{
    [Serializable()]
    public class SelfserviceRemotePointReservoir : SmartReservoir
    {

        public SelfserviceRemotePointReservoir(List<short> modules)
        {
            base.InitDictionary(modules);
        }


        public List<SelfserviceRemotePoint> GetSmartProducts(short moduleNr)
        {

            List<SelfserviceRemotePoint> result = new List<SelfserviceRemotePoint>();
            result.AddRange(base.GetSmartProducts<SelfserviceRemotePoint>(moduleNr));
            return result;
        }

        public SelfserviceRemotePoint? GetSmartProduct(DBKey dBKey, bool logError = true)
        {
            if (DBUtilities.IsNullOrEmpty(dBKey))
            {
                return null;
            }
            foreach (SmartProduct item in base.myListDictionary[((short)dBKey.ModuleNr)])
            {
                // The key's ModuleNr picks the list, and then only Key1, Key2 and Key3 are
                // compared. Any other part of DBKey takes no part in the match, so the first item
                // in that module with the same three values is returned.
                if (item.DBKey.Key1.Equals(dBKey.Key1) && item.DBKey.Key2.Equals(dBKey.Key2) && item.DBKey.Key3.Equals(dBKey.Key3))
                {
                    return (item as SelfserviceRemotePoint);
                }
            }

            if (logError)
            {
                // The miss is logged with the key and call stack only when logError is true; null
                // is returned either way.
                LogWriter.Instance.Log(MessageType.ERROR, "SelfserviceRemotePoint mit dem Key " + dBKey.ToString() + " konnte nicht eingelesen werden!");
                StackTrace st = new StackTrace();
                LogWriter.Instance.Log(MessageType.ERROR, st.ToString());
            }
            return null;
        }


        internal override void Update(SmartProduct smartProduct, DBKey dbKey)
        {
            if (smartProduct != null)
            {

                SelfserviceRemotePoint original = GetSmartProduct(dbKey, true);

                SelfserviceRemotePoint? other = smartProduct as SelfserviceRemotePoint;

                original.Update(other);
                original.DeleteMeFlag = other.DeleteMeFlag;

                if (testNachUpdate)
                {
                    Util.TestNachUpdate(original, smartProduct);
                }
            }
        }
    }
}

/*
 * Stores LockGroup records in a single list under module 0 of SmartReservoir and provides listing,
 * lookup by key and an in-place Update. Update copies the general values and the delete flag, then
 * assigns Name and Description directly from the incoming group.
 */
using ObsaTra.Model.Data;
using System.Diagnostics;


namespace ObsaTra.Model.Reservoir
{
    [Serializable()]
    public class LockGroupReservoir : SmartReservoir
    {

        public LockGroupReservoir() : base()
        {
            List<short> m = new List<short>();
            m.Add(0);
            base.InitDictionary(m);
        }

        internal override void Update(SmartProduct smartProduct, DBKey dbKey)
        {
            if (smartProduct != null)
            {

                LockGroup original = GetSmartProduct(dbKey, true);

                LockGroup other = smartProduct as LockGroup;

                original.Update(other);
                original.DeleteMeFlag = other.DeleteMeFlag;
                // Name and Description are assigned after the general Update, so the incoming
                // group's values for them are the ones kept.
                original.Name = other.Name;
                original.Description = other.Description;

                if (testNachUpdate)
                {
                    Util.TestNachUpdate(original, smartProduct);
                }
            }
        }

        public List<LockGroup> GetSmartProducts()
        {
            List<LockGroup> result = new List<LockGroup>();
            result.AddRange(base.GetSmartProducts<LockGroup>(false));
            return result;
        }

        public LockGroup? GetSmartProduct(DBKey dBKey, bool logError = true)
        {
            if (DBUtilities.IsNullOrEmpty(dBKey))
            {
                return null;
            }
            // Each lookup first builds a new list of all groups and then compares keys in order;
            // the first match is returned.
            foreach (LockGroup item in GetSmartProducts())
            {
                if (item.DBKey.Equals(dBKey))
                {
                    return item;
                }
            }

            if (logError)
            {
                LogWriter.Instance.Log(MessageType.ERROR, "LockGroup mit dem Key " + dBKey.ToString() + " konnte nicht eingelesen werden!");
                StackTrace st = new StackTrace();
                LogWriter.Instance.Log(MessageType.ERROR, st.ToString());
            }
            return null;
        }
    }
}

/*
 * Stores UserGroup records in one list under module 0 of SmartReservoir, with listing of all
 * groups, lookup by key, and an Update that changes the stored group in place. Besides the general
 * values and the delete flag, Update copies the three lock group links LockGroup1 to LockGroup3
 * from the incoming group.
 */
using ObsaTra.Model.Data;
using System.Diagnostics;


namespace ObsaTra.Model.Reservoir
{
    [Serializable()]
    public class UserGroupReservoir : SmartReservoir
    {

        public UserGroupReservoir() : base()
        {
            List<short> m = new List<short>();
            m.Add(0);
            base.InitDictionary(m);
        }

        internal override void Update(SmartProduct smartProduct, DBKey dbKey)
        {
            if (smartProduct != null)
            {

                UserGroup original = GetSmartProduct(dbKey, true);

                UserGroup other = smartProduct as UserGroup;

                original.Update(other);
                original.DeleteMeFlag = other.DeleteMeFlag;
                // The lock group links are plain assignments made after the general Update, so the
                // stored group ends with the incoming group's three links.
                original.LockGroup1 = other.LockGroup1;
                original.LockGroup2 = other.LockGroup2;
                original.LockGroup3 = other.LockGroup3;

                if (testNachUpdate)
                {
                    Util.TestNachUpdate(original, smartProduct);
                }
            }
        }

        public List<UserGroup> GetSmartProducts()
        {
            List<UserGroup> result = new List<UserGroup>();
            result.AddRange(base.GetSmartProducts<UserGroup>(false));
            return result;
        }

        public UserGroup? GetSmartProduct(DBKey dBKey, bool logError = true)
        {
            if (DBUtilities.IsNullOrEmpty(dBKey))
            {
                return null;
            }
            // The module number inside the key is ignored; every group in the single list is
            // compared in turn.
            foreach (UserGroup item in GetSmartProducts())
            {
                if (item.DBKey.Equals(dBKey))
                {
                    return item;
                }
            }

            if (logError)
            {
                LogWriter.Instance.Log(MessageType.ERROR, "UserGroup mit dem Key " + dBKey.ToString() + " konnte nicht eingelesen werden!");
                StackTrace st = new StackTrace();
                LogWriter.Instance.Log(MessageType.ERROR, st.ToString());
            }
            return null;
        }
    }
}

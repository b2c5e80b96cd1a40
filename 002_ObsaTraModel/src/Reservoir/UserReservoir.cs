/*
 * Keeps User records in one list under module 0 of SmartReservoir, offering a list of all users,
 * lookup by key, and an in-place Update that also sets the user's UserGroup through SetUserGroup.
 * A failed lookup is logged with the key only, without a call stack.
 */
using ObsaTra.Model.Data;


namespace ObsaTra.Model.Reservoir
{
    [Serializable()]
    public class UserReservoir : SmartReservoir
    {

        public UserReservoir() : base()
        {
            List<short> m = new List<short>();
            m.Add(0);
            base.InitDictionary(m);
        }

        internal override void Update(SmartProduct smartProduct, DBKey dbKey)
        {
            if (smartProduct != null)
            {

                User original = GetSmartProduct(dbKey, true);

                User other = smartProduct as User;

                original.Update(other);
                // The user group is set after the general Update, so the stored user ends with the
                // incoming user's UserGroup.
                original.SetUserGroup(other.UserGroup);
                original.DeleteMeFlag = other.DeleteMeFlag;

                if (testNachUpdate)
                {
                    Util.TestNachUpdate(original, smartProduct);
                }
            }
        }

        public List<User> GetSmartProducts()
        {
            List<User> result = new List<User>();
            // Each call returns a new list; the users in it are the stored objects.
            result.AddRange(base.GetSmartProducts<User>(false));
            return result;
        }

        public User? GetSmartProduct(DBKey dBKey, bool logError = true)
        {
            if (DBUtilities.IsNullOrEmpty(dBKey))
            {
                return null;
            }
            foreach (User item in GetSmartProducts())
            {
                if (item.DBKey.Equals(dBKey))
                {
                    return item;
                }
            }

            if (logError)
            {
                LogWriter.Instance.Log(MessageType.ERROR, "User mit dem Key " + dBKey.ToString() + " konnte nicht eingelesen werden!");
            }
            return null;
        }
    }
}

/*
 * Keeps DefaultUser entries grouped by module number in the base SmartReservoir's
 * myListDictionary. Callers get a module's users as a new typed list, or a single user by DBKey or
 * by the pair of Type and LockIndex. Failed single lookups log an error and a stack trace unless
 * logError is false. Update finds the stored user by DBKey and writes the incoming data into that
 * object in place.
 */
using ObsaTra.Model.Data;
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace ObsaTra.Model.Reservoir
{
    /// <summary>
    /// The constructor passes the module numbers to the base InitDictionary, and lookups later
    /// index myListDictionary by these numbers.
    /// </summary>
    [Serializable]
    public class DefaultUserReservoir : SmartReservoir
    {
        public DefaultUserReservoir(List<short> modules)
        {
            InitDictionary(modules);
        }

        /// <summary>
        /// Returns a List of <see cref="DefaultUser"/> of a Module or an empty List if <param name="moduleNr"/> doesn't exists
        /// </summary>
        public List<DefaultUser> GetSmartProducts(short moduleNr)
        {
            // A fresh list is returned each call, so changing it leaves the stored module list
            // untouched.
            List<DefaultUser> defaultUsers = new List<DefaultUser>();
            defaultUsers.AddRange(base.GetSmartProducts<DefaultUser>(moduleNr));

            return defaultUsers;
        }

        /// <summary>
        /// Returns a SmartProduct of a Module or null if <param name="dBKey"/> doesn't exists
        /// </summary>
        /// <param name="dBKey">The key-object that identifies the SmartProduct in the List-Dictionary</param>
        public DefaultUser GetSmartProduct(DBKey dBKey, bool logError = true)
        {
            // A null or empty key returns null without a log entry.
            if (DBUtilities.IsNullOrEmpty(dBKey))
            {
                return null;
            }

            List<SmartProduct> defaultUserList = myListDictionary[dBKey.ModuleNr];
            foreach (SmartProduct sp in defaultUserList)
            {
                if (sp.DBKey.Equals(dBKey))
                {
                    return sp as DefaultUser;
                }
            }

            if (logError)
            {
                LogWriter.Instance.Log(MessageType.ERROR, "DefaultUser mit dem Key " + dBKey.ToString() + " konnte nicht eingelesen werden!");
                StackTrace st = new StackTrace();
                LogWriter.Instance.Log(MessageType.ERROR, st.ToString());
            }
            return null;
        }

        public DefaultUser GetSmartProduct(short moduleNr, int type, int lockIndex, bool logError = true)
        {
            // int.MinValue in either argument counts as unset and returns null without logging.
            if (type == int.MinValue || lockIndex == int.MinValue)
            {
                return null;
            }

            List<DefaultUser> smartProdcts = GetSmartProducts(moduleNr);
            foreach (DefaultUser sp in smartProdcts)
            {
                // The stored Type is cast to int for the comparison. For example, type 1 with
                // lockIndex 3 returns the first user in the module whose Type casts to 1 and whose
                // LockIndex is 3.
                if ((int)sp.Type == type &&
                    sp.LockIndex == lockIndex)
                {
                    return sp;
                }
            }

            if (logError)
            {
                LogWriter.Instance.Log(MessageType.ERROR, "DefaultUser mit dem Type/index " + type.ToString() + "/" + lockIndex.ToString() + " konnte nicht eingelesen werden!");
                StackTrace st = new StackTrace();
                LogWriter.Instance.Log(MessageType.ERROR, st.ToString());
            }
            return null;
        }

        internal override void Update(SmartProduct smartProduct, DBKey dbKey)
        {
            if (null == smartProduct)
            {
                return;
            }
            // The stored user is found by dbKey with logging on. Only the general Update and the
            // delete flag are applied before the optional test.
            DefaultUser target = GetSmartProduct(dbKey);
            DefaultUser source = smartProduct as DefaultUser;
            target.Update(source);

            target.DeleteMeFlag = source.DeleteMeFlag;
            if (testNachUpdate)
            {
                Util.TestNachUpdate(target, smartProduct);
            }
        }

    }
}

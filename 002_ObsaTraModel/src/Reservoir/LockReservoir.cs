/*
 * Keeps Lock entries grouped by module number in the base SmartReservoir's myListDictionary. A
 * lock can be found by DBKey, by the pair of Type and LockIndex, or by RowID, each returning the
 * first match or null. A miss is logged with a stack trace when logError is true. Update applies
 * the incoming lock's data and delete flag to the stored object in place.
 */
using ObsaTra.Model.Data;
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace ObsaTra.Model.Reservoir
{

    /// <summary>
    /// The constructor passes the module numbers to the base InitDictionary, and lookups later
    /// index myListDictionary by ModuleNr.
    /// </summary>
    [Serializable]
    public class LockReservoir : SmartReservoir
    {
        public LockReservoir(List<short> modules)
        {
            InitDictionary(modules);
        }

        /// <summary>
        /// Returns a List of <see cref="Lock"/> of a Module or an empty List if <param name="moduleNr"/> doesn't exists
        /// </summary>
        public List<Lock> GetSmartProducts(short moduleNr)
        {
            // A new list is returned each call, so callers can change it without affecting the
            // stored module list.
            List<Lock> locks = new List<Lock>();
            locks.AddRange(base.GetSmartProducts<Lock>(moduleNr));

            return locks;
        }

        /// <summary>
        /// Returns a SmartProduct of a Module or null if <param name="dBKey"/> doesn't exists
        /// </summary>
        /// <param name="dBKey">The key-object that identifies the SmartProduct in the List-Dictionary</param>
        public Lock GetSmartProduct(DBKey dBKey, bool logError = true)
        {
            // A null or empty key returns null without a log entry.
            if (DBUtilities.IsNullOrEmpty(dBKey))
            {
                return null;
            }

            List<SmartProduct> defaultLockList = myListDictionary[dBKey.ModuleNr];
            foreach (SmartProduct sp in defaultLockList)
            {
                if (sp.DBKey.Equals(dBKey))
                {
                    return sp as Lock;
                }
            }

            if (logError)
            {
                LogWriter.Instance.Log(MessageType.ERROR, "Lock mit dem Key " + dBKey.ToString() + " konnte nicht eingelesen werden!");
                StackTrace st = new StackTrace();
                LogWriter.Instance.Log(MessageType.ERROR, st.ToString());
            }
            return null;
        }

        public Lock GetSmartProduct(short moduleNr, LockTypeEnum type, int lockIndex, bool logError = true)
        {
            // LOCK_TYPE_UNKNOWN or int.MinValue marks an unset argument and returns null without
            // logging. Otherwise the first lock in the module with equal Type and LockIndex is
            // returned.
            if (type == LockTypeEnum.LOCK_TYPE_UNKNOWN ||
                lockIndex == int.MinValue)
            {
                return null;
            }

            List<Lock> locks = GetSmartProducts(moduleNr);
            foreach (Lock sp in locks)
            {
                if (sp.Type == type &&
                    sp.LockIndex == lockIndex)
                {
                    return sp;
                }
            }

            if (logError)
            {
                LogWriter.Instance.Log(MessageType.ERROR, "Lock mit dem Type/index " + type.ToString() + "/" + lockIndex.ToString() + " konnte nicht eingelesen werden!");
                StackTrace st = new StackTrace();
                LogWriter.Instance.Log(MessageType.ERROR, st.ToString());
            }
            return null;
        }

        /// <summary>
        /// RowID alone identifies the lock here. No value counts as unset, so every rowID is
        /// searched, and a miss is logged when logError is true.
        /// </summary>
        public Lock GetSmartProductByRowId(short moduleNr, int rowID, bool logError = true)
        {
            List<Lock> locks = GetSmartProducts(moduleNr);
            foreach (Lock sp in locks)
            {
                if (sp.RowID == rowID)
                {
                    return sp;
                }
            }

            if (logError)
            {
                LogWriter.Instance.Log(MessageType.ERROR, "Lock mit der RowID " + rowID.ToString() + " konnte nicht eingelesen werden!");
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
            // Only the general Update and the delete flag are applied to the stored lock before
            // the optional test.
            Lock target = GetSmartProduct(dbKey);
            Lock source = smartProduct as Lock;
            target.Update(source);

            target.DeleteMeFlag = source.DeleteMeFlag;

            if (testNachUpdate)
            {
                Util.TestNachUpdate(target, smartProduct);
            }
        }
    }
}

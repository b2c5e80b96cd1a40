using ObsaTra.Model.Data;
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace ObsaTra.Model.Reservoir
{

    /// <summary>
    /// Store of cleaners, one list per module.
    /// </summary>
    [Serializable]
    public class MaxCleanerReservoir : SmartReservoir
    {
        public MaxCleanerReservoir(List<short> modules)
        {
            InitDictionary(modules);
        }

        /// <summary>
        /// Returns a List of <see cref="MaxCleaner"/> of a Module or an empty List if <param name="moduleNr"/> doesn't exists
        /// </summary>
        public List<MaxCleaner> GetSmartProducts(short moduleNr)
        {
            List<MaxCleaner> maxCleaners = new List<MaxCleaner>();
            maxCleaners.AddRange(base.GetSmartProducts<MaxCleaner>(moduleNr));

            return maxCleaners;
        }

        /// <summary>
        /// Returns a SmartProduct of a Module or null if <param name="dBKey"/> doesn't exists
        /// </summary>
        /// <param name="dBKey">The key-object that identifies the SmartProduct in the List-Dictionary</param>
        public MaxCleaner GetSmartProduct(DBKey dBKey, bool logError = true)
        {
            if (DBUtilities.IsNullOrEmpty(dBKey))
            {
                return null;
            }

            // Throws if the module number was not registered in the constructor.
            List<SmartProduct> maxCleanerList = myListDictionary[dBKey.ModuleNr];
            foreach (SmartProduct sp in maxCleanerList)
            {
                if (sp.DBKey.Equals(dBKey))
                {
                    // Returns null if the matching entry is not a MaxCleaner.
                    return sp as MaxCleaner;
                }
            }

            if (logError)
            {
                LogWriter.Instance.Log(MessageType.ERROR, "MaxCleaner mit dem Key " + dBKey.ToString() + " konnte nicht eingelesen werden!");
                StackTrace st = new StackTrace();
                LogWriter.Instance.Log(MessageType.ERROR, st.ToString());
            }
            return null;
        }

        /// <summary>
        /// Overwrites the stored cleaner in place; a null source is ignored.
        /// </summary>
        internal override void Update(SmartProduct smartProduct, DBKey dbKey)
        {
            if (null == smartProduct)
            {
                return;
            }
            // Throws if no cleaner has this key, because the result is not null-checked.
            MaxCleaner target = GetSmartProduct(dbKey);
            MaxCleaner source = smartProduct as MaxCleaner;
            // The update is called with true as its second argument, as for keg switchers.
            target.Update(source, true);

            target.DeleteMeFlag = source.DeleteMeFlag;

            if (testNachUpdate)
            {
                Util.TestNachUpdate(target, smartProduct);
            }

        }
    }
}

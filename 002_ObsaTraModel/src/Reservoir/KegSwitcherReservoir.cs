using ObsaTra.Model.Data;
using System;
using System.Collections.Generic;
using System.Diagnostics;



namespace ObsaTra.Model.Reservoir
{
    /// <summary>
    /// Store of keg switchers, one list per module.
    /// </summary>
    [Serializable]
    public class KegSwitcherReservoir : SmartReservoir
    {
        public KegSwitcherReservoir(List<short> modules)
        {
            InitDictionary(modules);
        }

        /// <summary>
        /// Returns a List of <see cref="KegSwitcher"/> of a Module or an empty List if <param name="moduleNr"/> doesn't exists
        /// </summary>
        public List<KegSwitcher> GetSmartProducts(short moduleNr)
        {
            List<KegSwitcher> kegSwitchers = new List<KegSwitcher>();
            kegSwitchers.AddRange(base.GetSmartProducts<KegSwitcher>(moduleNr));

            return kegSwitchers;
        }

        /// <summary>
        /// Returns a SmartProduct of a Module or null if <param name="dBKey"/> doesn't exists
        /// </summary>
        /// <param name="dBKey">The key-object that identifies the SmartProduct in the List-Dictionary</param>
        public KegSwitcher GetSmartProduct(DBKey dBKey, bool logError = true)
        {
            if (DBUtilities.IsNullOrEmpty(dBKey))
            {
                return null;
            }

            // Throws if the module number was not registered in the constructor.
            List<SmartProduct> kegSwitcherList = myListDictionary[dBKey.ModuleNr];

            foreach (SmartProduct sp in kegSwitcherList)
            {
                if (sp.DBKey.Equals(dBKey))
                {
                    // Returns null if the matching entry is not a KegSwitcher.
                    return sp as KegSwitcher;
                }
            }

            if (logError)
            {
                LogWriter.Instance.Log(MessageType.ERROR, "KegSwitcher mit dem Key " + dBKey.ToString() + " konnte nicht eingelesen werden!");
                StackTrace st = new StackTrace();
                LogWriter.Instance.Log(MessageType.ERROR, st.ToString());
            }
            return null;
        }

        /// <summary>
        /// Overwrites the stored switcher in place; a null source is ignored.
        /// </summary>
        internal override void Update(SmartProduct smartProduct, DBKey dbKey)
        {
            if (null == smartProduct)
            {
                return;
            }
            // Throws if no switcher has this key, because the result is not null-checked.
            KegSwitcher target = GetSmartProduct(dbKey);
            KegSwitcher source = smartProduct as KegSwitcher;
            // Unlike most stores here, the update is called with true as its second argument.
            target.Update(source, true);

            target.DeleteMeFlag = source.DeleteMeFlag;

            if (testNachUpdate)
            {
                Util.TestNachUpdate(target, smartProduct);
            }

        }
    }
}

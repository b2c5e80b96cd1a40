using ObsaTra.Model.Data;
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace ObsaTra.Model.Reservoir
{

    /// <summary>
    /// Store of InforCash till links, one list per module.
    /// </summary>
    [Serializable]
    public class InforCashReservoir : SmartReservoir
    {
        public InforCashReservoir(List<short> modules)
        {
            InitDictionary(modules);
        }

        /// <summary>
        /// Returns a List of <see cref="InforCash"/> of a Module or an empty List if <param name="moduleNr"/> doesn't exists
        /// </summary>
        public List<InforCash> GetSmartProducts(short moduleNr)
        {
            List<InforCash> inforCashes = new List<InforCash>();
            inforCashes.AddRange(base.GetSmartProducts<InforCash>(moduleNr));

            return inforCashes;
        }

        /// <summary>
        /// Returns a SmartProduct of a Module or null if <param name="dBKey"/> doesn't exists
        /// </summary>
        /// <param name="dBKey">The key-object that identifies the SmartProduct in the List-Dictionary</param>
        public InforCash GetSmartProduct(DBKey dBKey, bool logError = true)
        {
            if (DBUtilities.IsNullOrEmpty(dBKey))
            {
                return null;
            }

            // Throws if the module number was not registered in the constructor.
            List<SmartProduct> inforCashList = myListDictionary[dBKey.ModuleNr];
            foreach (SmartProduct sp in inforCashList)
            {
                if (sp.DBKey.Equals(dBKey))
                {
                    // Returns null if the matching entry is not an InforCash.
                    return sp as InforCash;
                }
            }

            if (logError)
            {
                LogWriter.Instance.Log(MessageType.ERROR, "InforCash mit dem Key " + dBKey.ToString() + " konnte nicht eingelesen werden!");
                StackTrace st = new StackTrace();
                LogWriter.Instance.Log(MessageType.ERROR, st.ToString());
            }
            return null;
        }
        #region SmartProduct_Methoden

        /// <summary>
        /// Overwrites the stored entry in place; a null source is ignored.
        /// </summary>
        internal override void Update(SmartProduct smartProduct, DBKey dbKey)
        {
            if (null == smartProduct)
            {
                return;
            }
            // Throws if no entry has this key, because the result is not null-checked.
            InforCash target = GetSmartProduct(dbKey);
            InforCash source = smartProduct as InforCash;
            target.Update(source);

            // The delete flag is copied after the general update.
            target.DeleteMeFlag = source.DeleteMeFlag;

            if (testNachUpdate)
            {
                Util.TestNachUpdate(target, smartProduct);
            }

        }
        #endregion
    }
}

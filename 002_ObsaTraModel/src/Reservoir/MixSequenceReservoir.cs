using ObsaTra.Model.Data;
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace ObsaTra.Model.Reservoir
{

    /// <summary>
    /// Store of mix sequences, one list per module.
    /// </summary>
    [Serializable]
    public class MixSequenceReservoir : SmartReservoir
    {
        public MixSequenceReservoir(List<short> modules)
        {
            InitDictionary(modules);
        }

        /// <summary>
        /// Returns a List of <see cref="MixSequence"/> of a Module or an empty List if <param name="moduleNr"/> doesn't exists
        /// </summary>
        public List<MixSequence> GetSmartProducts(short moduleNr)
        {
            List<MixSequence> mixSequences = new List<MixSequence>();
            mixSequences.AddRange(base.GetSmartProducts<MixSequence>(moduleNr));
            return mixSequences;
        }

        /// <summary>
        /// Returns a SmartProduct of a Module or null if <param name="dBKey"/> doesn't exists
        /// </summary>
        /// <param name="dBKey">The key-object that identifies the SmartProduct in the List-Dictionary</param>
        public MixSequence GetSmartProduct(DBKey dBKey, bool logError = true)
        {
            if (DBUtilities.IsNullOrEmpty(dBKey))
            {
                return null;
            }

            // Throws if the module number was not registered in the constructor.
            List<SmartProduct> mixSequenceList = myListDictionary[dBKey.ModuleNr];
            foreach (SmartProduct sp in mixSequenceList)
            {
                if (sp.DBKey.Equals(dBKey))
                {
                    // Returns null if the matching entry is not a MixSequence.
                    return sp as MixSequence;
                }
            }

            if (logError)
            {
                LogWriter.Instance.Log(MessageType.ERROR, "MixSequence mit dem Key " + dBKey.ToString() + " konnte nicht eingelesen werden!");
                StackTrace st = new StackTrace();
                LogWriter.Instance.Log(MessageType.ERROR, st.ToString());
            }
            return null;
        }

        /// <summary>
        /// Copies the new data onto the stored sequence so that existing references stay valid.
        /// </summary>
        internal override void Update(SmartProduct smartProduct, DBKey dbKey)
        {
            if (null == smartProduct)
            {
                return;
            }
            // Throws if no sequence has this key, because the result is not null-checked.
            MixSequence target = GetSmartProduct(dbKey);
            MixSequence source = smartProduct as MixSequence;
            target.Update(source);
            // The key and tap layout links are set after the general update.
            target.SetKey(source.Key);
            target.SetTapLayout(source.TapLayout);

            target.DeleteMeFlag = source.DeleteMeFlag;

            if (testNachUpdate)
            {
                Util.TestNachUpdate(target, smartProduct);
            }

        }
    }
}

/*
 * Keeps Key entries grouped by module number in the base SmartReservoir's myListDictionary. It
 * gives a module's keys as a new typed list, or one key by DBKey, logging a miss with a stack
 * trace when logError is true. Update writes the incoming key's fields and links into the stored
 * object in place.
 */
using ObsaTra.Model.Data;
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace ObsaTra.Model.Reservoir
{

    /// <summary>
    /// The constructor passes the module numbers to the base InitDictionary, and lookups index
    /// myListDictionary by them.
    /// </summary>
    [Serializable]
    public class KeyReservoir : SmartReservoir
    {
        public KeyReservoir(List<short> modules)
        {
            InitDictionary(modules);
        }

        /// <summary>
        /// Returns a List of <see cref="Key"/> of a Module or an empty List if <param name="moduleNr"/> doesn't exists
        /// </summary>
        public List<Key> GetSmartProducts(short moduleNr)
        {
            List<Key> keys = new List<Key>();
            keys.AddRange(base.GetSmartProducts<Key>(moduleNr));

            return keys;
        }

        /// <summary>
        /// Returns a SmartProduct of a Module or null if <param name="dBKey"/> doesn't exists
        /// </summary>
        /// <param name="dBKey">The key-object that identifies the SmartProduct in the List-Dictionary</param>
        public Key GetSmartProduct(DBKey dBKey, bool logError = true)
        {
            // A null or empty key returns null without logging.
            if (DBUtilities.IsNullOrEmpty(dBKey))
            {
                return null;
            }

            List<SmartProduct> keyList = myListDictionary[dBKey.ModuleNr];
            foreach (SmartProduct sp in keyList)
            {
                if (sp.DBKey.Equals(dBKey))
                {
                    // The first entry with an equal DBKey wins; the as cast gives null for an
                    // entry of another type.
                    return sp as Key;
                }
            }

            if (logError)
            {
                LogWriter.Instance.Log(MessageType.ERROR, "Key mit dem Key " + dBKey.ToString() + " konnte nicht eingelesen werden!");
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
            // After the general Update, the Id, drink article, delete flag, CAN node together with
            // ParentId, device and scale are copied from the source one by one.
            Key target = GetSmartProduct(dbKey);
            Key source = smartProduct as Key;
            target.Update(source);
            target.Id = source.Id;

            target.SetDrinkArticle(source.DrinkArticle);

            target.DeleteMeFlag = source.DeleteMeFlag;

            target.SetCanNode(source.CanNode, source.ParentId);
            target.SetDevice(source.Device);
            target.SetScale(source.Scale);
            if (testNachUpdate)
            {
                Util.TestNachUpdate((SmartProduct)target, smartProduct);
            }

        }
    }
}

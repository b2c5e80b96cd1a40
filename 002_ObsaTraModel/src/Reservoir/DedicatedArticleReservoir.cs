/*
 * Keeps DedicatedArticle entries grouped by module number in the base SmartReservoir's
 * myListDictionary and offers typed lookups over them. GetSmartProducts copies one module's
 * entries into a new typed list. GetSmartProduct finds one entry either by its DBKey or by the
 * pair of Key and DrinkArticle, and logs an error with a stack trace when nothing matches and
 * logError is true. Update finds the stored entry by DBKey and writes the incoming entry's data
 * into it in place, so every holder of that object sees the new values.
 */
using ObsaTra.Model.Data;
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace ObsaTra.Model.Reservoir
{
    /// <summary>
    /// The constructor passes the module numbers to the base InitDictionary, and every lookup below
    /// indexes myListDictionary by a ModuleNr.
    /// </summary>
    [Serializable]
    public class DedicatedArticleReservoir : SmartReservoir
    {
        public DedicatedArticleReservoir(List<short> modules)
        {
            InitDictionary(modules);
        }

        /// <summary>
        /// Returns a List of <see cref="DedicatedArticle"/> of a Module or an empty List if <param name="moduleNr"/> doesn't exists
        /// </summary>
        public List<DedicatedArticle> GetSmartProducts(short moduleNr)
        {
            // A new list is built on each call, so callers can add or remove items without
            // changing the stored module list; the items are still the stored objects.
            List<DedicatedArticle> dedicatedArticles = new List<DedicatedArticle>();
            dedicatedArticles.AddRange(base.GetSmartProducts<DedicatedArticle>(moduleNr));

            return dedicatedArticles;
        }

        /// <summary>
        /// Returns a SmartProduct of a Module or null if <param name="dBKey"/> doesn't exists
        /// </summary>
        /// <param name="dBKey">The key-object that identifies the SmartProduct in the List-Dictionary</param>
        public DedicatedArticle GetSmartProduct(DBKey dBKey, bool logError = true)
        {
            // A null or empty key returns null at once and writes no log entry.
            if (DBUtilities.IsNullOrEmpty(dBKey))
            {
                return null;
            }
            List<SmartProduct> dedicatedArticleList = myListDictionary[dBKey.ModuleNr];
            foreach (SmartProduct sp in dedicatedArticleList)
            {
                if (sp.DBKey.Equals(dBKey))
                {
                    // The first entry whose DBKey equals the key is returned; the as cast yields
                    // null if that entry is not a DedicatedArticle.
                    return sp as DedicatedArticle;
                }
            }

            if (logError)
            {
                LogWriter.Instance.Log(MessageType.ERROR, "DedicatedArticle mit dem Key " + dBKey.ToString() + " konnte nicht eingelesen werden!");
                // The current call's stack trace is logged after the message, so the failed lookup
                // can be traced back to its caller.
                StackTrace st = new StackTrace();
                LogWriter.Instance.Log(MessageType.ERROR, st.ToString());
            }
            return null;
        }

        public DedicatedArticle GetSmartProduct(Key key, DrinkArticle drinkArticle, bool logError = true)
        {
            // The module comes from key.ModuleNr, and both the key's DBKey and the drink article's
            // DBKey must match, so entries that share a key but differ by drink article are told
            // apart.
            List<DedicatedArticle> smartProdcts = GetSmartProducts(key.ModuleNr);
            foreach (DedicatedArticle sp in smartProdcts)
            {
                if (sp.Key.DBKey.Equals(key.DBKey) &&
                    sp.DrinkArticle.DBKey.Equals(drinkArticle.DBKey))
                {
                    return sp;
                }
            }

            if (logError)
            {
                LogWriter.Instance.Log(MessageType.ERROR, "DedicatedArticle konnte nicht eingelesen werden: Key", key);
                LogWriter.Instance.Log(MessageType.ERROR, "DedicatedArticle konnte nicht eingelesen werden: DrinkArtikel", drinkArticle);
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
            // The stored target is fetched by dbKey with error logging on. After the general
            // target.Update, the drink article, the key and the delete flag are set from the
            // source one by one.
            DedicatedArticle target = GetSmartProduct(dbKey);
            DedicatedArticle source = smartProduct as DedicatedArticle;
            target.Update(source);

            target.SetDrinkArticle(source.DrinkArticle);
            target.SetKey(source.Key);

            target.DeleteMeFlag = source.DeleteMeFlag;

            // When the base class flag testNachUpdate is set, target and incoming product are
            // passed to Util.TestNachUpdate after all copying is done.
            if (testNachUpdate)
            {
                Util.TestNachUpdate(target, smartProduct);
            }
        }
    }
}

/*
 * Base for typed product stores: a dictionary maps each module number to a list of SmartProduct,
 * and subclasses register their modules, add typed lookups and implement Update. A module must be
 * registered through InitDictionary or AddDictionary before Add files products under their
 * ModuleNr. Reads copy entries into new lists filtered by type with the as operator, while
 * GetIndex and Remove find a product by comparing DBKey with Equals.
 */
using ObsaTra.Model.Data;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ObsaTra.Model.Reservoir {
    [Serializable]
    public abstract class SmartReservoir {

        protected Dictionary<short, List<SmartProduct>> myListDictionary;
        /// <summary>
        /// Each subclass defines how an incoming product replaces the stored one with key dbKey;
        /// some only write a log entry.
        /// </summary>
        internal abstract void Update(SmartProduct smartProduct, DBKey dbKey);

        //TestNachUpdate soll nur in Entwicklungszeit verwendet werden
        protected bool testNachUpdate = true;
        protected bool testNachUpdateMeldung = true;

        public SmartReservoir() {
            myListDictionary = new Dictionary<short, List<SmartProduct>>();
        }

        public void InitDictionary(List<System.Int16> modules) {
            // Dictionary.Add throws ArgumentException for a module number already registered, so a
            // duplicate in the list fails at that number.
            foreach (short moduleNr in modules) {
                AddDictionary(moduleNr);
            }
        }
        public void AddDictionary(System.Int16 module) {
            myListDictionary.Add(module, new List<SmartProduct>());
        }
        public List<short> GetModuleNumbers() {
            return myListDictionary.Keys.ToList();
        }

        #region ListFunktions
        /// <summary>
        /// Liefert den Index der übergebenen Smartproducts innerhalb der Liste seines Moduls
        /// </summary>
        /// <param name="smartProduct"></param>
        /// <returns></returns>
        public int GetIndex(SmartProduct smartProduct) {
            // Returns -1 for a null product, a null DBKey or no match, else the position of the
            // first entry with an equal DBKey. Example: module 3 holds keys k1, k2, k3 and the
            // product carries k2, so the result is 1.
            if (smartProduct == null) {
                LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, "SmartReservoir.GetIndex(null) wurde aufgerufen!");
                return -1;
            }
            int index = -1;
            if (smartProduct.DBKey != null) {
                // Add skips null, so for entries added through Add this copy keeps the module
                // list's order and positions, which Remove relies on.
                List<SmartProduct> list = this.GetSmartProducts<SmartProduct>(smartProduct.ModuleNr);
                for (int i = 0; i < list.Count; i++) {
                    if (list[i].DBKey.Equals(smartProduct.DBKey)) {
                        index = i;
                        break;
                    }
                }
            }
            return index;
        }

        internal void Add(SmartProduct smartProduct) {
            if (smartProduct != null) {
                // With an unregistered module the log is written and the dictionary indexer below
                // then throws KeyNotFoundException.
                if (!myListDictionary.ContainsKey(smartProduct.ModuleNr)) {
                    LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, "InitDictionary in " + this.ToString() + " wurde nicht aufgerufen");
                }
                myListDictionary[smartProduct.ModuleNr].Add(smartProduct);
            }
        }
        internal List<T> GetSmartProducts<T>(bool caledByModule = false) where T : SmartProduct {
            List<T> list = new List<T>();
            foreach (short moduleNumber in this.GetModuleNumbers()) {
                foreach (SmartProduct product in myListDictionary[moduleNumber]) {
                    T type = product as T;
                    if (type != null) {
                        list.Add(type);
                    }
                }
                // Checked per module after its products are added: a reservoir with modules 0 and
                // 2, called with caledByModule false, logs once, for module 2; CashReservoir and
                // KeyReservoir never log here.
                if (!caledByModule && moduleNumber != 0 && !(this is CashReservoir) && !(this is KeyReservoir)) {
                    //eigentlich sollte sowas nicht passieren, vorausschauender Log
                    LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, "Das könnte falsch sein: GetSmartProducts<T> greift eventuell nicht auf die richtige Liste zu!");
                }
            }
            return list;
        }
        /// <summary>
        /// Liefert alle Elemente innerhalb der Liste wenn man es als ein bestimmtes übergibt
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="moduleNr"></param>
        /// <returns></returns>
        internal List<T> GetSmartProducts<T>(System.Int16 moduleNr) where T : SmartProduct {
            // An unregistered module number yields an empty list instead of an exception.
            if (myListDictionary.ContainsKey(moduleNr)) {
                List<T> list = new List<T>();
                foreach (SmartProduct product in myListDictionary[moduleNr]) {
                    T type = product as T;
                    if (type != null) {
                        list.Add(type);
                    }
                }
                return list;
            } else {
                return new List<T>();
            }
        }
        /// <summary>
        /// cleart alle Listen
        /// </summary>
        internal void Clear() {
            // Lists are emptied but module numbers stay registered, so Add works again without
            // InitDictionary.
            foreach (var item in myListDictionary) {
                item.Value.Clear();
            }
        }
        internal void Clear(short moduleNr) {
            if (myListDictionary.ContainsKey(moduleNr)) {
                myListDictionary[moduleNr].Clear();
            }
        }
        /// <summary>
        /// Entfernt das SmartProduct aus der internen Liste seines Moduls
        /// </summary>
        /// <param name="smartProduct"></param>
        internal void Remove(SmartProduct smartProduct) {
            if (smartProduct == null) {
                LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, "SmartReservoir.Remove(null) wurde aufgerufen!");
                return;
            }
            // When GetIndex finds nothing, the list stays unchanged and only the key and the
            // product are logged.
            int index = GetIndex(smartProduct);
            if (index != -1) {
                myListDictionary[smartProduct.ModuleNr].RemoveAt(index);
            } else {
                LogWriter.Instance.Log(MessageType.ERROR, "SmartProdukt konnte nicht aus Liste entfernt werden, da es nicht gefunden wurde Key:" + smartProduct.DBKey);
                LogWriter.Instance.Log(MessageType.ERROR, "SmartProdukt: ", smartProduct);
            }
        }
        /// Liste muss nach dem Laden sortiert werden, da die richtige Verlinkung nur funktioniert wenn die sortierung, den Index im DBKey entspricht
        internal virtual void Sort() {
            foreach (var item in myListDictionary) {
                item.Value.Sort();
            }
        }
        #endregion
    }
}

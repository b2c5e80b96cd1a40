/*
 * Holds ChangeLog objects, finds them by database key and refreshes a stored one in place from an
 * incoming product. Unlike the other reservoirs here, it takes its module ids from the constructor
 * rather than using only id 0.
 */
using ObsaTra.Model.Data;
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace ObsaTra.Model.Reservoir
{
    [Serializable]
    public class ChangeLogReservoir : SmartReservoir
    {
        public ChangeLogReservoir(List<short>? modules)
        {
            // The caller's list goes straight to InitDictionary, so which modules the reservoir
            // covers is decided by whoever creates it.
            InitDictionary(modules);
        }
        internal override void Update(SmartProduct? smartProduct, DBKey? dbKey)
        {
            if (smartProduct != null)
            {
                ChangeLog? cl = GetSmartProduct(dbKey, true);
                ChangeLog? source = smartProduct as ChangeLog;
                // The stored item takes only what Update copies; no field is set on it afterwards.
                cl.Update(source);
                if (testNachUpdate)
                    Util.TestNachUpdate(cl, smartProduct);
            }
        }
        public List<ChangeLog> GetSmartProducts()
        {
            // Builds a new list, so a caller can add or remove entries without changing the
            // reservoir's own collection.
            List<ChangeLog> retValue = [];
            retValue.AddRange(GetSmartProducts<ChangeLog>());
            return retValue;
        }
        public ChangeLog? GetSmartProduct(DBKey? dBKey, bool logError = true)
        {
            if (DBUtilities.IsNullOrEmpty(dBKey))
                return null;
            List<ChangeLog> sourceSP = GetSmartProducts();
            foreach (ChangeLog sp in sourceSP)
            {
                if (sp.DBKey.Equals(dBKey))
                    return sp;
            }
            // On a miss with logError true, the key and the current call stack are written as two
            // ERROR entries.
            if (logError)
            {
                LogWriter.Instance.Log(MessageType.ERROR, "ChangeLog mit dem Key " + dBKey?.ToString() + " konnte nicht eingelesen werden!");
                var stackTrace = new StackTrace();
                LogWriter.Instance.Log(MessageType.ERROR, stackTrace.ToString());
            }
            return null;
        }
    }
}

/*
 * Keeps GlobalLock objects for module id 0, finds them by database key and refreshes a stored lock
 * in place from an incoming one. Update finds its target through GetSmartProduct, which logs keys
 * it cannot find.
 */
using ObsaTra.Model.Data;
using System.Collections.Generic;
using System.Diagnostics;

namespace ObsaTra.Model.Reservoir
{
    [System.Serializable]
    public class GlobalLockReservoir : SmartReservoir
    {
        public GlobalLockReservoir()
        {
            InitDictionary(new List<short> { 0 });
        }
        internal override void Update(SmartProduct? smartProduct, DBKey? dbKey)
        {
            if (smartProduct != null)
            {
                GlobalLock? gl = GetSmartProduct(dbKey, true);
                GlobalLock? source = smartProduct as GlobalLock;
                gl.Update(source);
                // Set after Update, so the stored lock ends with the source's DeleteMeFlag.
                gl.DeleteMeFlag = source.DeleteMeFlag;
                if (testNachUpdate)
                    Util.TestNachUpdate(gl, smartProduct);
            }
        }
        public List<GlobalLock> GetSmartProducts()
        {
            List<GlobalLock> retValue = [];
            retValue.AddRange(GetSmartProducts<GlobalLock>());
            return retValue;
        }
        public GlobalLock? GetSmartProduct(DBKey? dBKey, bool logError = true)
        {
            // A null or empty key returns null at once and is not logged.
            if (DBUtilities.IsNullOrEmpty(dBKey))
                return null;
            List<GlobalLock> sourceSP = GetSmartProducts();
            foreach (GlobalLock sp in sourceSP)
            {
                if (sp.DBKey.Equals(dBKey))
                    return sp;
            }
            if (logError)
            {
                // The key and the current call stack are written as two separate ERROR entries.
                LogWriter.Instance.Log(MessageType.ERROR, "GlobalLock mit dem Key " + dBKey?.ToString() + " konnte nicht eingelesen werden!");
                StackTrace stackTrace = new ();
                LogWriter.Instance.Log(MessageType.ERROR, stackTrace.ToString());
            }
            return null;
        }
    }
}

/*
 * Keeps GlobalSettings objects for module id 0, finds them by database key and refreshes a stored
 * one in place from an incoming object. Update stops without changes when the incoming object is
 * null or no stored entry matches the key.
 */
using ObsaTra.Model.Data;
using System.Collections.Generic;
using System.Diagnostics;

namespace ObsaTra.Model.Reservoir
{
    [System.Serializable]
    public class GlobalSettingsReservoir : SmartReservoir
    {
        public GlobalSettingsReservoir()
        {
            InitDictionary(new List<short> { 0 });
        }
        internal override void Update(SmartProduct? smartProduct, DBKey? dbKey)
        {
            // Early returns replace the nested if used by the other reservoirs here.
            if (smartProduct == null)
                return;
            GlobalSettings? gs = GetSmartProduct(dbKey, true);
            // A key that is not stored has already been logged by GetSmartProduct; nothing is
            // changed.
            if (gs == null)
                return;
            GlobalSettings? source = smartProduct as GlobalSettings;
            gs.Update(source);
            // The value named UnusedCreditsUser_Obsolete goes through SetUnusedCreditsUser_Old
            // after Update, then DeleteMeFlag is copied.
            gs.SetUnusedCreditsUser_Old(source.UnusedCreditsUser_Obsolete);
            gs.DeleteMeFlag = source.DeleteMeFlag;
            if (testNachUpdate)
                Util.TestNachUpdate(gs, smartProduct);
        }
        public List<GlobalSettings> GetSmartProducts()
        {
            List<GlobalSettings> retValue = [];
            retValue.AddRange(GetSmartProducts<GlobalSettings>());
            return retValue;
        }
        public GlobalSettings? GetSmartProduct(DBKey? dBKey, bool logError = true)
        {
            if (DBUtilities.IsNullOrEmpty(dBKey))
                return null;
            List<GlobalSettings> sourceSP = GetSmartProducts();
            foreach (GlobalSettings sp in sourceSP)
            {
                if (sp.DBKey.Equals(dBKey))
                    return sp;
            }
            if (logError)
            {
                LogWriter.Instance.Log(MessageType.ERROR, "GlobalSettings mit dem Key " + dBKey?.ToString() + " konnte nicht eingelesen werden!");
                StackTrace stackTrace = new ();
                LogWriter.Instance.Log(MessageType.ERROR, stackTrace.ToString());
            }
            return null;
        }
    }
}

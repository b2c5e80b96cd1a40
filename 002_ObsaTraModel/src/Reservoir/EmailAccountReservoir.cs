/*
 * Keeps EmailAccount objects for module id 0, finds them by database key and refreshes a stored
 * account in place from an incoming one. Update depends on GetSmartProduct to locate the target,
 * so a key that is not stored is logged before the copy.
 */
using ObsaTra.Model.Data;
using System.Collections.Generic;
using System.Diagnostics;

namespace ObsaTra.Model.Reservoir
{
    [System.Serializable]
    public class EmailAccountReservoir : SmartReservoir
    {
        public EmailAccountReservoir()
        {
            InitDictionary(new List<short> { 0 });
        }
        public List<EmailAccount> GetSmartProducts()
        {
            List<EmailAccount> retValue = [];
            retValue.AddRange(GetSmartProducts<EmailAccount>());
            return retValue;
        }
        /// <summary>
        /// Returns the stored instance itself, so changes made through it change the reservoir's
        /// entry.
        /// </summary>
        public EmailAccount? GetSmartProduct(DBKey? dBKey, bool logError = true)
        {
            if (DBUtilities.IsNullOrEmpty(dBKey))
                return null;
            List<EmailAccount> sourceSP = GetSmartProducts();
            foreach (EmailAccount sp in sourceSP)
            {
                if (sp.DBKey.Equals(dBKey))
                    return sp;
            }
            // With logError false a miss returns null silently, which suits callers that only
            // probe for a key.
            if (logError)
            {
                LogWriter.Instance.Log(MessageType.ERROR, "EmailAccount mit dem Key " + dBKey?.ToString() + " konnte nicht eingelesen werden!");
                StackTrace stackTrace = new ();
                LogWriter.Instance.Log(MessageType.ERROR, stackTrace.ToString());
            }
            return null;
        }
        internal override void Update(SmartProduct? smartProduct, DBKey? dbKey)
        {
            if (smartProduct != null)
            {
                EmailAccount? ea = GetSmartProduct(dbKey, true);
                EmailAccount? source = smartProduct as EmailAccount;
                ea.Update(source);
                // Set after Update, so the stored account ends with the source's DeleteMeFlag.
                ea.DeleteMeFlag = source.DeleteMeFlag;
                if (testNachUpdate)
                    Util.TestNachUpdate(ea, smartProduct);
            }
        }
    }
}

/*
 * Keeps EmailRecipient objects for module id 0, finds them by database key and refreshes a stored
 * recipient in place from an incoming one. Besides the values Update copies, the recipient's email
 * account is taken over from the source in a separate step.
 */
using ObsaTra.Model.Data;
using System.Collections.Generic;
using System.Diagnostics;

namespace ObsaTra.Model.Reservoir
{
    [System.Serializable]
    public class EmailRecipientReservoir : SmartReservoir
    {
        public EmailRecipientReservoir()
        {
            InitDictionary(new List<short> { 0 });
        }
        public List<EmailRecipient> GetSmartProducts()
        {
            List<EmailRecipient> retValue = [];
            retValue.AddRange(GetSmartProducts<EmailRecipient>());
            return retValue;
        }
        public EmailRecipient? GetSmartProduct(DBKey? dBKey, bool logError = true)
        {
            // A null or empty key returns null at once and is not logged.
            if (DBUtilities.IsNullOrEmpty(dBKey))
                return null;
            List<EmailRecipient> sourceSP = GetSmartProducts();
            foreach (EmailRecipient sp in sourceSP)
            {
                if (sp.DBKey.Equals(dBKey))
                    return sp;
            }
            if (logError)
            {
                LogWriter.Instance.Log(MessageType.ERROR, "EmailRecipient mit dem Key " + dBKey?.ToString() + " konnte nicht eingelesen werden!");
                StackTrace stackTrace = new ();
                LogWriter.Instance.Log(MessageType.ERROR, stackTrace.ToString());
            }
            return null;
        }
        internal override void Update(SmartProduct? smartProduct, DBKey? dbKey)
        {
            if (smartProduct != null)
            {
                // Passing true means a key that is not stored gets logged, with a stack trace,
                // before the copy is tried.
                EmailRecipient? er = GetSmartProduct(dbKey, true);
                EmailRecipient? source = smartProduct as EmailRecipient;
                er.Update(source);
                // The linked EmailAccount goes through SetEmailAccount after Update, and
                // DeleteMeFlag follows it.
                er.SetEmailAccount(source.EmailAccount);
                er.DeleteMeFlag = source.DeleteMeFlag;
                if (testNachUpdate)
                    Util.TestNachUpdate(er, smartProduct);
            }
        }
    }
}

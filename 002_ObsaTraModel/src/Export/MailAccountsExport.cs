/*
 * Lists email accounts, one row per account, with SMTP host, port, authentication, user name and
 * sender in five columns; count is the number of accounts passed in.
 */
using ObsaTra.DataManager;
using ObsaTra.Model.Data;

namespace ObsaTra.Model.Export
{
    public class MailAccountsExport : SmartProductExport
    {
        public MailAccountsExport(List<ObsaTra.Model.Data.EmailAccount> argSmartProducts)
        {
            foreach (var emailAccount in argSmartProducts)
            {
                this.smartProducts.Add(emailAccount);
            }
            this.name = Ausgabetexte.FormConnectorEnum_MAIL_ACCOUNT;
            this.count = argSmartProducts.Count;
        }

        internal override string[] GetHeader()
        {
            return new string[] {
                Ausgabetexte.SmtpServer,
                Ausgabetexte.SmtpPort,
                Ausgabetexte.Authentifizierung,
                Ausgabetexte.UserName,
                Ausgabetexte.EmailKontoinhaber,
            };
        }

        internal override float[] GetHeaderWidths()
        {
            // Host, user and sender get twice the width of port and authentication.
            return new float[] { 2, 1, 1, 2, 2 };
        }

        internal override string[] GetExportData(SmartProduct smartProduct)
        {
            var actEmailAccount = smartProduct as ObsaTra.Model.Data.EmailAccount;
            // Only the port goes through GetString; the other cells are the account's strings as
            // stored.
            return new string[] {
                actEmailAccount.Host,
                SmartProductExport.GetString(actEmailAccount.Port),
                actEmailAccount.Auth,
                actEmailAccount.User,
                actEmailAccount.Sender
            };
        }
    }
}

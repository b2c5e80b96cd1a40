/*
 * Lists email recipients, one row per recipient, with the address, the translated email action and
 * the host of the linked account in three equal-width columns; count is the number of recipients
 * passed in.
 */
using ObsaTra.DataManager;
using ObsaTra.Model.Data;

namespace ObsaTra.Model.Export
{
    public class MailRecipientExport : SmartProductExport
    {
        public MailRecipientExport(List<ObsaTra.Model.Data.EmailRecipient> argSmartProducts)
        {
            foreach (var emailRecipient in argSmartProducts)
            {
                this.smartProducts.Add(emailRecipient);
            }
            this.name = Ausgabetexte.FormConnectorEnum_MAIL_RECIPIENT;
            this.count = argSmartProducts.Count;
        }

        internal override string[] GetHeader()
        {
            return new string[] { Ausgabetexte.RecipientEmail, Ausgabetexte.Action, Ausgabetexte.RecipientEmailAccount };
        }

        internal override float[] GetHeaderWidths()
        {
            return new float[] { 1, 1, 1 };
        }

        internal override string[] GetExportData(SmartProduct smartProduct)
        {
            var actEmailRecipient = smartProduct as ObsaTra.Model.Data.EmailRecipient;
            string hostStr = "";
            // A recipient without a linked account gets an empty host cell.
            if (actEmailRecipient.EmailAccount != null)
            {
                hostStr = actEmailRecipient.EmailAccount.Host;
            }
            // The stored action number is cast to its enum before translation.
            return new string[] {
                actEmailRecipient.Email,
                Util.EnumTranslate((EmailActionEnum)actEmailRecipient.EmailAction),
                hostStr };
        }
    }
}

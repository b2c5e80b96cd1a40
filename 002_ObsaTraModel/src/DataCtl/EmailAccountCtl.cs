/*
 * Holds e-mail accounts and cascades the deletion of an account to the recipients that refer to
 * it.
 */
using ObsaTra.Model.Data;
using ObsaTra.Model.DataFactory;
using ObsaTra.Model.Reservoir;
using System.Linq;

namespace ObsaTra.Model.DataCtl
{
    public class EmailAccountCtl : SmartProductCtl
    {
        public EmailAccountCtl(EmailAccountFactory smartFactory, EmailAccountReservoir smartReservoir)
        {
            this.SetReservoir(smartReservoir);
            this.SetFactory(smartFactory);
        }

        internal EmailAccountReservoir GetReservoir()
        {
            return this.smartReservoir as EmailAccountReservoir;
        }

        /// <summary>
        /// The default account is simply the first one in reservoir order, or null when there is
        /// none.
        /// </summary>
        internal EmailAccount GetDefaultEmailAccount()
        {
            return this.GetReservoir().GetSmartProducts().FirstOrDefault();
        }

        /// <summary>
        /// Every recipient whose account has the same DBKey is deleted through EmailRecipientCtl,
        /// with the same preReporting queue, before the account itself. The recipients are copied
        /// to an array first because they are deleted while the loop runs.
        /// </summary>
        internal override bool Delete(SmartProduct smartProduct, ReportQueue preReporting = null)
        {
            LogWriter.Instance.Log(MessageType.BASIC, "Start löschen EmailAccount ", smartProduct);
            EmailAccount emailAccount = (EmailAccount)smartProduct;
            foreach(EmailRecipient emailRecipient in this.GetDataLoader().GetEmailRecipientCtl().GetReservoir().GetSmartProducts().ToArray() )
            {
                if(DBUtilities.DBKeyEquals(emailRecipient.EmailAccount, emailAccount))
                {
                    this.GetDataLoader().GetEmailRecipientCtl().Delete(emailRecipient, preReporting);
                }
            }
            return base.Delete(emailAccount, preReporting);
        }
    }
}

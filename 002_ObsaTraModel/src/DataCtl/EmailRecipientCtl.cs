/*
 * Holds e-mail recipients and links each one to the account object kept in the account reservoir.
 */
using ObsaTra.Model.Data;
using ObsaTra.Model.DataFactory;
using ObsaTra.Model.Reservoir;

namespace ObsaTra.Model.DataCtl
{
    public class EmailRecipientCtl : SmartProductCtl
    {
        public EmailRecipientCtl(EmailRecipientFactory smartFactory, EmailRecipientReservoir smartReservoir)
        {
            this.SetReservoir(smartReservoir);
            this.SetFactory(smartFactory);
        }

        internal EmailRecipientReservoir GetReservoir()
        {
            return this.smartReservoir as EmailRecipientReservoir;
        }

        /// <summary>
        /// Replaces each recipient's account reference with the reservoir instance that has the
        /// same DBKey, so the account reservoir must be filled first. A recipient still without an
        /// account afterwards, because it had none or the lookup found none, is logged as a serious
        /// error and kept.
        /// </summary>
        internal void SetEMailAccount(EmailAccountReservoir emailAccountReservoir)
        {
            foreach (EmailRecipient emailRecipient in this.GetReservoir().GetSmartProducts())
            {
                if (emailRecipient.EmailAccount != null)
                {
                    emailRecipient.SetEmailAccount(emailAccountReservoir.GetSmartProduct(emailRecipient.EmailAccount.DBKey, true));
                }
                if(emailRecipient.EmailAccount == null)
                {
                    LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, "EmailAccount für EmailRecipient konnte nicht geladen werden.", emailRecipient);
                }
            }
        }
    }
}

/*
 * Checks email accounts, which are global data. Validate(moduleNr) ignores the module number and
 * runs the per-item check on every account in the reservoir. Each account must have a valid sender
 * address, a password, an SMTP host and a user. The four checks are independent, so an account
 * missing all of them gets four errors.
 */
using System;

namespace ObsaTra.Model.Validater
{
    internal class EmailAccountValidator : TaltanorValidator
    {
        internal override Boolean IsModuleData { get => false; }

        internal override TaltanorMessageContainer Validate(Int16 moduleNr)
        {
            TaltanorMessageContainer taltanorMessageContainer = new TaltanorMessageContainer(Name);

            foreach (Data.EmailAccount emailAccount in GetDataLoader().GetEmailAccountCtl().GetReservoir().GetSmartProducts())
            {
                Validate(emailAccount, taltanorMessageContainer);
            }

            return taltanorMessageContainer;
        }

        internal override void Validate(SmartProduct smartProduct, TaltanorMessageContainer taltanorMessageContainer)
        {
            if (smartProduct is not Data.EmailAccount)
            {
                taltanorMessageContainer.Add(MessageType.ERROR, smartProduct.GetTechnicalDescription(), Ausgabetexte.WrongSmartProductType.Replace("{0}", smartProduct.GetTechnicalDescription()).Replace("{1}", "EmailAccount"));
                return;
            }
            Data.EmailAccount testEmailAccount = smartProduct as Data.EmailAccount;

            // The sender value is appended to the message so the user sees the rejected address,
            // even when it is empty.
            if (!Util.IsValidEmail(testEmailAccount.Sender))
            {
                taltanorMessageContainer.Add(MessageType.ERROR, smartProduct.GetTechnicalDescription(), Ausgabetexte.NoValidMailAddress + " " + testEmailAccount.Sender);
            }

            // IsNullOrEmpty treats both null and an empty string as missing; a password made only
            // of spaces passes.
            if (string.IsNullOrEmpty(testEmailAccount.Password))
            {
                taltanorMessageContainer.Add(MessageType.ERROR, smartProduct.GetTechnicalDescription(), Ausgabetexte.MissingInput.Replace("{0}", "Password"));
            }

            // The host is only checked for presence here, not for format.
            if (string.IsNullOrEmpty(testEmailAccount.Host))
            {
                taltanorMessageContainer.Add(MessageType.ERROR, smartProduct.GetTechnicalDescription(), Ausgabetexte.MissingInput.Replace("{0}", Ausgabetexte.SmtpServer));
            }

            if (string.IsNullOrEmpty(testEmailAccount.User))
            {
                taltanorMessageContainer.Add(MessageType.ERROR, smartProduct.GetTechnicalDescription(), Ausgabetexte.MissingInput.Replace("{0}", Ausgabetexte.User));
            }
        }
    }
}

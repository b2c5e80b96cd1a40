/*
 * Checks email recipients, which are global data, so every recipient in the reservoir is validated
 * regardless of the module number. Each recipient needs a valid address and an email account. A
 * new recipient must also not repeat an existing combination of address, account and action.
 */
using System;

namespace ObsaTra.Model.Validater
{
    internal class EmailRecipientValidator : TaltanorValidator
    {
        internal override Boolean IsModuleData { get => false; }

        internal override TaltanorMessageContainer Validate(Int16 moduleNr)
        {
            TaltanorMessageContainer taltanorMessageContainer = new TaltanorMessageContainer(Name);

            foreach (Data.EmailRecipient emailRecipient in GetDataLoader().GetEmailRecipientCtl().GetReservoir().GetSmartProducts())
            {
                Validate(emailRecipient, taltanorMessageContainer);
            }

            return taltanorMessageContainer;
        }

        internal override void Validate(SmartProduct smartProduct, TaltanorMessageContainer taltanorMessageContainer)
        {
            if (smartProduct is not Data.EmailRecipient)
            {
                taltanorMessageContainer.Add(MessageType.ERROR, smartProduct.GetTechnicalDescription(), Ausgabetexte.WrongSmartProductType.Replace("{0}", smartProduct.GetTechnicalDescription()).Replace("{1}", "EmailRecipient"));
                return;
            }
            Data.EmailRecipient emailRecipient = smartProduct as Data.EmailRecipient;

            // The rejected address is appended so the message shows what was entered.
            if (!Util.IsValidEmail(emailRecipient.Email))
            {
                taltanorMessageContainer.Add(MessageType.ERROR, smartProduct.GetTechnicalDescription(), Ausgabetexte.NoValidMailAddress + " " + emailRecipient.Email);
            }

            if(emailRecipient.EmailAccount == null)
            {
                taltanorMessageContainer.Add(MessageType.ERROR, smartProduct.GetTechnicalDescription(), Ausgabetexte.MissingThing.Replace("{0}", Ausgabetexte.RecipientEmailAccount));
            }

            // The duplicate check runs only for unsaved recipients (Id int.MinValue), so a saved
            // record is not compared against itself. A match needs equal Email, EmailAccount and
            // EmailAction, and the message names these three fields instead of the recipient.
            if (emailRecipient.Id == int.MinValue && GetDataLoader().GetEmailRecipientCtl().GetReservoir().GetSmartProducts().Find(x => { return x.Email.Equals(emailRecipient.Email) && x.EmailAccount.Equals(emailRecipient.EmailAccount) && x.EmailAction.Equals(emailRecipient.EmailAction); }) != null)
            {
                taltanorMessageContainer.Add(MessageType.ERROR, "Email + EmailAccount + EmailAction", Ausgabetexte.AlreadyUsed);
            }
        }
    }
}

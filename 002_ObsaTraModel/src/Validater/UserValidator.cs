/*
 * Checks that the program's special users exist and belong to the expected user group. The
 * module-wide Validate ignores moduleNr and looks each user up by number in the data loader's user
 * control. User 9000 must exist in an ADMIN group, or a serious error is added. From major version
 * 51 on, each SpecialUserEnum value is checked against its group, and from 63 on a second block
 * repeats some of those checks. The per-product Validate only rejects products that are not a
 * User.
 */
using ObsaTra.DataManager;
using ObsaTra.Model.Data;

namespace ObsaTra.Model.Validater
{
    internal class UserValidator : TaltanorValidator
    {
        internal override bool IsModuleData { get { return false; } }

        internal override TaltanorMessageContainer Validate(short moduleNr)
        {
            TaltanorMessageContainer taltanorMessages = new(Name);
            // Checked apart from the enum list, and with ERROR_SERIOUS instead of ERROR.
            User systemAdmin = DataLoaderFactory.Instance.GetDataLoader().GetUserCtl().GetUser(9000);
            if (systemAdmin == null || systemAdmin.UserGroup == null || systemAdmin.UserGroup.UserGroupEnum != UserGroupEnum.ADMIN)
            {
                taltanorMessages.Add(MessageType.ERROR_SERIOUS, Ausgabetexte.MissingOrInvalidUser.Replace("{0}", 9000.ToString()));
            }

            // Strictly above 50, so version 50 skips all special-user checks.
            if (DataLoaderFactory.Instance.GetMajorVersion() > 50)
            {
                Validate(SpecialUserEnum.SELF_SERVICE_CUSTOMER_CARD, UserGroupEnum.SELF_SERVICE, taltanorMessages);
                Validate(SpecialUserEnum.SELF_SERVICE_HOTEL, UserGroupEnum.SELF_SERVICE, taltanorMessages);
                Validate(SpecialUserEnum.SELF_SERVICE_DEBIT, UserGroupEnum.SELF_SERVICE, taltanorMessages);
                Validate(SpecialUserEnum.SELF_SERVICE_DEFAULT, UserGroupEnum.SELF_SERVICE, taltanorMessages);
                Validate(SpecialUserEnum.SELF_SERVICE_CREDITS, UserGroupEnum.SELF_SERVICE, taltanorMessages);
                //OBSATRA-15494
                if (DataLoaderFactory.Instance.GetMajorVersion() >= 63)
                {
                    Validate(SpecialUserEnum.SELF_SERVICE_INFO, UserGroupEnum.SELF_SERVICE, taltanorMessages);
                }
                else
                {
                    Validate(SpecialUserEnum.SELF_SERVICE_INFO, UserGroupEnum.READONLY, taltanorMessages);
                }

                Validate(SpecialUserEnum.PAYMENT, UserGroupEnum.PAYMENT, taltanorMessages);
                Validate(SpecialUserEnum.CLEANING_EXTERNAL, UserGroupEnum.CLEANING, taltanorMessages);
                Validate(SpecialUserEnum.REMOTE_ACCESS, UserGroupEnum.REMOTE_ACCESS, taltanorMessages);
                Validate(SpecialUserEnum.MAX, UserGroupEnum.ADMIN, taltanorMessages);
                Validate(SpecialUserEnum.WAITER_FALLBACK, UserGroupEnum.AUTOMATIC, taltanorMessages);
                Validate(SpecialUserEnum.SYSTEM, UserGroupEnum.AUTOMATIC, taltanorMessages);
            }

            // From 63 on, both blocks run, so PAYMENT and the self-service users are checked
            // again, PAYMENT three times in all. Each failing check adds its own message.
            if (DataLoaderFactory.Instance.GetMajorVersion() >= 63)
            {
                Validate(SpecialUserEnum.PAYMENT, UserGroupEnum.PAYMENT, taltanorMessages);
                Validate(SpecialUserEnum.SELF_SERVICE_CUSTOMER_CARD, UserGroupEnum.SELF_SERVICE, taltanorMessages);
                Validate(SpecialUserEnum.SELF_SERVICE_HOTEL, UserGroupEnum.SELF_SERVICE, taltanorMessages);
                Validate(SpecialUserEnum.SELF_SERVICE_DEBIT, UserGroupEnum.SELF_SERVICE, taltanorMessages);
                Validate(SpecialUserEnum.SELF_SERVICE_DEFAULT, UserGroupEnum.SELF_SERVICE, taltanorMessages);
                Validate(SpecialUserEnum.SELF_SERVICE_CREDITS, UserGroupEnum.SELF_SERVICE, taltanorMessages);
                //OBSATRA-15494
                Validate(SpecialUserEnum.SELF_SERVICE_INFO, UserGroupEnum.SELF_SERVICE, taltanorMessages);
                 
                //CLEANING UND REMOTE VIEW NICHT VALIDIERT!!!!!!!!!!!!!!!!!!!!!!!!!
                Validate(SpecialUserEnum.PAYMENT, UserGroupEnum.PAYMENT, taltanorMessages);
            }
            return taltanorMessages;
        }

        private void Validate(SpecialUserEnum specialUserEnum, UserGroupEnum userGroupEnum, TaltanorMessageContainer taltanorMessageContainer)
        {
            // The user number is the enum's integer value.
            User user = DataLoaderFactory.Instance.GetDataLoader().GetUserCtl().GetUser((int)specialUserEnum);
            // A missing user or a missing group returns early with its own suffix. A wrong group
            // adds the third suffix. At most one message per call.
            if (user == null)
            {
                taltanorMessageContainer.Add(MessageType.ERROR, Ausgabetexte.MissingOrInvalidUser.Replace("{0}", ((int)specialUserEnum).ToString()) + " --> No User");
                return;
            }

            if (user.UserGroup == null)
            {
                taltanorMessageContainer.Add(MessageType.ERROR, Ausgabetexte.MissingOrInvalidUser.Replace("{0}", ((int)specialUserEnum).ToString()) + " --> No UserGroup");
                return;
            }

            if (user.UserGroup.UserGroupEnum != userGroupEnum)
            {
                taltanorMessageContainer.Add(MessageType.ERROR, Ausgabetexte.MissingOrInvalidUser.Replace("{0}", ((int)specialUserEnum).ToString()) + " --> Wrong UserGroup");
            }
        }

        internal override void Validate(SmartProduct smartProduct, TaltanorMessageContainer taltanorMessageContainer)
        {
            // Only the type is checked. A User product adds nothing.
            if (!(smartProduct is User))
            {
                taltanorMessageContainer.Add(MessageType.ERROR, Ausgabetexte.WrongSmartProductType.Replace("{0}", smartProduct.GetTechnicalDescription()).Replace("{1}", nameof(User)));
            }
        }
    }
}

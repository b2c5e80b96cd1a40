/*
 * Checks the user groups in the data loader's reservoir, which are not per-module data. The
 * module-wide Validate ignores moduleNr and runs the per-product check on every group. That check
 * rejects wrong product types and a start time later than the stop time. From major version 63 on,
 * it also requires READONLY and SELF_SERVICE groups to have LockGroup1 set and LockGroup2 and
 * LockGroup3 cleared.
 */
using ObsaTra.DataManager;
using ObsaTra.Model.Data;

namespace ObsaTra.Model.Validater
{
    internal class UserGroupValidator : TaltanorValidator
    {
        internal override bool IsModuleData { get { return false; } }

        internal override TaltanorMessageContainer Validate(short moduleNr)
        {
            TaltanorMessageContainer taltanorMessages = new(Name);
            // Every group in the reservoir is checked, whatever the module number.
            foreach (UserGroup userGroup in GetDataLoader().GetUserGroupCtl().GetReservoir().GetSmartProducts())
            {
                Validate(userGroup, taltanorMessages);
            }
            return taltanorMessages;
        }

        internal override void Validate(SmartProduct smartProduct, TaltanorMessageContainer taltanorMessageContainer)
        {
            UserGroup userGroup = smartProduct as UserGroup;

            if (userGroup == null)
            {
                taltanorMessageContainer.Add(MessageType.ERROR, smartProduct.GetTechnicalDescription(),
                    Ausgabetexte.WrongSmartProductType.Replace("{0}", smartProduct.GetTechnicalDescription()).Replace("{1}", nameof(UserGroup)));
                return;
            }

            // Equal times pass. Only a start strictly after the stop is an error.
            if (userGroup.TimeEnabled > userGroup.TimeDisabled)
            {
                taltanorMessageContainer.Add(MessageType.ERROR, smartProduct.GetTechnicalDescription(),
                    Ausgabetexte.InvalidThing.Replace("{0}", Ausgabetexte.TimeStarted + " / " + Ausgabetexte.TimeStopped));
            }

            // Both group kinds expect the same lock pattern: true, false, false.
            Validate(userGroup,UserGroupEnum.READONLY,true,false,false, taltanorMessageContainer);
            Validate(userGroup,UserGroupEnum.SELF_SERVICE,true,false,false, taltanorMessageContainer);
        }

        private void Validate(UserGroup userGroup, UserGroupEnum UserGroupEnum, bool lockGroup1, bool lockGroup2, bool lockGroup3, TaltanorMessageContainer taltanorMessageContainer)
        {
            // Below major version 63 the lock flags are not checked.
            if(DataLoaderFactory.Instance.GetMajorVersion() >= 63)
            {
                if (userGroup.UserGroupEnum == UserGroupEnum)
                {
                    // Any mismatching flag adds a single error naming the Partner text.
                    if (userGroup.LockGroup1 != lockGroup1 ||
                        userGroup.LockGroup2 != lockGroup2 ||
                        userGroup.LockGroup3 != lockGroup3)
                    {
                        taltanorMessageContainer.Add(MessageType.ERROR, userGroup.GetTechnicalDescription(),
                            Ausgabetexte.InvalidThing.Replace("{0}", Ausgabetexte.Partner));
                    }
                }
            }
        }
    }
}

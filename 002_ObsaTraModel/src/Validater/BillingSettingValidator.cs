/*
 * Validates the global billing settings: no deletion, well-formed and unique shift day times, a
 * summarized-user view allowed from major version 50 on, and two range-checked values.
 * Validate(moduleNr) ignores its argument and checks every billing setting in the reservoir.
 */
using ObsaTra.Model.Data;
using ObsaTra.Model.DataCtl;

namespace ObsaTra.Model.Validater
{
    class BillingSettingValidator : TaltanorValidator
    {

        /// <summary>
        /// Billing settings are not stored per module.
        /// </summary>
        internal override bool IsModuleData => false;

        internal override TaltanorMessageContainer Validate(Int16 moduleNr)
        {
            var taltanorMessageContainer = new TaltanorMessageContainer(Name);

            BillingSettingCtl billingSettingCtl = GetDataLoader().GetBillingSettingCtl();

            foreach (BillingSetting billingSetting in billingSettingCtl.GetReservoir().GetSmartProducts())
                Validate(billingSetting, taltanorMessageContainer);

            return taltanorMessageContainer;
        }

        internal override void Validate(SmartProduct smartProduct, TaltanorMessageContainer taltanorMessageContainer)
        {
            BillingSetting billingSetting = smartProduct as BillingSetting;
            if (billingSetting == null)
            {
                taltanorMessageContainer.Add(MessageType.ERROR, smartProduct.GetTechnicalDescription(),
                                        Ausgabetexte.WrongSmartProductType.Replace("{0}", smartProduct.GetTechnicalDescription()).Replace("{1}", "BillingSetting"));
                return;
            }

            if (billingSetting.DeleteMeFlag) taltanorMessageContainer.Add(MessageType.ERROR, "Löschen ist hier nicht erlaubt.");

            var shiftDayTimeEntries = billingSetting.GetShiftDayTimeEntries();
            foreach (var shiftDayTimeEntry in shiftDayTimeEntries)
            {
                // Each entry must parse as an integer. It is then turned into a timestamp only for
                // the duplicate message.
                if (int.TryParse(shiftDayTimeEntry, out int numShiftDayTimeEntry))
                {
                    var timeStamp = Util.SecondsToTimeStamp(numShiftDayTimeEntry);
                    // Duplicates are found by exact string match. Each occurrence reports on its
                    // own, so two "3600" entries produce two errors.
                    if (shiftDayTimeEntries.FindAll(x => x.Equals(shiftDayTimeEntry)).Count > 1)
                    {
                        taltanorMessageContainer.Add(MessageType.ERROR, "Die Uhrzeit " + timeStamp + " darf nur einmal vorkommen");
                    }
                }
                else
                {
                    taltanorMessageContainer.Add(MessageType.ERROR, shiftDayTimeEntry + " ist keine gültige Uhrzeit");
                }
            }

            // The view restriction applies only when the data loader reports a major version of 50
            // or higher.
            if (GetDataLoader().GetMajorVersion() >= 50)
            {
                if (billingSetting.SummarizedUserView == SummarizedUserViewEnum.IN_GROUP ||
                    billingSetting.SummarizedUserView == (SummarizedUserViewEnum)Int32.MinValue) 
                {
                    taltanorMessageContainer.Add(MessageType.ERROR, Ausgabetexte.InvalidThing.Replace("{0}", Ausgabetexte.SummarizeUser));
                }
            }

            // Both values are checked by ValidateRangeValue under these parameter names, and its
            // messages are added to the container.
            taltanorMessageContainer.Add(ValidateRangeValue("AutomaticBillingGroup", billingSetting.AutomaticBillingGroup));
            taltanorMessageContainer.Add(ValidateRangeValue("ShiftTransitionMinutes", billingSetting.ShiftTransitionMinutes));
        }
    }
}

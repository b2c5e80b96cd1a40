/*
 * Validates the CAN sensors of a module and reports problems into a message container.
 * Validate(moduleNr) returns an empty container when no CanSensor controller is available;
 * otherwise it passes each sensor of the module to the per-product check. Subscriber sensors are
 * handed to a ShareValidator, while the others must have a CAN node backed by a circuit board and
 * a nonzero number. Every sensor then has its text, its warning and error limits and its display
 * count checked.
 */
using ObsaTra.DataManager;
using ObsaTra.Model.Data;

namespace ObsaTra.Model.Validater
{
    internal class CanSensorValidator : TaltanorValidator
    {
        internal override TaltanorMessageContainer Validate(Int16 moduleNr)
        {
            TaltanorMessageContainer TaltanorMessageContainer = new TaltanorMessageContainer(Name);

            if (GetDataLoader().GetCanSensorCtl() == null)
                return TaltanorMessageContainer;

            foreach (CanSensor CanSensor in GetDataLoader().GetCanSensorCtl().GetReservoir().GetSmartProducts(moduleNr))
            {
                Validate(CanSensor, TaltanorMessageContainer);
            }

            return TaltanorMessageContainer;
        }

        internal override void Validate(SmartProduct smartProduct, TaltanorMessageContainer taltanorMessageContainer)
        {
            if (smartProduct == null)
                return;

            CanSensor cs = smartProduct as CanSensor;

            if (cs == null)
            {
                taltanorMessageContainer.Add(MessageType.ERROR, smartProduct.GetTechnicalDescription(), Ausgabetexte.WrongSmartProductType.Replace("{0}", smartProduct.GetTechnicalDescription()).Replace("{1}", "CanSensor"));
                return;
            }

            if (cs.IsSubscriber)
            {
                // A new ShareValidator is created for each subscriber sensor, and its messages go
                // into the same container.
                ShareValidator shareValidator = new ShareValidator();
                shareValidator.Validate(cs, taltanorMessageContainer);
            }
            else
            {
                if (cs.CanNode == null)
                {
                    taltanorMessageContainer.Add(MessageType.ERROR, smartProduct.GetTechnicalDescription(), Ausgabetexte.MissingThing_i.Replace("{0}", Ausgabetexte.CanNode));
                }
                else
                {
                    // A CAN node alone is not enough: the circuit board controller must also find
                    // a board for it, otherwise the same missing-node error is added.
                    if (GetDataLoader().GetCircuitBoardCtl().GetCircuitBoard(cs.CanNode, true) == null)
                    {
                        taltanorMessageContainer.Add(MessageType.ERROR, smartProduct.GetTechnicalDescription(), Ausgabetexte.MissingThing_i.Replace("{0}", Ausgabetexte.CanNode));
                    }
                }

                // 0 and Int32.MinValue both mean that no number was entered.
                if (cs.Number == Int32.MinValue || cs.Number == 0)
                    taltanorMessageContainer.Add(MessageType.ERROR, smartProduct.GetTechnicalDescription(), Ausgabetexte.MissingThing_i.Replace("{0}", Ausgabetexte.Number));
            }

            // Text that is too long adds only an INFO; the limit comes from the shared basic
            // settings, and {0} gets the full text.
            if (cs.Text != null && cs.Text.Length > DataLoaderFactory.Instance.TaltanorBasicSettings.MaxDescriptionTxtLength)
                taltanorMessageContainer.Add(MessageType.INFO, smartProduct.GetTechnicalDescription(), Ausgabetexte.MaxCharLength.Replace("{0}", cs.Text).Replace("{1}", DataLoaderFactory.Instance.TaltanorBasicSettings.MaxDescriptionTxtLength.ToString()));

            // Null or empty text is reported twice: an ERROR for the missing description here and
            // an INFO just below.
            if (string.IsNullOrEmpty(cs.Text))
                taltanorMessageContainer.Add(MessageType.ERROR, smartProduct.GetTechnicalDescription(), Ausgabetexte.MissingInput.Replace("{0}", Ausgabetexte.Description));

            if (string.IsNullOrEmpty(cs.Text))
                taltanorMessageContainer.Add(MessageType.INFO, smartProduct.GetTechnicalDescription(), Ausgabetexte.NoXYZ.Replace("{0}", Ausgabetexte.NoDiscription));

            // Equal values pass. For example, warn 80 with error 70 fails, because the warning
            // must not lie above the upper error limit.
            if (cs.LimitWarnHigher > cs.LimitErrorHigher)
                taltanorMessageContainer.Add(MessageType.ERROR, smartProduct.GetTechnicalDescription(), Ausgabetexte.LimitWarnDegrees + Ausgabetexte.HastToBeSmalerAs + cs.LimitErrorHigher, "lblLimitWarnHigher");

            // The lower side mirrors this: warn -5 with error 0 fails, while warn 0 with error -5
            // passes.
            if (cs.LimitWarnLower < cs.LimitErrorLower)
                taltanorMessageContainer.Add(MessageType.ERROR, smartProduct.GetTechnicalDescription(), Ausgabetexte.LimitWarnDegrees + Ausgabetexte.HastToBeGreaterAs + cs.LimitErrorLower, "lblLimitWarnLower");
          
            if(this.MoreThenTwoDisplay(cs))
                taltanorMessageContainer.Add(MessageType.ERROR, smartProduct.GetTechnicalDescription(), "Die Ausgabe von Meldungen ist auf maximal zwei Display begrenzt.");

        }

        internal Boolean MoreThenTwoDisplay(CanSensor canSensor)
        {
            // When the display set is marked IsAll, the number of displays in the sensor's module
            // is passed to CountDisplays; otherwise 0 is passed. Only a result above 2 is
            // reported, so exactly two still passes.
            DisplayIdSet displayIdSet = canSensor.GetDisplayIdSet();
            int countAll = displayIdSet.IsAll ? this.GetDataLoader().GetCanDisplayCtl().GetReservoir().GetSmartProducts(canSensor.ModuleNr).Count : 0;

            return displayIdSet.CountDisplays(countAll) > 2;
        }

    }
}

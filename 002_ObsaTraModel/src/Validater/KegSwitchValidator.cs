/*
 * Checks every KegSwitcher of one module against configured parameter ranges. Each of the fifteen
 * parameters has a RangeValue field, built once when the validator is created, from the range
 * stored in SysParams under the field's own name. Validating a product first loads all its values
 * into these fields with SetValue, then asks each field to check itself with ERROR severity.
 * Because the fields keep the values of the product last validated, one instance has to finish one
 * product before it starts the next.
 */
using ObsaTra.DataManager;
using ObsaTra.Model.Data;

namespace ObsaTra.Model.Validater
{
    #region Class: KegSwitchValidator -----------------------------------------
    internal class KegSwitchValidator : TaltanorValidator
    {
        #region --- members -------------------------------------------------------
        /// <summary>
        /// Each field is paired with the SysParams range whose key matches its name. Adding a
        /// parameter means adding a field here, plus a SetValue call and a Validate call in
        /// Validate(SmartProduct, ...).
        /// </summary>
        private readonly RangeValue FeedLines = new RangeValue(SysParams.GetRange<Range>("FeedLines"));
        private readonly RangeValue MaxAllowedActiveKegs = new RangeValue(SysParams.GetRange<Range>("MaxAllowedActiveKegs"));
        private readonly RangeValue PressureSensorSwitchingThreshold = new RangeValue(SysParams.GetRange<Range>("PressureSensorSwitchingThreshold"));
        private readonly RangeValue PressureBuildUpMaxWaitTimeSeconds10 = new RangeValue(SysParams.GetRange<Range>("PressureBuildUpMaxWaitTimeSeconds10"));
        private readonly RangeValue WaitAfterEmptySeconds10 = new RangeValue(SysParams.GetRange<Range>("WaitAfterEmptySeconds10"));
        private readonly RangeValue MaxVentAttempts = new RangeValue(SysParams.GetRange<Range>("MaxVentAttempts"));
        private readonly RangeValue MaxVentTimeSeconds10 = new RangeValue(SysParams.GetRange<Range>("MaxVentTimeSeconds10"));
        private readonly RangeValue VentAttemptPauseSeconds10 = new RangeValue(SysParams.GetRange<Range>("VentAttemptPauseSeconds10"));
        private readonly RangeValue VentTimeReductionSecondsPerHour = new RangeValue(SysParams.GetRange<Range>("VentTimeReductionSecondsPerHour"));
        private readonly RangeValue AutomaticPostVents = new RangeValue(SysParams.GetRange<Range>("AutomaticPostVents"));
        private readonly RangeValue PostVentTimeSeconds10 = new RangeValue(SysParams.GetRange<Range>("PostVentTimeSeconds10"));
        private readonly RangeValue PostVentPauseSeconds10 = new RangeValue(SysParams.GetRange<Range>("PostVentPauseSeconds10"));
        private readonly RangeValue WaterRinseDurationSeconds = new RangeValue(SysParams.GetRange<Range>("WaterRinseDurationSeconds"));
        private readonly RangeValue WaterRinseWaitTimeSeconds = new RangeValue(SysParams.GetRange<Range>("WaterRinseWaitTimeSeconds"));
        private readonly RangeValue AdditionalValvesFunction = new RangeValue(SysParams.GetRange<Range>("AdditionalValvesFunction"));
        #endregion

        #region --- constructor ---------------------------------------------------
        #endregion
        #region --- public methods ------------------------------------------------
        internal override TaltanorMessageContainer Validate(short moduleNr)
        {
            TaltanorMessageContainer taltanorMessageContainer = new TaltanorMessageContainer(Name);

            // When the loader has no KegSwitcher controller there is nothing to check, and an
            // empty container is returned.
            if (DataLoaderFactory.Instance.GetDataLoader().GetKegSwitcherCtl() == null) return taltanorMessageContainer;

            // Unlike the system-wide validators, this one fetches only the products that belong to
            // the given moduleNr.
            foreach (KegSwitcher kegSwitcher in
                 DataLoaderFactory.Instance.GetDataLoader().GetKegSwitcherCtl().GetReservoir().GetSmartProducts(moduleNr))
            {
                // Every product writes into the same container, so messages from all keg switchers
                // of the module are returned together.
                Validate(kegSwitcher, taltanorMessageContainer);
            }

            return taltanorMessageContainer;
        }

        #endregion

        #region --- internal methods ----------------------------------------------
        internal override void Validate(SmartProduct smartProduct,
            TaltanorMessageContainer taltanorMessageContainer)
        {
            // A product of another type gets a single ERROR built from its technical description
            // and the expected type name, and no range is checked.
            KegSwitcher kegSwitcher = (smartProduct as KegSwitcher);
            if (kegSwitcher == null)
            {
                taltanorMessageContainer.Add(
                    MessageType.ERROR,
                    smartProduct.GetTechnicalDescription (),
                    Ausgabetexte.WrongSmartProductType
                        .Replace("{0}", smartProduct.GetTechnicalDescription())
                        .Replace("{1}", "KegSwitcher"),
                    "");
            }
            else
            {
                // All values are set before any is checked. Each RangeValue keeps its value until
                // the next SetValue, so a missing call here would check the previous product's
                // value.
                FeedLines.SetValue(kegSwitcher.FeedLines);
                MaxAllowedActiveKegs.SetValue (kegSwitcher.MaxAllowedActiveKegs);
                PressureSensorSwitchingThreshold.SetValue(kegSwitcher.PressureSensorSwitchingThreshold);
                PressureBuildUpMaxWaitTimeSeconds10.SetValue(kegSwitcher.PressureBuildUpMaxWaitTimeSeconds10);
                WaitAfterEmptySeconds10.SetValue(kegSwitcher.WaitAfterEmptySeconds10);
                MaxVentAttempts.SetValue(kegSwitcher.MaxVentAttempts);
                MaxVentTimeSeconds10.SetValue(kegSwitcher.MaxVentTimeSeconds10);
                VentAttemptPauseSeconds10.SetValue(kegSwitcher.VentAttemptPauseSeconds10);
                VentTimeReductionSecondsPerHour.SetValue(kegSwitcher.VentTimeReductionSecondsPerHour);
                AutomaticPostVents.SetValue(kegSwitcher.AutomaticPostVents);
                PostVentTimeSeconds10.SetValue(kegSwitcher.PostVentTimeSeconds10);
                PostVentPauseSeconds10.SetValue(kegSwitcher.PostVentPauseSeconds10);
                WaterRinseDurationSeconds.SetValue(kegSwitcher.WaterRinseDurationSeconds);
                WaterRinseWaitTimeSeconds.SetValue(kegSwitcher.WaterRinseWaitTimeSeconds);
                AdditionalValvesFunction.SetValue(kegSwitcher.AdditionalValvesFunction);

                // Each parameter is checked independently with the same ERROR severity, and every
                // failing check adds its result to the shared container.
                FeedLines.Validate(taltanorMessageContainer, MessageType.ERROR);
                MaxAllowedActiveKegs.Validate (taltanorMessageContainer, MessageType.ERROR);
                PressureSensorSwitchingThreshold.Validate(taltanorMessageContainer, MessageType.ERROR);
                PressureBuildUpMaxWaitTimeSeconds10.Validate(taltanorMessageContainer, MessageType.ERROR);
                WaitAfterEmptySeconds10.Validate(taltanorMessageContainer, MessageType.ERROR);
                MaxVentAttempts.Validate(taltanorMessageContainer, MessageType.ERROR);
                MaxVentTimeSeconds10.Validate(taltanorMessageContainer, MessageType.ERROR);
                VentAttemptPauseSeconds10.Validate(taltanorMessageContainer, MessageType.ERROR);
                VentTimeReductionSecondsPerHour.Validate(taltanorMessageContainer, MessageType.ERROR);
                AutomaticPostVents.Validate(taltanorMessageContainer, MessageType.ERROR);
                PostVentTimeSeconds10.Validate(taltanorMessageContainer, MessageType.ERROR);
                PostVentPauseSeconds10.Validate(taltanorMessageContainer, MessageType.ERROR);
                WaterRinseDurationSeconds.Validate(taltanorMessageContainer, MessageType.ERROR);
                WaterRinseWaitTimeSeconds.Validate(taltanorMessageContainer, MessageType.ERROR);
                AdditionalValvesFunction.Validate(taltanorMessageContainer, MessageType.ERROR);
            }
        }
        #endregion
    }
    #endregion
}

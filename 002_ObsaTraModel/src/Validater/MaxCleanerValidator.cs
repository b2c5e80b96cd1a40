/*
 * Range-checks the settings of each cleaner in a module. Twelve RangeValue fields are built once
 * per validator, each from the system parameter range with the matching key. For each cleaner, the
 * per-product Validate loads its twelve values into these fields and then has each field validate
 * itself, adding an ERROR for every value out of range. The fields keep their values between
 * calls, so loading and validating one cleaner must stay together and in that order.
 */
using System;
using ObsaTra.Model.Data;
using ObsaTra.Model.DataCtl;
using ObsaTra.Model.Mux;
using ObsaTra.DataManager;
namespace ObsaTra.Model.Validater
{
    internal class MaxCleanerValidator : TaltanorValidator
    {
        /// <summary>
        /// Each range is looked up by key in SysParams when the validator is constructed;
        /// afterwards the field also holds the value under test for the current cleaner.
        /// </summary>
        private readonly RangeValue WaterSafetyTimeMinutes = new(SysParams.GetRange<Range>("WaterSafetyTimeMinutes"));
        private readonly RangeValue SodaSafetyTimeMinutes = new(SysParams.GetRange<Range>("SodaSafetyTimeMinutes"));
        private readonly RangeValue LyeSafetyTimeMinutes = new(SysParams.GetRange<Range>("LyeSafetyTimeMinutes"));
        private readonly RangeValue Co2SurgeSafetyTimeMinutes = new(SysParams.GetRange<Range>("Co2SurgeSafetyTimeMinutes"));
        private readonly RangeValue Co2SurgeValveActiveTimeSeconds10 = new(SysParams.GetRange<Range>("Co2SurgeValveActiveTimeSeconds10"));
        private readonly RangeValue Co2SurgeValvePauseIntervalSeconds10 = new(SysParams.GetRange<Range>("Co2SurgeValvePauseIntervalSeconds10"));
        private readonly RangeValue RinseActiveTimeSeconds = new(SysParams.GetRange<Range>("RinseActiveTimeSeconds"));
        private readonly RangeValue RinseImpulses = new(SysParams.GetRange<Range>("RinseImpulses"));
        private readonly RangeValue RinsePauseIntervalMinutes = new(SysParams.GetRange<Range>("RinsePauseIntervalMinutes"));
        private readonly RangeValue FillContainerImpulses = new(SysParams.GetRange<Range>("FillContainerImpulses"));
        private readonly RangeValue Co2SurgeCleaningFunction = new(SysParams.GetRange<Range>("Co2SurgeCleaningFunction"));
        private readonly RangeValue LyeCleaningFunction = new(SysParams.GetRange<Range>("LyeCleaningFunction"));

        internal override TaltanorMessageContainer Validate(short moduleNr)
        {
            var container = new TaltanorMessageContainer(Name);

            // Without a cleaner control the module has nothing to check, and an empty container is
            // returned instead of dereferencing null.
            if (DataLoaderFactory.Instance.GetDataLoader().GetMaxCleanerCtl() == null)
            {
                return container;
            }

            foreach (var maxCleaner in DataLoaderFactory.Instance.GetDataLoader().GetMaxCleanerCtl().GetReservoir().GetSmartProducts(moduleNr))
            {
                Validate(maxCleaner, container);
            }

            return container;
        }

        internal override void Validate(SmartProduct smartProduct, TaltanorMessageContainer taltanorMessageContainer)
        {
            var maxCleaner = smartProduct as MaxCleaner;
            // A product of another type gets one error naming both types and is not range-checked.
            if (maxCleaner == null)
            {
                taltanorMessageContainer.Add(MessageType.ERROR, smartProduct.GetTechnicalDescription(), Ausgabetexte.WrongSmartProductType.Replace("{0}", smartProduct.GetTechnicalDescription()).Replace("{1}", nameof(MaxCleaner)));
                return;
            }

            // All twelve values are loaded before any check runs, so every field validates the
            // current cleaner and not the values left from the previous call.
            WaterSafetyTimeMinutes.SetValue(maxCleaner.WaterSafetyTimeMinutes);
            SodaSafetyTimeMinutes.SetValue(maxCleaner.SodaSafetyTimeMinutes);
            LyeSafetyTimeMinutes.SetValue(maxCleaner.LyeSafetyTimeMinutes);
            Co2SurgeSafetyTimeMinutes.SetValue(maxCleaner.Co2SurgeSafetyTimeMinutes);
            Co2SurgeValveActiveTimeSeconds10.SetValue(maxCleaner.Co2SurgeValveActiveTimeSeconds10);
            Co2SurgeValvePauseIntervalSeconds10.SetValue(maxCleaner.Co2SurgeValvePauseIntervalSeconds10);
            RinseActiveTimeSeconds.SetValue(maxCleaner.RinseActiveTimeSeconds);
            RinseImpulses.SetValue(maxCleaner.RinseImpulses);
            RinsePauseIntervalMinutes.SetValue(maxCleaner.RinsePauseIntervalMinutes);
            FillContainerImpulses.SetValue(maxCleaner.FillContainerImpulses);
            Co2SurgeCleaningFunction.SetValue(maxCleaner.Co2SurgeCleaningFunction);
            LyeCleaningFunction.SetValue(maxCleaner.LyeCleaningFunction);

            // Every field is validated even after an earlier one fails, so one cleaner can add up
            // to twelve errors, each of type ERROR.
            WaterSafetyTimeMinutes.Validate(taltanorMessageContainer, MessageType.ERROR);
            SodaSafetyTimeMinutes.Validate(taltanorMessageContainer, MessageType.ERROR);
            LyeSafetyTimeMinutes.Validate(taltanorMessageContainer, MessageType.ERROR);
            Co2SurgeSafetyTimeMinutes.Validate(taltanorMessageContainer, MessageType.ERROR);
            Co2SurgeValveActiveTimeSeconds10.Validate(taltanorMessageContainer, MessageType.ERROR);
            Co2SurgeValvePauseIntervalSeconds10.Validate(taltanorMessageContainer, MessageType.ERROR);
            RinseActiveTimeSeconds.Validate(taltanorMessageContainer, MessageType.ERROR);
            RinseImpulses.Validate(taltanorMessageContainer, MessageType.ERROR);
            RinsePauseIntervalMinutes.Validate(taltanorMessageContainer, MessageType.ERROR);
            FillContainerImpulses.Validate(taltanorMessageContainer, MessageType.ERROR);
            Co2SurgeCleaningFunction.Validate(taltanorMessageContainer, MessageType.ERROR);
            LyeCleaningFunction.Validate(taltanorMessageContainer, MessageType.ERROR);

        }

    }
}

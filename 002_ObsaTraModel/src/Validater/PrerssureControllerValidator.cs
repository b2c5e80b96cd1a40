/*
 * Checks each pressure controller of a module and collects errors and warnings in one message
 * container. Validate(moduleNr) takes the module's controllers from the pressure controller
 * reservoir and, for each one, runs the field checks in Validate(SmartProduct, ...) and then
 * ValidatePair, both writing to the same container. Some checks depend on the data loader's major
 * version: below 66 the keg empty indicator and the start flow are also checked. Rules that
 * involve other objects, such as gas valve support, a missing valve and pair partners, are
 * delegated to the pressure controller control object reached through GetDataLoader().
 */
using ObsaTra.DataManager;
using ObsaTra.Model.Components;
using ObsaTra.Model.Data;
using ObsaTra.Model.DataCtl;
using System;

namespace ObsaTra.Model.Validater
{
    internal class PrerssureControllerValidator : TaltanorValidator
    {
        /// <summary>
        /// True when the data loader reports major version 66 or higher; the version is queried
        /// anew on every call rather than cached here.
        /// </summary>
        private static bool IsV66Plus()
        {
            return DataLoaderFactory.Instance.GetMajorVersion() >= 66;
        }

        /// <summary>
        /// Creates one container named after this validator and fills it with the messages for
        /// every controller of the module; a module with no controllers yields a container with no
        /// messages.
        /// </summary>
        internal override TaltanorMessageContainer Validate(short moduleNr)
        {
            var taltanorMessageContainer = new TaltanorMessageContainer(Name);
               
            foreach (PressureController pressureController in GetDataLoader().GetPressureControllerCtl().GetReservoir().GetSmartProducts(moduleNr))
            {
                Validate(pressureController, taltanorMessageContainer);
                // Pair checks run after the field checks, so a controller's pairing messages
                // follow its own field messages in the container.
                ValidatePair(pressureController,taltanorMessageContainer);
            }

            return taltanorMessageContainer;
           
        }

     
        /// <summary>
        /// A product that is not a PressureController gets only the wrong type error. Otherwise
        /// every check below runs independently, so one controller can collect several messages.
        /// </summary>
        internal override void Validate(SmartProduct smartProduct, TaltanorMessageContainer taltanorMessageContainer)
        {
            PressureController cloneDrinkArticle = smartProduct as PressureController;

            if (cloneDrinkArticle == null) { if (cloneDrinkArticle == null) {
                    taltanorMessageContainer.Add(MessageType.ERROR, smartProduct.GetTechnicalDescription(), Ausgabetexte.WrongSmartProductType.Replace("{0}", smartProduct.GetTechnicalDescription()).Replace("{1}", "TapStartVenting"), "");
                    return; } }

            // Each missing part is reported as a separate error. These null tests do not stop
            // later checks, because each later check that dereferences a part guards it itself.
            if (string.IsNullOrEmpty(cloneDrinkArticle.Description))
            {
                taltanorMessageContainer.Add(MessageType.ERROR, smartProduct.GetTechnicalDescription(), ": " + Ausgabetexte.MissingThing_i.Replace("{0}", "Description"), "");
            }
            // The keg empty indicator is required only when the major version is below 66.
            if(!IsV66Plus() && cloneDrinkArticle.EmptyIndicatorKeg == null)
            {
                taltanorMessageContainer.Add(MessageType.ERROR, smartProduct.GetTechnicalDescription(), ": " + Ausgabetexte.MissingThing_i.Replace("{0}", "EmptyIndicatorKeg"), "");
            }
            if (cloneDrinkArticle.EmptyIndicatorTap == null)
            {
                taltanorMessageContainer.Add(MessageType.ERROR, smartProduct.GetTechnicalDescription(), ": " + Ausgabetexte.MissingThing_i.Replace("{0}", "EmptyIndicatorTap"), "");
            }
            if (cloneDrinkArticle.PressureSensor == null)
            {
                taltanorMessageContainer.Add(MessageType.ERROR, smartProduct.GetTechnicalDescription(), ": " + Ausgabetexte.MissingThing_i.Replace("{0}", "PressureSensor"), "");
            }
            if (cloneDrinkArticle.TemperatureSensor == null)
            {
                taltanorMessageContainer.Add(MessageType.ERROR, smartProduct.GetTechnicalDescription(), ": " + Ausgabetexte.MissingThing_i.Replace("{0}", "TemperatureSensor"), "");
            }


            // The Mbar and Ml values go through Util.MilliToBaseUnit before their range check. The
            // Degrees fields, the run time increase taken from its getter and the drink
            // temperature are checked as they are.
            taltanorMessageContainer.Add(ValidateRangeValue   ("SaturationPress1Degrees", cloneDrinkArticle.SaturationPress1Degrees)); 
            taltanorMessageContainer.Add(ValidateDoubleRangeValue("SaturationPress1Mbar", Util.MilliToBaseUnit(cloneDrinkArticle.SaturationPress1Mbar)));       
            taltanorMessageContainer.Add(ValidateRangeValue   ("SaturationPress2Degrees", cloneDrinkArticle.SaturationPress2Degrees)); 
            taltanorMessageContainer.Add(ValidateDoubleRangeValue("SaturationPress2Mbar", Util.MilliToBaseUnit(cloneDrinkArticle.SaturationPress2Mbar)));
            taltanorMessageContainer.Add(ValidateDoubleRangeValue("OverPressStandbyMbar", Util.MilliToBaseUnit(cloneDrinkArticle.OverPressStandbyMbar)));
            taltanorMessageContainer.Add(ValidateDoubleRangeValue("OverPressIdleMbar", Util.MilliToBaseUnit(cloneDrinkArticle.OverPressIdleMbar)));
            taltanorMessageContainer.Add(ValidateDoubleRangeValue("OverPressLowMbar", Util.MilliToBaseUnit(cloneDrinkArticle.OverPressLowMbar)));
            taltanorMessageContainer.Add(ValidateDoubleRangeValue("OverPressHighMbar", Util.MilliToBaseUnit(cloneDrinkArticle.OverPressHighMbar)));
            // Start flow is range-checked only below version 66, the same version rule as the keg
            // indicator above.
            if(!IsV66Plus())
            {
                taltanorMessageContainer.Add(ValidateDoubleRangeValue("StartFlowMl", Util.MilliToBaseUnit(cloneDrinkArticle.StartFlowMl)));
            }           
            taltanorMessageContainer.Add(ValidateDoubleRangeValue("HighFlowMl", Util.MilliToBaseUnit(cloneDrinkArticle.HighFlowMl)));
            taltanorMessageContainer.Add(ValidateDoubleRangeValue("RunTimePressIncrMbar", cloneDrinkArticle.GetRunTimePressIncrBarPerDay()));
            taltanorMessageContainer.Add(ValidateDoubleRangeValue("RunTimePressMaxMbar", Util.MilliToBaseUnit(cloneDrinkArticle.RunTimePressMaxMbar)));
            taltanorMessageContainer.Add(ValidateDoubleRangeValue("DrinkTemperatureDegrees", cloneDrinkArticle.DrinkTemperatureDegrees));
            // Runs only when a sensor is set; the controller control decides whether that sensor
            // can carry a gas valve.
            if(cloneDrinkArticle.PressureSensor != null && !GetDataLoader().GetPressureControllerCtl().CanCarryGasValve(cloneDrinkArticle.PressureSensor))
            {
                taltanorMessageContainer.Add(MessageType.ERROR, smartProduct.GetTechnicalDescription(), ": " + Ausgabetexte.PressureSensorWithoutGasValve.Replace("{0}", cloneDrinkArticle.PressureSensor.GetTechnicalDescription()), "");
            }
            // A missing pressure valve is reported as a warning, unlike the missing parts above,
            // which are errors.
            if(GetDataLoader().GetPressureControllerCtl().IsPressureValveMissing(cloneDrinkArticle))
            {
                taltanorMessageContainer.Add(MessageType.WARNING, smartProduct.GetTechnicalDescription(), ": " + Ausgabetexte.PressureValveMissing, "");
            }
            // A valve that is set must be of type GAS_CONTROL; the error is filed under the
            // valve's own technical description.
            if (cloneDrinkArticle.PressureValve != null && cloneDrinkArticle.PressureValve.Type != ValveTypeEnum.GAS_CONTROL)
            {
                taltanorMessageContainer.Add(MessageType.ERROR, cloneDrinkArticle.PressureValve.GetTechnicalDescription(), ": " + Ausgabetexte.AnotherTypeExpeced.Replace("{0}", Util.EnumTranslate(ValveTypeEnum.GAS_CONTROL)), "");
            }
            // When both are set, their Number values must match: valve 3 with sensor 3 passes,
            // valve 3 with sensor 4 is reported. This message carries no technical description.
            if(cloneDrinkArticle.PressureValve != null && cloneDrinkArticle.PressureSensor != null 
                && cloneDrinkArticle.PressureValve.Number != cloneDrinkArticle.PressureSensor.Number)
            {
                taltanorMessageContainer.Add(MessageType.ERROR, " Ventilnummer CAN und Drucksensor CAN müssen identisch und die selbe Nummer haben.");
            }
            // The raw Mbar values are compared, so pressure 1 may equal pressure 2 but not exceed
            // it: 2000 against 1500 is reported, 1500 against 1500 is not.
            if(cloneDrinkArticle.SaturationPress1Mbar > cloneDrinkArticle.SaturationPress2Mbar)
            {
                taltanorMessageContainer.Add(MessageType.ERROR, Ausgabetexte.SaturationPress2Mbar + " " + Ausgabetexte.HastToBeGreaterAs + Ausgabetexte.SaturationPress1Mbar);
            }
            // The same ordering rule applies to the two saturation temperatures.
            if (cloneDrinkArticle.SaturationPress1Degrees > cloneDrinkArticle.SaturationPress2Degrees)
            {
                taltanorMessageContainer.Add(MessageType.ERROR, Ausgabetexte.SaturationPress2Degrees + " " + Ausgabetexte.HastToBeGreaterAs + Ausgabetexte.SaturationPress1Degrees);
            }


        }

        /// <summary>
        /// Only types that MuxPressureController marks as paired are checked. A missing partner is
        /// reported and ends the check, since there is nothing to compare. Equal pair parameters
        /// are required only for types that are visible in the menu.
        /// </summary>
        private void ValidatePair(PressureController pressureController, TaltanorMessageContainer taltanorMessageContainer)
        {
            if (!ObsaTra.Model.Mux.MuxPressureController.IsPaired(pressureController.Type))
            { 
                return;
            }
            var pairPartner = GetDataLoader().GetPressureControllerCtl().GetPairPartner(pressureController); 
            if(pairPartner == null)
            {
                taltanorMessageContainer.Add(MessageType.ERROR, pressureController.GetTechnicalDescription(), ": " + Ausgabetexte.PairPartnerMissing, "");
                return;
            }
            if(ObsaTra.Model.Mux.MuxPressureController.IsVisibleInMenu(pressureController.Type) && !pressureController.HasSamePairParameters(pairPartner))
            {
                taltanorMessageContainer.Add(MessageType.ERROR, pressureController.GetTechnicalDescription(), ": " + Ausgabetexte.PairParametersDiffer, "");
            }
        }
    }
}

/*
 * Checks the tilting stations of a module. A valve is required, an optional descent valve must
 * differ from it, neither may be used by another station, and the start delay and deactivation
 * percent must lie in their configured ranges. Most messages carry the name of the form field they
 * belong to, such as drpValve.
 */
using System;
using ObsaTra.Model.Data;
using ObsaTra.DataManager;
using ObsaTra.Model.Mux;

namespace ObsaTra.Model.Validater
{
    internal class TiltingStationValidator : TaltanorValidator
    {
        internal override TaltanorMessageContainer Validate(Int16 moduleNr)
        {
            TaltanorMessageContainer taltanorMessageContainer = new TaltanorMessageContainer(Name);

            // Without a tilting station controller the container stays empty.
            if (GetDataLoader().GetTiltingStationCtl() != null)
            {
                foreach (TiltingStation tiltingStation in GetDataLoader().GetTiltingStationCtl().GetReservoir().GetSmartProducts(moduleNr))
                    Validate(tiltingStation, taltanorMessageContainer);
            }
            return taltanorMessageContainer;
        }

        internal override void Validate(SmartProduct smartProduct, TaltanorMessageContainer taltanorMessageContainer)
        {
            if (smartProduct is not TiltingStation tiltingStation)
            {
                taltanorMessageContainer.Add(MessageType.ERROR, smartProduct.GetTechnicalDescription(),
                    Ausgabetexte.WrongSmartProductType.Replace("{0}", smartProduct.GetTechnicalDescription())
                    .Replace("{1}", nameof(TiltingStation)));
                return;
            }

            // Without a valve, the other-station check for it is skipped.
            if (tiltingStation.Valve == null)
            {
                taltanorMessageContainer.Add(MessageType.ERROR, smartProduct.GetTechnicalDescription(),
                    Ausgabetexte.MissingThing_i.Replace("{0}",Ausgabetexte.Valve), "drpValve");
            }
            else
            {
                ValidateNotUsedElsewhere(tiltingStation, tiltingStation.Valve, "drpValve", taltanorMessageContainer);
            }

            Valve descentValve = tiltingStation.DescentValve;
            // A descent valve with an empty DBKey counts as not set and is not checked.
            if (descentValve != null && !descentValve.DBKeyIsEmpty())
            {
                // Having the same key as the main valve is an error; only a different key goes on
                // to the other-station check.
                if (DBUtilities.DBKeyEquals(tiltingStation.Valve, descentValve))
                {
                    taltanorMessageContainer.Add(MessageType.ERROR, smartProduct.GetTechnicalDescription(),
                        Ausgabetexte.DescentValveSameAsValve, "drpDescentValve");
                }
                else
                {
                    ValidateNotUsedElsewhere(tiltingStation, tiltingStation.DescentValve, "drpDescentValve",
                        taltanorMessageContainer);
                }
            }

            // The ranges are read from system parameters on each call and built with the station's
            // value.
            RangeValue startDelay = new RangeValue(SysParams.GetRange<Range>("TiltingStation.StartDelayMs"), tiltingStation.StartDelayMs);
            startDelay.Validate(taltanorMessageContainer, MessageType.ERROR);
            RangeValue deactivationPercent = new RangeValue(SysParams.GetRange<Range>("TiltingStation.DeactivationPercent"), tiltingStation.DeactivationPercent);
            deactivationPercent.Validate(taltanorMessageContainer, MessageType.ERROR);
        }

        /// <summary>
        /// Asks the controller for a station other than this one that uses the valve; a missing
        /// controller yields null and adds nothing.
        /// </summary>
        private void ValidateNotUsedElsewhere(TiltingStation tiltingStation, Valve valve, String messageField, TaltanorMessageContainer taltanorMessageContainer)
        {
            TiltingStation Other = GetDataLoader().GetTiltingStationCtl()?.GetOtherTiltingStation(valve, tiltingStation);
            if (Other != null)
            {
                taltanorMessageContainer.Add(MessageType.ERROR, tiltingStation.GetTechnicalDescription(),
                   $"{valve.DisplayMember} {Ausgabetexte.IsAlreadyUsed}: {Ausgabetexte.TiltingStation} {Other.Description}", messageField);
            }
        }
    }
}

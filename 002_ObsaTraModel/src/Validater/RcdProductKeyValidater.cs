/*
 * Checks RCD product keys one at a time. The per-module Validate returns an empty container under
 * a fixed name, so keys are checked only when another validator, such as RcdValidater, passes them
 * in.
 */
using ObsaTra.Model.Components;
using ObsaTra.Model.Data;
using System;

namespace ObsaTra.Model.Validater
{
    internal class RcdProductKeyValidater : TaltanorValidator
    {
        internal override TaltanorMessageContainer Validate(short moduleNr)
        {
            TaltanorMessageContainer taltanorMessageContainer = new TaltanorMessageContainer("RcdProductKeyValidater");
            return taltanorMessageContainer;
        }

        internal override void Validate(SmartProduct smartProduct, TaltanorMessageContainer taltanorMessageContainer)
        {
            RcdProductKey rcdProductKey = smartProduct as RcdProductKey;
            // The portioning time must lie within 1000 to 10000 inclusive: 999 or 10001 is
            // reported, while 1000 and 10000 pass.
            if (rcdProductKey.GetPortioningTime() < 1000 || rcdProductKey.GetPortioningTime() > 10000)
            {
                taltanorMessageContainer.Add(MessageType.ERROR, rcdProductKey.GetTechnicalDescription(), Ausgabetexte.RCDProduct + " : " + rcdProductKey.Description + " " + Ausgabetexte.PortioningTime + " " + Ausgabetexte.ShouldBetween.Replace("{0}",((short)1000).ToString()).Replace("{1}",((short)10000).ToString()), "");
            }
        }     
    }
}

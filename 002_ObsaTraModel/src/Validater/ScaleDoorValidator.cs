/*
 * Validates the scale doors of a module. Each door needs a description that is unique among the
 * module's doors and a selected lock. When the valve has a CAN node and a sensor is assigned, the
 * sensor's CAN node and number must also match the valve's. Messages for all doors go into one
 * container per module.
 */
using ObsaTra.Model.Data;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ObsaTra.Model.Validater
{
    internal class ScaleDoorValidator : TaltanorValidator
    {
        internal override TaltanorMessageContainer Validate(short moduleNr)
        {
            var taltanorMessageContainer = new TaltanorMessageContainer(Name);
               
            foreach (ScaleDoor scaleDoor in GetDataLoader().GetScaleDoorCtl().GetReservoir().GetSmartProducts(moduleNr))
            {
                Validate(scaleDoor, taltanorMessageContainer);
            }

            return taltanorMessageContainer;
           
        }

      
        internal override void Validate(SmartProduct smartProduct, TaltanorMessageContainer taltanorMessageContainer)
        {
            ScaleDoor cloneScaleDoor = smartProduct as ScaleDoor;

            if (cloneScaleDoor == null)
            {
                taltanorMessageContainer.Add(MessageType.ERROR, smartProduct.GetTechnicalDescription(), Ausgabetexte.WrongSmartProductType.Replace("{0}", smartProduct.GetTechnicalDescription()).Replace("{1}", "ScaleDoor"), "");
                return;
            }

            // An empty description is reported here. A null description also yields an empty
            // duplicate list below, so no uniqueness error is added for it.
            if (string.IsNullOrEmpty(cloneScaleDoor.Description))
            {
                taltanorMessageContainer.Add(MessageType.ERROR, smartProduct.GetTechnicalDescription(), Ausgabetexte.NoDiscription, "");
            }

            // The list holds every door on this door's module with an equal description, the door
            // itself included, which is why the next test compares DBKeys.
            List<ScaleDoor> otherScaleDoors = GetDataLoader().GetScaleDoorCtl().GetReservoir().GetSmartProducts(cloneScaleDoor.ModuleNr).
                Where(x => cloneScaleDoor.Description != null && cloneScaleDoor.Description.Equals(x.Description)).ToList();
            // Reported when at least one other door on the module has the same description and
            // a different DBKey.
            if(otherScaleDoors.Any(x => !x.DBKey.Equals(cloneScaleDoor.DBKey)))
            {
                taltanorMessageContainer.Add(MessageType.ERROR, smartProduct.GetTechnicalDescription(),  Ausgabetexte.ScaleDoorDescriptionNotUnique + " " + cloneScaleDoor.Description, "");
            }

            if(cloneScaleDoor.LockDisplayLock == null)
            {
                taltanorMessageContainer.Add(MessageType.ERROR, smartProduct.GetTechnicalDescription(), Ausgabetexte.NoLockSelected, "");
            }
            // Node matching is checked only when the valve has a CAN node and a sensor is
            // assigned.
            if(cloneScaleDoor.Valve != null && cloneScaleDoor.Valve.CanNode != null && cloneScaleDoor.ScaleDoorSensor != null)
            {
                // A sensor without a CAN node is a serious error and ends validation of this door.
                if (cloneScaleDoor.ScaleDoorSensor.CanNode == null)
                {
                    taltanorMessageContainer.Add(MessageType.ERROR_SERIOUS, smartProduct.GetTechnicalDescription(), Ausgabetexte.NoCanNodeDefined, "");
                    return;
                }
                // A different node or a different number, for example sensor 2 against valve 3,
                // yields only an informational message.
                if(!cloneScaleDoor.ScaleDoorSensor.CanNode.DBKey.Equals(cloneScaleDoor.Valve.CanNode.DBKey)
                    || cloneScaleDoor.ScaleDoorSensor.Number != cloneScaleDoor.Valve.Number)
                {
                    taltanorMessageContainer.Add(MessageType.INFO, smartProduct.GetTechnicalDescription(), Ausgabetexte.Msg_ScaleDoor001, "");
                }
            }
        }

              
    }
}

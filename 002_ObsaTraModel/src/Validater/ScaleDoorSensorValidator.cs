/*
 * Validates the scale door sensors of a module. Each sensor must be of the right type, have a CAN
 * node that the circuit board control can resolve to a board, and carry a number. One container
 * collects the messages for all sensors of the module.
 */
using ObsaTra.Model.Data;
using System;

namespace ObsaTra.Model.Validater
{
    internal class ScaleDoorSensorValidator : TaltanorValidator
    {
        internal override TaltanorMessageContainer Validate(short moduleNr)
        {
            var taltanorMessageContainer = new TaltanorMessageContainer(Name);
             
            foreach (ScaleDoorSensor scaleDoorSensor in GetDataLoader().GetScaleDoorSensorCtl().GetReservoir().GetSmartProducts(moduleNr))
            {
                Validate(scaleDoorSensor, taltanorMessageContainer);
            }

            return taltanorMessageContainer;
           
        }

      
        internal override void Validate(SmartProduct smartProduct, TaltanorMessageContainer taltanorMessageContainer)
        {
            // A null product produces no message at all.
            if (smartProduct == null)
            {
                return;
            }

            if (!(smartProduct is ScaleDoorSensor scaleDoorSensor))
            {
                taltanorMessageContainer.Add(MessageType.ERROR, smartProduct.GetTechnicalDescription(), Ausgabetexte.WrongSmartProductType.Replace("{0}", smartProduct.GetTechnicalDescription()).Replace("{1}", "ScaleDoorSensor"), "");
                return;
            }

            // A missing CAN node and a node with no circuit board are both reported with the same
            // missing CAN node text.
            if (scaleDoorSensor.CanNode == null)
            {
                taltanorMessageContainer.Add(MessageType.ERROR, smartProduct.GetTechnicalDescription(), Ausgabetexte.MissingThing_i.Replace("{0}", Ausgabetexte.CanNode), "");
            }
            else if(GetDataLoader().GetCircuitBoardCtl().GetCircuitBoard(scaleDoorSensor.CanNode,true) == null)
            { 
                taltanorMessageContainer.Add(MessageType.ERROR, smartProduct.GetTechnicalDescription(), Ausgabetexte.MissingThing_i.Replace("{0}", Ausgabetexte.CanNode), "");
            }

            // Both int.MinValue and 0 count as no number; any other value, negative ones included,
            // passes.
            if(scaleDoorSensor.Number == int.MinValue || scaleDoorSensor.Number == 0)
            {
                taltanorMessageContainer.Add(MessageType.ERROR, smartProduct.GetTechnicalDescription(), Ausgabetexte.MissingThing_i.Replace("{0}", Ausgabetexte.Number), "");
            }
        }
               
    }
}

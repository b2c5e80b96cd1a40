/*
 * Validates a module's CAN node objects: length 1–2, sub-index 1–15 or empty, value not negative,
 * and a CAN node that exists for the object's module and node id. If the data loader has no
 * controller for these objects, Validate(moduleNr) returns an empty container. IsInRange holds the
 * bounds logic shared by the length and sub-index checks.
 */
using ObsaTra.Model.Data;
namespace ObsaTra.Model.Validater
{
    class CanNodeObjectValidator : TaltanorValidator
    {

        internal override TaltanorMessageContainer Validate(Int16 moduleNr)
        {
            var taltanorMessageContainer = new TaltanorMessageContainer(Name);

            if (GetDataLoader().GetCanNodeObjectCtl() != null)
            {
                foreach (CanNodeObject canNodeObject in GetDataLoader().GetCanNodeObjectCtl().GetReservoir().GetSmartProducts(moduleNr))
                    Validate(canNodeObject, taltanorMessageContainer);
            }

            return taltanorMessageContainer;
        }

        internal override void Validate(SmartProduct smartProduct, TaltanorMessageContainer taltanorMessageContainer)
        {
            // A null product is skipped without a message.
            if(smartProduct == null)
            {
                return;
            }
            CanNodeObject canNodeObject = smartProduct as CanNodeObject;
            if (canNodeObject == null)
            {
                taltanorMessageContainer.Add(MessageType.ERROR, smartProduct.GetTechnicalDescription(),
                                        Ausgabetexte.WrongSmartProductType.Replace("{0}", smartProduct.GetTechnicalDescription()).Replace("{1}", "CanNodeObject"));
                return;
            }

            // Length may not be empty, so 0 fails here. SubIndex below accepts -1, 0 and
            // Int32.MinValue as empty.
            if (!IsInRange(canNodeObject.Length, 1, 2, false))
                taltanorMessageContainer.Add(MessageType.ERROR, smartProduct.GetTechnicalDescription(),
                    Ausgabetexte.NotValid.Replace("{0}", " --> Length:" + canNodeObject.Length.ToString()));
            if (!IsInRange(canNodeObject.SubIndex, 1, 15, true))
                taltanorMessageContainer.Add(MessageType.ERROR, smartProduct.GetTechnicalDescription(),
                    Ausgabetexte.NotValid.Replace("{0}", " --> SubIndex:" + canNodeObject.SubIndex.ToString()));
            if (canNodeObject.Value < 0) taltanorMessageContainer.Add(MessageType.ERROR, smartProduct.GetTechnicalDescription(), Ausgabetexte.NotValid.Replace("{0}", " --> Value: " + canNodeObject.Value.ToString()));

            // The node is looked up by the object's module number and CAN node id.
            var key = new DBKey(canNodeObject.ModuleNr, canNodeObject.CanNodeId);
            var canNode = GetDataLoader().GetCanNodeCtl().GetReservoir().GetSmartProduct(key, true);
            if (canNode == null)
            {
                taltanorMessageContainer.Add(MessageType.ERROR,
                                        smartProduct.GetTechnicalDescription(),
                                        Ausgabetexte.MissingThing_i.Replace("{0}", " --> CanNode"));
            }

        }

        /// <summary>
        /// With emptyIsOK, -1, 0 and Int32.MinValue pass before the bounds are tested; otherwise
        /// they must fall in the bounds. Example: IsInRange(0, 1, 15, true) is true, while
        /// IsInRange(0, 1, 2, false) is false.
        /// </summary>
        public static bool IsInRange(int input, int minValue, int maxValue, bool emptyIsOK)
        {
            if (emptyIsOK)
            {
                if (input == -1 || input == 0 || input == Int32.MinValue)
                {
                    return true;
                }
            }
            // Both bounds are inclusive, so 1 and 15 pass for a 1–15 range.
            if (input >= minValue && input <= maxValue)
            {
                return true;
            }
            return false;
        }
    }
}

/*
 * Checks TAP keys for two settings that are allowed but reported as warnings. The module-wide
 * Validate passes every TAP key of the module to the per-product check. There, a key whose parent
 * differs from its start key's parent gets a warning, unless the key is an Adon type or sits on a
 * CAN node that is not a display. A second warning covers automode on a TAP key with a start/stop
 * behaviour other than INTERNAL or EXTERNAL.
 */
namespace ObsaTra.Model.Validater
{
    internal class TapKeyValidator : TaltanorValidator
    {
        internal override TaltanorMessageContainer Validate(short moduleNr)
        {
            var taltanorMessageContainer = new TaltanorMessageContainer(Name);
            foreach (Data.TapKey item in GetDataLoader().GetTapKeyCtl().GetReservoir().GetSmartProducts(moduleNr))
            {
                Validate(item, taltanorMessageContainer);
            }
            return taltanorMessageContainer;
        }
        internal override void Validate(SmartProduct smartProduct, TaltanorMessageContainer taltanorMessageContainer)
        {
            if (!(smartProduct is Data.TapKey tapKey))
            {
                taltanorMessageContainer.Add(MessageType.ERROR, smartProduct.GetTechnicalDescription(), Ausgabetexte.WrongSmartProductType.Replace("{0}", smartProduct.GetTechnicalDescription()).Replace("{1}", nameof(Data.TapKey)));
                return;
            }                        
            // int.MinValue stands for "no start key". A key without a start key therefore counts
            // as a mismatch unless its own ParentId is also int.MinValue.
            var parentId = int.MinValue;
            if (tapKey.StartKey != null)
            {
                parentId = tapKey.StartKey.ParentId;
            }
            if (!GetDataLoader().GetKeyCtl().IsAdonType(tapKey.Key) && tapKey.Key.ParentId != parentId)
            {
                // The warning is given when the key has no CAN node or its node is a display; keys
                // on other CAN nodes get no warning.
                if (tapKey.Key.CanNode == null || tapKey.Key.CanNode.IsDisplay())
                {
                    taltanorMessageContainer.Add(MessageType.WARNING, smartProduct.GetTechnicalDescription(), "Taste und Starttaste der Taste sollten auf dem gleichen Modul liegen");
                }
            }
            // Only TAP keys with automode on are checked. INTERNAL and EXTERNAL behaviour
            // are allowed without the warning.
            if ((tapKey.Key.Type == KeyTypeEnum.TAP) && tapKey.Key.AutomodeOn && (tapKey.StartStopBehaviour != StartStopBehaviourEnum.INTERNAL) && (tapKey.StartStopBehaviour != StartStopBehaviourEnum.EXTERNAL))
            {
                taltanorMessageContainer.Add(MessageType.WARNING, smartProduct.GetTechnicalDescription(), "Kreditautostart sollte inaktiv sein, wenn für das Start/Stop-Verhalten Sofortstart eingestellt ist.");
            }
        }
    }
}

using ObsaTra.Model.DataCtl;
using ObsaTra.Model.Mux;
using ObsaTra.Model.Data;
using ObsaTra.Model.Components;
using ObsaTra.DataManager;

namespace ObsaTra.Model.Validater
{
    /// <summary>
    /// Checks how many RCD and CodeCap keys sit on one display node. Only the CanNode overload does
    /// real work. The module overload always returns an empty container.
    /// </summary>
    internal class MaxCanKeyValidator : TaltanorValidator
    {
        internal override TaltanorMessageContainer Validate(short moduleNr)
        {
            return new TaltanorMessageContainer(Name);
        }

        /// <summary>
        /// neueTasten counts keys that arrive on the node and are not stored yet: the checks of a
        /// new or moved key keep the default 1, the module check passes 0.
        /// </summary>
        internal TaltanorMessageContainer Validate(CanNode canNode, int neueTasten = 1)
        {
            TaltanorMessageContainer container = new TaltanorMessageContainer(Name);
            // The main module is never limited here and always yields an empty container.
            if (canNode.IsMainModule())
            {
                return container;
            }
            KeyCtl keyCtl = GetDataLoader().GetKeyCtl();

            int actualCountKey = neueTasten + keyCtl.GetAdonKeys(canNode, true).Count + keyCtl.GetKeys(canNode.ModuleNr, canNode, MuxKey.GetValidKeyTypeEnums()).Count;
            // The allowance is the basic-settings maximum plus the key quantity of the matching
            // circuit board, if one exists. For example, 4 + 8 gives 12.
            int maxCount = DataLoaderFactory.Instance.TaltanorBasicSettings.MaxSpecialKeysOnDisplay;

            CircuitBoard circuitBoard = GetDataLoader().GetCircuitBoardCtl().GetCircuitBoardByBusID(canNode.ModuleNr, canNode.BusId);

            if (circuitBoard != null)
            {
                maxCount += circuitBoard.KeyQuantity;
            }

            

            // Only exceeding the allowance counts as a breach, because the test is >. With an
            // allowance of 12, a node with 12 stored keys passes, and a 13th key arriving on it is
            // reported.
            if (actualCountKey > maxCount)
            {
                container.Add(MessageType.ERROR, "Auf einem Display sollen maximal " + maxCount + " Tasten vom Typ RCD oder CodeCap liegen. es sind aber in Summe " + actualCountKey);
            }

            return container;
        }


        internal override void Validate(SmartProduct smartProduct, TaltanorMessageContainer taltanorMessageContainer)
        {

        }
    }
}

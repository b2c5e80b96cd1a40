/*
 * Checks the lock chosen for a product. The module-wide Validate returns an empty container, so
 * all findings come from the per-product Validate.
 */
using ObsaTra.DataManager;
using ObsaTra.Model.Data;
using ObsaTra.Model.DataCtl;

namespace ObsaTra.Model.Validater
{
    internal class LockDisplayLockValidator : TaltanorValidator
    {
        internal override TaltanorMessageContainer Validate(short moduleNr)
        {
            TaltanorMessageContainer taltanorMessageContainer = new(base.Name);
            return taltanorMessageContainer;
        }

        /// <summary>
        /// Reports only the first failing rule. A null input is an input error. A non-lock product
        /// or an Index of int.MinValue means no lock was selected. A main lock passes. A display
        /// lock needs a CanNode in the module whose BusId equals its Index. Any other lock must be
        /// found in the lock store by module, type and index.
        /// </summary>
        internal override void Validate(SmartProduct smartProduct, TaltanorMessageContainer taltanorMessageContainer)
        {
            if (smartProduct == null)
            {
                taltanorMessageContainer.Add(MessageType.ERROR, Ausgabetexte.ErrorInput);
            }
            else if (smartProduct is not LockDisplayLock lockDisplayLock || lockDisplayLock.Index == int.MinValue)
            {
                taltanorMessageContainer.Add(MessageType.ERROR, smartProduct.GetTechnicalDescription(), Ausgabetexte.NoLockSelected);
            }
            else if (!lockDisplayLock.IsMainLock())
            {
                if (lockDisplayLock.IsDisplayLock())
                {
                    if (GetDataLoader().GetCanNodeCtl().GetReservoir().GetSmartProducts(smartProduct.ModuleNr).Find((CanNode x) => lockDisplayLock.Index == x.BusId) == null)
                    {
                        taltanorMessageContainer.Add(MessageType.ERROR, smartProduct.GetTechnicalDescription(), "Das Schloss ist noch keinem Display zugeordnet und kann hier nicht verwendet werden.");
                    }
                }
                else if (GetDataLoader().GetLockCtl().GetLock(lockDisplayLock.ModuleNr, lockDisplayLock.Type, lockDisplayLock.Index) == null)
                {
                    taltanorMessageContainer.Add(MessageType.ERROR, smartProduct.GetTechnicalDescription(), Ausgabetexte.Lock + " " + Ausgabetexte.NotFound);
                }
            }
        }
    }
}

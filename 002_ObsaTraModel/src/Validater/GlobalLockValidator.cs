/*
 * Checks every GlobalLock record in the system, then checks that no module id appears in more than
 * one of them. The first pass copies each record's own messages into one container. The second
 * pass sorts the records by ModuleId and compares each one with the one before it. The moduleNr
 * argument is not used. When the loader has no GlobalLock controller, an empty container is
 * returned.
 */
using System.Linq;
using ObsaTra.Model.Data;
using ObsaTra.DataManager;

namespace ObsaTra.Model.Validater
{
    #region Class: GlobalLockValidator -----------------------------------------
    internal class GlobalLockValidator : TaltanorValidator
    {
        #region --- constructor ---------------------------------------------------
        #endregion
        #region  -- isModuleData ----------------------------------------------------

        internal override bool IsModuleData
        {
            get { return false; }
        }
        #endregion

        #region --- public methods ------------------------------------------------
        internal override TaltanorMessageContainer Validate(short moduleNr)
        {
            TaltanorMessageContainer taltanorMessageContainer = new TaltanorMessageContainer(Name);
            if (GetDataLoader().GetGlobalLockCtl() == null) return taltanorMessageContainer;
            foreach (GlobalLock globalLock in GetDataLoader().GetGlobalLockCtl().GetReservoir().GetSmartProducts())
            {
                Validate(globalLock, taltanorMessageContainer);
            }
            // Globallock is dataset for all modules of a system. Only one dataset per module is allowed.
            int moduleId = -1;
            // A second read of the reservoir is needed because the duplicate test needs the
            // records in ModuleId order, not in stored order.
            foreach (GlobalLock globalLock in GetDataLoader().GetGlobalLockCtl().GetReservoir()
                .GetSmartProducts().OrderBy(X => X.ModuleId))
            {
                // Sorting puts equal ModuleIds next to each other, so comparing with the previous
                // id finds every repeat. For example, ids 3, 1, 3 sort to 1, 3, 3 and give one
                // error, and three records for one module give two errors.
                if (moduleId == globalLock.ModuleId)
                {
                    taltanorMessageContainer.Add(
                        MessageType.ERROR,
                        "Doppelter Datensätze: Pro Modul darf es nur eine GlobalLock-Zuordnung geben.");
                }
                moduleId = globalLock.ModuleId;
            }

            return taltanorMessageContainer;
        }

        #endregion

        #region --- internal methods ----------------------------------------------
        internal override void Validate(SmartProduct smartProduct, TaltanorMessageContainer taltanorMessageContainer)
        {
            // A product of another type gets an ERROR whose text has {0} replaced by its technical
            // description and {1} by the expected type name.
            if ((smartProduct as GlobalLock) == null)
            {
                taltanorMessageContainer.Add(
                    MessageType.ERROR,
                    smartProduct.GetTechnicalDescription (),
                    Ausgabetexte.WrongSmartProductType
                        .Replace("{0}", smartProduct.GetTechnicalDescription())
                        .Replace("{1}", "GlobalLock"),
                    "");
            }
            else
            {
                // A GlobalLock adds no checks of its own here; it passes on the messages already
                // held in the product's own container.
                taltanorMessageContainer.Add(
                    smartProduct.TaltanorMessageContainer,
                    true);
            }
        }
        #endregion

    }
    #endregion
}

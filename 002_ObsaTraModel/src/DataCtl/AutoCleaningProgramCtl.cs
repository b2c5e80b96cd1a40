using ObsaTra.Model.Data;
using ObsaTra.Model.DataCtl;
using ObsaTra.Model.InitData;
using ObsaTra.Model.Reservoir;
using System.Collections.Generic;
using System.Linq;

namespace ObsaTra.Model.DataCtl
{
    /// <summary>
    /// Controller for automatic cleaning programs; the program number is the Id and links the
    /// tapline entries.
    /// </summary>
    public class AutoCleaningProgramCtl : SmartProductCtl
    {
        public AutoCleaningProgramCtl(ObsaTra.Model.DataFactory.AutoCleaningProgramFactory smartFactory, AutoCleaningProgramReservoir smartReservoir)
        {
            SetReservoir(smartReservoir);
            SetFactory(smartFactory);
        }

        internal AutoCleaningProgramReservoir GetReservoir()
        {
            return smartReservoir as AutoCleaningProgramReservoir;
        }

        /// <summary>
        /// Erzeugt eine neue, initialisierte Programm-Konfiguration.
        /// </summary>
        internal AutoCleaningProgram InitNewSmartProduct()
        {
            AutoCleaningProgram newSmartProduct = new AutoCleaningProgram();
            InitDataManager.Instance.InitSmartProduct(newSmartProduct);
            return newSmartProduct;
        }

        internal override bool Alter(SmartProduct smartProduct)
        {
            return AlterByIndex(smartProduct);
        }

        /// <summary>
        /// Liefert alle Programme aus dem Reservoir.
        /// </summary>
        public List<AutoCleaningProgram> GetAll()
        {
            return GetReservoir().GetSmartProducts();
        }

        /// <summary>
        /// Naechste freie Programmnummer = max(vorhandene) + 1; bei leerer Liste 1.
        /// </summary>
        internal int GetNextProgramNumber()
        {
            // E.g. numbers 1, 2 and 5 give 6; gaps are not reused.
            List<AutoCleaningProgram> existing = GetReservoir().GetSmartProducts();
            if (existing.Count == 0)
                return 1;
            return existing.Max(x => x.Id) + 1;
        }

        /// <summary>
        /// Prueft, ob eine Programmnummer noch nicht von einem anderen Eintrag belegt ist.
        /// ownKey wird beim Edit-Modus mitgegeben; ein Treffer zaehlt nur als Konflikt,
        /// wenn der DBKey von einem anderen Eintrag kommt.
        /// </summary>
        internal bool IsProgramNumberFree(int programNumber, DBKey ownKey)
        {
            // Numbers of 0 or below are never free.
            if (programNumber <= 0)
                return false;
            return !GetReservoir().GetSmartProducts().Any(x =>
                x.Id == programNumber && (ownKey == null || !x.DBKey.Equals(ownKey)));
        }

        /// <summary>
        /// Persistiert einen Programm-Satz. Wenn sich die Programmnummer aendert, werden
        /// die zugehoerigen AutoCleaningProgramTaplines-Eintraege auf die neue Nummer umgehaengt.
        /// </summary>
        internal override bool Update(SmartProduct smartProduct, DBKey dbKey)
        {
            AutoCleaningProgram program = (AutoCleaningProgram)smartProduct;
            // The dbKey holds the number before the edit; it is compared with the new Id to detect
            // a renumbering.
            int oldNumber = dbKey.Key1.KeyInt32;
            bool numberChanged = (program.Id != oldNumber);

            if (numberChanged && !IsProgramNumberFree(program.Id, dbKey))
            {
                LogWriter.Instance.Log(MessageType.ERROR,
                    "AutoCleaningProgramCtl.Update: Programmnummer " + program.Id + " ist bereits vergeben, Änderung von " + oldNumber + " abgebrochen.",
                    smartProduct);
                return false;
            }

            // The program is saved before the taplines are moved so they point at the stored
            // record with the new number.
            if (!base.Update(smartProduct, dbKey)) // alter
                return false;

            if (numberChanged)
            {
                LogWriter.Instance.Log(MessageType.BASIC,
                    "AutoCleaningProgram Programmnummer " + oldNumber + " -> " + program.Id + ", Taplines werden umgehängt.");
                GetDataLoader().GetAutoCleaningProgramTaplinesCtl()
                    .UpdateProgramNumber(oldNumber, GetReservoir().GetSmartProduct(program.DBKey, true));
            }
            return true;
        }

        /// <summary>
        /// Loescht ein Auto-Cleaning-Programm und alle zugehoerigen Tapline-Eintraege mit derselben
        /// Programmnummer.
        /// </summary>
        internal override bool Delete(SmartProduct smartProduct, ReportQueue preReporting = null)
        {
            LogWriter.Instance.Log(MessageType.BASIC, "Start löschen AutoCleaningProgram ", smartProduct);
            AutoCleaningProgram program = (AutoCleaningProgram)smartProduct;
            // Taplines go first, while the program number is still known to them.
            GetDataLoader().GetAutoCleaningProgramTaplinesCtl().DeleteByProgram(program.Id, preReporting);
            return base.Delete(program, preReporting);
        }
    }
}

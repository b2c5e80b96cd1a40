/*
 * Keeps the CAN address entries of a module in this controller's list, filled from a reservoir.
 * Insert, Update and Delete are refused; each logs a serious error and returns false.
 */
using ObsaTra.DataManager;
using ObsaTra.Model.Data;
using ObsaTra.Model.DataFactory;
using ObsaTra.Model.Reservoir;

namespace ObsaTra.Model.DataCtl
{
    public class SmartProductCanDomainCtl : SmartProductCtl
    {
        internal void AddSmartCanAddress(SmartReservoir smartReservoir, short modulNr)
        {
            foreach (SmartProduct smartProduct in smartReservoir.GetSmartProducts<SmartProduct>(modulNr))
            {
                // Each product is cast with as and added to the list even when its Key1 differs
                // from modulNr. The mismatch is only logged as a serious error.
                SmartCanAddress smartCanAdress = smartProduct as SmartCanAddress;
                this.AddSmartProductToListe(smartCanAdress);
                if (smartCanAdress.DBKey.Key1.KeyInt32 != modulNr)
                {
                    LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, "Fehler in SmartProductCanDomainCtl.AddSmartCanAddress: Key1.KeyInt32 muss doch die modulNr sein!");
                }
            }
        }

        internal override bool Insert(SmartProduct smartProduct)
        {
            // Nothing is written; the caller only receives false.
            LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, "Insert " + smartProduct.ToString() + " wird nicht unterstützt! Denke das wäre auch Falsch!");
            return false;
        }

        internal override bool Update(SmartProduct smartProduct, DBKey dbKey)
        {
            LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, "Update " + smartProduct.ToString() + " wird noch? nicht unterstützt!");
            return false;
        }

        internal override bool Delete(SmartProduct smartProduct, ReportQueue preReporting = null)
        {
            LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, "Delete " + smartProduct.ToString() + " wird noch? nicht unterstützt!");
            return false;
        }
    }
}

/*
 * Keeps cash ticket printer records per module, finds those attached to a given printer, logs each
 * deletion before the base delete, and sends Alter to the base class's index-based alter.
 */
using ObsaTra.Model.Data;
using ObsaTra.Model.DataFactory;
using ObsaTra.Model.Reservoir;
using System.Collections.Generic;

namespace ObsaTra.Model.DataCtl
{


    public class CashTicketPrinterCtl : SmartProductCtl
    {


        public CashTicketPrinterCtl(CashTicketPrinterFactory smartFactory, CashTicketPrinterReservoir smartReservoir)
        {
            SetReservoir(smartReservoir);
            SetFactory(smartFactory);
        }

        internal CashTicketPrinterReservoir GetReservoir()
        {
            return smartReservoir as CashTicketPrinterReservoir;
        }






        /// <summary>Liefert die CashTicketPrinter für einen Drucker</summary>
        internal List<Data.CashTicketPrinter> GetValves(Data.Printer printer)
        {
            // Returns the entries whose Printer has the same DBKey as the given printer, searching
            // only that printer's module; a null printer gives an empty list.
            if (printer == null) { return new List<Data.CashTicketPrinter>(); }
            return GetReservoir().GetSmartProducts(printer.ModuleNr).FindAll(delegate (Data.CashTicketPrinter x) {
                return x.Printer != null && x.Printer.DBKey.Equals(printer.DBKey);
            });
        }




        internal override bool Delete(SmartProduct smartProduct, ReportQueue preReporting = null)
        {
            LogWriter.Instance.Log(MessageType.BASIC, "Start löschen CashTicketPrinter ", smartProduct);
            Data.CashTicketPrinter cashTicketPrinter = (Data.CashTicketPrinter)smartProduct;

            return base.Delete(cashTicketPrinter, preReporting);
        }


        /// <summary>
        /// Alter goes through AlterByIndex instead of the base class's usual alter.
        /// </summary>
        internal override bool Alter(SmartProduct smartProduct)
        {
            return AlterByIndex(smartProduct);
        }

    }
}

/*
 * Manages bon-parser cash rows: a batch insert stamps each row with its cash id, Delete logs
 * before deleting, and Alter works by index.
 */
using ObsaTra.Model.Data;
using ObsaTra.Model.DataFactory;
using ObsaTra.Model.InitData;
using ObsaTra.Model.Reservoir;
using System.Collections.Generic;

namespace ObsaTra.Model.DataCtl
{
    public class BonParserCashCtl : SmartProductCtl
    {
        public BonParserCashCtl(BonParserCashFactory smartFactory, BonParserCashReservoir smartReservoir)
        {
            SetReservoir(smartReservoir);
            SetFactory(smartFactory);
        }

        internal BonParserCashReservoir GetReservoir()
        {
            return smartReservoir as BonParserCashReservoir;
        }

        internal bool Insert(List<BonParserCash> smartProducts, Cash cash)
        {
            // Every row is attempted even after a failure. The result is false if any insert
            // failed and true for an empty list.
            bool result = true;
            foreach (var smartProduct in smartProducts)
            {
                // The cash id is written into each row before its insert, whether or not the
                // insert succeeds.
                smartProduct.CashId = cash.Id;
                if (!Insert(smartProduct))
                {
                    result = false;
                }
            }
            return result;
        }

        internal override bool Delete(SmartProduct smartProduct, ReportQueue preReporting = null)
        {
            LogWriter.Instance.Log(MessageType.BASIC, "Start löschen BonParserCash ", smartProduct);

            // The cast throws InvalidCastException if anything other than a BonParserCash is
            // passed.
            BonParserCash bpc = (BonParserCash)smartProduct;
            return base.Delete(bpc, preReporting);
        }

        internal override bool Alter(SmartProduct smartProduct)
        {
            return AlterByIndex(smartProduct);
        }
    }
}

/*
 * Manages InforCash records through their reservoir and factory. Delete logs the start and then
 * passes the record to the base delete. Alter saves changes through AlterByIndex.
 */
using ObsaTra.Model.Data;
using ObsaTra.Model.DataFactory;
using ObsaTra.Model.Reservoir;

namespace ObsaTra.Model.DataCtl
{
    public class  InforCashCtl : SmartProductCtl
    {
        #region Constructor
        public InforCashCtl( InforCashFactory smartFactory,   InforCashReservoir smartReservoir)
        {
            SetReservoir(smartReservoir);
            SetFactory(smartFactory);
        }
        #endregion

        #region Reservoir
        internal  InforCashReservoir GetReservoir()
        {
            return smartReservoir as  InforCashReservoir;
        }
        #endregion

        #region Functions
        #region Create, Delete

        internal override bool  Delete(  SmartProduct  smartProduct, ReportQueue preReporting = null)
        {
            LogWriter.Instance.Log(MessageType.BASIC, "Start löschen InforCash ", smartProduct);

            // A non-InforCash argument throws InvalidCastException before the base delete runs.
            var inforCash =   (InforCash)smartProduct;
            return base.Delete(inforCash, preReporting);
        }
        #endregion
        #region Update

        internal override bool  Alter(  SmartProduct smartProduct)
	    {
		    // All changes are written through AlterByIndex.
		    return  AlterByIndex(smartProduct);
	    }
        #endregion
        #endregion
    }
}

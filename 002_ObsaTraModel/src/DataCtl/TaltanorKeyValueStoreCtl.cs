/*
 * Manages key-value entries kept outside the tap configuration. Insert and Update reject a null
 * product with a serious-error log and false before handing valid ones to the shared base logic.
 * Alter works by index.
 */
namespace ObsaTra.Model.DataCtl
{
    using ObsaTra.Model.DataFactory;
    using ObsaTra.Model.Reservoir;

    public class TaltanorKeyValueStoreCtl : TaltanorSystemCtl
    {
        public TaltanorKeyValueStoreCtl(TaltanorKeyValueStoreFactory smartFactory, TaltanorKeyValueStoreReservoir smartReservoir) : base()
        {
            this.SetReservoir(smartReservoir);
            this.SetFactory(smartFactory);
        }

        internal TaltanorKeyValueStoreReservoir GetReservoir()
        {
            return this.smartReservoir as TaltanorKeyValueStoreReservoir;
        }

        internal override bool Alter(SmartProduct smartProduct)
        {
            return this.AlterByIndex(smartProduct);
        }

        internal override bool Insert(SmartProduct smartProduct)
        {
            // A null product is logged and refused here, so nothing reaches the database layer.
            if (smartProduct == null)
            {
                LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, "Es wurde versucht ein Insert in die DB zu schreiben, ohne Daten zu übergeben.");
                return false;
            }

            return base.Insert(smartProduct);
        }

        internal override bool Update(SmartProduct smartProduct, DBKey dbKey)
        {
            if (smartProduct == null)
            {
                LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, "Es wurde versucht ein Update in die DB zu schreiben, ohne Daten zu übergeben.");
                return false;
            }

            // Updates go through UpdateBase with the given key rather than the base Update
            // override.
            return this.UpdateBase(smartProduct, dbKey);
        }
    }
}

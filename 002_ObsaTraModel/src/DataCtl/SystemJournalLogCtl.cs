/*
 * Loads the system journal log from its database into the reservoir and records the time span its
 * entries cover. LoadData opens the SYSTEM_JOURNAL connection, lets the factory fill this control,
 * then derives MinDateTime and MaxDateTime from the loaded event times. ClearData empties the
 * reservoir again.
 */
namespace ObsaTra.Model.DataCtl
{
    using ObsaTra.DataManager;
    using ObsaTra.Model.DataFactory;
    using ObsaTra.Model.Reservoir;
    using System;
    using System.Linq;

    public class SystemJournalLogCtl : TaltanorSystemCtl
    {
        public DateTime MinDateTime { get; private set; }

        public DateTime MaxDateTime { get; private set; }

        public SystemJournalLogCtl(SystemJournalLogFactory smartFactory, SystemJournalLogReservoir smartReservoir) : base()
        {
            this.SetReservoir(smartReservoir);
            this.SetFactory(smartFactory);
        }

        public SystemJournalLogReservoir GetReservoir()
        {
            return this.smartReservoir as SystemJournalLogReservoir;
        }

        internal void ClearData()
        {
            this.GetReservoir().Clear();
        }

        internal override bool Alter(SmartProduct smartProduct)
        {
            return this.AlterByIndex(smartProduct);
        }

        internal bool LoadData()
        {
            try
            {
                DataLoaderFactory.Instance.GetDataLoader().OpenConnection(DataLoaderFactory.Instance.GetConnection(DbId.SYSTEM_JOURNAL));

                (this.smartFactory as SystemJournalLogFactory).LoadData(this, DataLoaderFactory.Instance.GetConnection(DbId.SYSTEM_JOURNAL));

                // EventTime is a Unix timestamp converted to UTC. On an empty reservoir Min
                // throws, so LoadData then logs and returns false, and the previous bounds stay as
                // they were.
                this.MinDateTime = Model.DBUtilities.FromUnixTimeUTC(this.GetReservoir().GetSmartProducts().Min(x => x.EventTime));
                this.MaxDateTime = Model.DBUtilities.FromUnixTimeUTC(this.GetReservoir().GetSmartProducts().Max(x => x.EventTime));

                return true;
            }
            catch (Exception e)
            {
                LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, e.Message);
                return false;
            }
            finally
            {
                // This runs on success and failure alike, so the connection is closed even when
                // opening it threw.
                DataLoaderFactory.Instance.GetDataLoader().CloseConnection(DataLoaderFactory.Instance.GetConnection(DbId.SYSTEM_JOURNAL));
            }
        }
    }
}

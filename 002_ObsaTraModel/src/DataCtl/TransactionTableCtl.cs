/*
 * Holds transaction table rows for a time window within the range the data covers. The constructor
 * takes the overall range from the factory and sets the window to the last day. RefreshLog clamps
 * a requested window and reloads, and LoadData fills the reservoir for the current window.
 */
namespace ObsaTra.Model.DataCtl
{
    using System;
    using ObsaTra.Model.DataFactory;
    using ObsaTra.Model.Reservoir;

    public class TransactionTableCtl : TaltanorSystemCtl
    {
        public DateTime StartDateTime { get; private set; }

        public DateTime EndDateTime { get; private set; }

        public DateTime MinDateTime { get; private set; }

        public DateTime MaxDateTime { get; private set; }

        public TransactionTableCtl(TransactionTableFactory smartFactory, TransactionTableReservoir smartReservoir) : base()
        {
            this.SetReservoir(smartReservoir);
            this.SetFactory(smartFactory);

            Tuple<DateTime, DateTime> dates = smartFactory.GetDates();
            this.MinDateTime = dates.Item1;
            this.MaxDateTime = dates.Item2;

            // An empty or inverted range is widened to start one hour before the maximum, so
            // MinDateTime is always below MaxDateTime.
            if (this.MinDateTime >= this.MaxDateTime)
            {
                this.MinDateTime = this.MaxDateTime.Add(new TimeSpan(-1, 0, 0));
            }

            // The initial window covers the calendar day of the latest entry: a latest entry at
            // 14:30 gives 00:00:00 to 23:59:59 that day.
            this.StartDateTime = this.MaxDateTime.Date;
            this.EndDateTime = new DateTime(this.StartDateTime.Year, this.StartDateTime.Month, this.StartDateTime.Day, 23, 59, 59);
        }

        public TransactionTableReservoir GetReservoir()
        {
            return this.smartReservoir as TransactionTableReservoir;
        }

        internal void ClearData()
        {
            this.GetReservoir().Clear();
        }

        internal override bool Alter(SmartProduct smartProduct)
        {
            return this.AlterByIndex(smartProduct);
        }

        internal void RefreshLog(DateTime start, DateTime end)
        {
            // A start before MinDateTime is raised to it, and an end not after the start falls
            // back to the end of the start's day. The end is not capped at MaxDateTime.
            if (start > this.MinDateTime)
            {
                this.StartDateTime = start;
            }
            else
            {
                this.StartDateTime = this.MinDateTime;
            }

            if (end > this.StartDateTime)
            {
                this.EndDateTime = end;
            }
            else
            {
                this.EndDateTime = new DateTime(this.StartDateTime.Year, this.StartDateTime.Month, this.StartDateTime.Day, 23, 59, 59);
            }

            this.LoadData();
        }

        internal void LoadData()
        {
            TransactionTableFactory factory = this.smartFactory as TransactionTableFactory;

            try
            {
                factory.LoadData(this, this.StartDateTime, this.EndDateTime);
            }
            catch (Exception)
            {
                LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, Ausgabetexte.NoDataFound);
            }
        }
    }
}

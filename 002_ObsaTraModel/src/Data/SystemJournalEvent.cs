using System;
using System.Collections.Generic;

namespace ObsaTra.Model.Data
{
    /// <summary>
    /// Die Tabelle enthält statische Informationen welche im Event im SystemJournalLog gespeichert werden. 
    /// Jedes Ereignis im SystemJournalLog verweist auf einen Datensatz dieser Tabelle.
    /// </summary>
    [Serializable()]
    public class SystemJournalEvent : SmartProduct, IEquatable<SystemJournalEvent>
    {
        #region Felder

        private int _id;

        #endregion Felder

        #region Eigenschaften

        /// <summary>
        /// Die Id. Muss in der DB eindeutig sein.
        /// Als Setter auf jeden fall verwenden, denn ansonsten wird der DBKey nicht gesetzt.
        /// </summary>
        public int Id
        {
            get { return _id; }
            set { _id = value; _dBKey.Key1.KeyInt32 = value; }
        }

        /// <summary>
        /// eindeutige Bezeichnung des Ereignisses.
        /// </summary>
        public string InterneBezeichnung { get; set; }

        /// <summary>
        /// Bezeichnung des Ereignisses in der App.
        /// </summary>
        public string BezeichnungInApp { get; set; }

        /// <summary>
        /// Textbaustein für die Anzeige des Ereignisses.
        /// </summary>
        public string TextBaustein0 { get; set; }

        /// <summary>
        /// siehe TextBaustein0
        /// </summary>
        public string TextBaustein1 { get; set; }

        /// <summary>
        /// siehe TextBaustein0
        /// </summary>
        public string TextBaustein2 { get; set; }

        /// <summary>
        /// siehe TextBaustein0
        /// </summary>
        public string TextBaustein3 { get; set; }

        #endregion Eigenschaften

        #region Konstruktoren
        
        /// <summary>
        /// Der public parameterlose Konstruktor darf nicht verwendet werden. Nur für json
        /// </summary>
        public SystemJournalEvent() : base()
        {
            // int.MinValue marks an event without a database id.
            Id = int.MinValue;
        }

        #endregion Konstruktoren

        #region Methoden

        /// <summary>
        /// The body is empty, so calling this changes nothing on the event.
        /// </summary>
        internal void UpdateData(SystemJournalEvent EventBeschreibungen)
        {
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as SystemJournalEvent);
        }

        public bool Equals(SystemJournalEvent other)
        {
            // Compares _id directly; it is the same value as Id.
            return other != null
                   && _id == other._id
                   && InterneBezeichnung == other.InterneBezeichnung
                   && BezeichnungInApp == other.BezeichnungInApp
                   && TextBaustein0 == other.TextBaustein0
                   && TextBaustein1 == other.TextBaustein1
                   && TextBaustein2 == other.TextBaustein2
                   && TextBaustein3 == other.TextBaustein3;
        }

        public override int GetHashCode()
        {
            var hashCode = -230263840;
            hashCode = hashCode * -1521134295 + _id.GetHashCode();
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(InterneBezeichnung);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(BezeichnungInApp);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(TextBaustein0);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(TextBaustein1);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(TextBaustein2);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(TextBaustein3);
            return hashCode;
        }
        #endregion Methoden
    }
}

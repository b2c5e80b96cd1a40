using Newtonsoft.Json;
using System;

namespace ObsaTra.Model.Data
{
    /// <summary>
    /// Ereignisprotokoll.
    /// </summary>
    [Serializable()]
    public class SystemJournalLog : SmartProduct, IEquatable<SystemJournalLog>
    {
        #region Felder

        /// <summary>
        /// One journal entry; EventId points to its SystemJournalEvent record.
        /// </summary>
        private int _id;

        #endregion Felder

        #region Eigenschaften

        /// <summary>
        /// EreignisID
        /// Als Setter auf jeden fall verwenden, denn ansonsten wird der DBKey nicht gesetzt.
        /// </summary>
        public int Id
        {
            get { return _id; }
            // Writing Id also writes DBKey.Key1.
            set { _id = value; _dBKey.Key1.KeyInt32 = value; }
        }

        /// <summary>
        /// Das Modul, in dem das Ereignis aufgetreten ist
        /// </summary>
        public int ModuleId { get; set; }

        /// <summary>
        /// Verweis auf die eindeutige Beschreibung in SystemJournalEvent
        /// </summary>
        public int EventId { get; set; }

        /// <summary>
        /// Zahl - Eine ggf. notwendige Gruppierung von Ereignissen
        /// </summary>
        public int EventGroupId { get; set; }

        /// <summary>
        /// Zeitstempel des Ereignisses
        /// </summary>
        public int EventTime { get; set; }

        /// <summary>
        /// 1 - active Status. Wenn das ereignis inaktiv wird, wird ein 0 hier gesetzt
        /// </summary>
        public int EventActive { get; set; }

        /// <summary>
        /// Welcher Objekttyp ist betroffen
        /// </summary>
        public int EntityType { get; set; }

        /// <summary>
        /// Domain des betroffenen Objekts
        /// </summary>
        public int EntityDomain { get; set; }

        /// <summary>
        /// Node des betroffenen Objekts
        /// </summary>
        public int EntityNode { get; set; }

        /// <summary>
        /// Nummer des betroffenen Objekts
        /// </summary>
        public int EntityNumber { get; set; }

        /// <summary>
        /// Historischer Name
        /// </summary>
        public string EntityName { get; set; }

        /// <summary>
        /// EventValue1 bis 3 enthalten weitere Informationen zum Umstand des Ereignisses
        /// </summary>
        public string EventValue1 { get; set; }
        
        /// <summary>
        /// siehe EventValue1
        /// </summary>
        public string EventValue2 { get; set; }
        
        /// <summary>
        /// siehe EventValue1
        /// </summary>
        public string EventValue3 { get; set; }

        /// <summary>
        /// Ob die EMail zum Ereignis versendet wurde.
        /// </summary>
        public bool EmailFinished { get; set; }

        /// <summary>
        /// Zuletzt versendete EMail
        /// </summary>
        public int LastEmailSent { get; set; }

        /// <summary>
        /// Utility-Eigenschaft für die Anzeige
        /// </summary>
        [JsonIgnore()]
        public string DisplayMember
        {
            get
            {
                // Null values are shown as empty text, so the display always has two spaces
                // between the three parts.
                return EventValue1 + " " + EventValue2 + " " + EventValue3;
            }
        }

        #endregion Eigenschaften

        #region Konstruktoren

        public SystemJournalLog() : base()
        {
            Id = int.MinValue;
            // New entries start active (1).
            EventActive = 1;
        }

        public SystemJournalLog(int id)
        {
            Id = id;
            EventActive = 1;
        }

        #endregion Konstruktoren

        #region Methoden

        public override bool Equals(object obj)
        {
            return Equals(obj as SystemJournalLog);
        }

        public bool Equals(SystemJournalLog other)
        {
            // Entries compare equal when Id and ModuleId match, consistent with GetHashCode.
            if (ReferenceEquals(other, null))
                return false;
            if (ReferenceEquals(this, other))
                return true;
            return Id == other.Id && ModuleId == other.ModuleId;
        }

        internal override string GetTechnicalDescription()
        {
            return "SystemJournalLog " + Id.ToString();
        }

        /// <summary>
        /// The hash uses only Id and ModuleId.
        /// </summary>
        public override int GetHashCode()
        {
            var hashCode = 531611252;
            hashCode = hashCode * -1521134295 + Id.GetHashCode();
            hashCode = hashCode * -1521134295 + ModuleId.GetHashCode();
            return hashCode;
        }
        #endregion Methoden
    }
}

/*
 * Holds the settings of a cash register link: a cash id stored as the first database key part,
 * plus waiter id, department id and an inquiry timeout in seconds. Clone builds a new instance for
 * the same module, sets the cash id and copies the other settings through Update. Equality and
 * hashing cover the cash id and the three settings but not ModuleNr.
 */
using Newtonsoft.Json;

namespace ObsaTra.Model.Data
{
    [Serializable]
    public class InforCash : SmartProduct, IEquatable<InforCash>
    {
        private int _cashId;
        public int CashId
        {
            get { return _cashId; }
            set
            {
                _cashId = value;
                // Mirrors the cash id into the first database key part, so DBKey always reflects
                // CashId.
                _dBKey.Key1.KeyInt32 = value;
            }
        }
        public int WaiterId { get; set; }
        public int DepartmentId { get; set; }
        public int InquiryTimeoutSeconds { get; set; }

        [Obsolete("Der parameterlose Konstruktor darf nicht verwendet werden. Nur für json")]
        public InforCash() : base()
        {
        }

        /// <summary>
        /// Requires the module number at construction; the parameterless constructor leaves it
        /// unset.
        /// </summary>
        public InforCash(short moduleNr) : base()
        {
            ModuleNr = moduleNr;
        }

        public static InforCash? Clone(InforCash? item)
        {
            if (item == null)
            {
                return null;
            }
            InforCash cloned = new InforCash(item.ModuleNr)
            {
                CashId = item.CashId
            };
            cloned.Update(item);
            return cloned;
        }

        #region [override methoden]
        public override bool Equals(object? obj)
        {
            return Equals(obj as InforCash);
        }

        public bool Equals(InforCash? other)
        {
            // ModuleNr is not compared, so links with the same values in different modules are
            // equal.
            return other != null &&
                   this.CashId == other.CashId &&
                   this.WaiterId == other.WaiterId &&
                   this.DepartmentId == other.DepartmentId &&
                   this.InquiryTimeoutSeconds == other.InquiryTimeoutSeconds;
        }

        public override int GetHashCode()
        {
            int hashCode = -522886475;
            hashCode = hashCode * -1521134295 + this.CashId.GetHashCode();
            hashCode = hashCode * -1521134295 + this.WaiterId.GetHashCode();
            hashCode = hashCode * -1521134295 + this.DepartmentId.GetHashCode();
            hashCode = hashCode * -1521134295 + this.InquiryTimeoutSeconds.GetHashCode();
            return hashCode;
        }
        #endregion [override methoden]
        #region [internale methoden]
        /// <summary>
        /// Übernehme alle Inhalte außer die für die Datenbank interne Id
        /// dadurch können alle Detail überschrieben werden.
        /// Die Id wird gebraucht um den Datensatz eindeutig in der Datenbank zu identifizieren.
        /// Mit Update() kann ein geholtes Produkt aus der Datenbank überschrieben werden.
        /// </summary>
        internal void Update(InforCash inforCashes)
        {
            // Copies every value except CashId and ModuleNr, so a loaded record keeps its database
            // identity.
            this.WaiterId = inforCashes.WaiterId;
            this.DepartmentId = inforCashes.DepartmentId;
            this.InquiryTimeoutSeconds = inforCashes.InquiryTimeoutSeconds;
        }

        internal override string GetTechnicalDescription()
        {
            // Identifies the link only by its cash id.
            return "InforCash " + this.CashId;
        }
        #endregion [internale methoden]
    }
}

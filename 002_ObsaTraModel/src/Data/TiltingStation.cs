using ObsaTra.Model.Domain;
using System;

namespace ObsaTra.Model.Data
{
    /// <summary>
    /// A tilting station groups tilting keys and holds the valves and start delay used to drive
    /// them.
    /// </summary>
    [Serializable()]
    public class TiltingStation : SmartProduct, IEquatable<TiltingStation>
    {
        #region Felder

        private int _id;

        #endregion Felder

        #region Eigenschaften

        /// <summary>
        /// Die Id der TiltingStation. Muss in der DB eindeutig sein.
        /// Als Setter auf jeden fall verwenden, denn ansonsten wird der DBKey nicht gesetzt.
        /// </summary>
        public int Id
        {
            get { return _id; }
            // Writing Id also writes DBKey.Key1, so always assign Id through this property to keep
            // the record key consistent.
            set { _id = value; _dBKey.Key1.KeyInt32 = value; }
        }

        /// <summary>
        /// Die Bezeichnung der TiltingStation. Für das Layout in der App.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Der aktuelle Zustand der Station.
        /// </summary>
        public int State { get; set; }

        /// <summary>
        /// The valve used for the forward motion of the station; DescentValve is the one for the
        /// way back.
        /// </summary>
        public Valve Valve { get; set; }

        /// <summary>
        /// Das Ventil, das für den Rückweg der Kippstation genutzt wird.
        /// </summary>
        public Valve DescentValve { get; set; }

        /// <summary>
        /// Zeit in ms, die beim Starten der Kipp-Station gewartet wird.
        /// </summary>
        public int StartDelayMs { get; set; }

        public int DeactivationPercent { get; set; }

        #endregion Eigenschaften

        #region Konstruktoren

        [Obsolete("Der parameterlose Konstruktor darf nicht verwendet werden. Nur für json")]
        public TiltingStation() : base()
        {
        }

        /// <summary>
        /// Default-Konstruktor für eine TiltingStation. Gibt der TiltingStation die Default-Id.
        /// </summary>
        /// <param name="moduleNr">ModuleNr</param>
        public TiltingStation(short moduleNr)
        {
            ModuleNr = moduleNr;
            // int.MinValue marks a station that has no database id yet.
            Id = int.MinValue;
        }

        /// <summary>
        /// Konstruktor für eine TiltingStation, die über Datenbank gefunden wurde
        /// </summary>
        /// <param name="moduleNr">ModuleNr</param>
        /// <param name="id">Id</param>
        public TiltingStation(short moduleNr, int id)
        {
            ModuleNr = moduleNr;
            Id = id;
        }

        /// <summary>
        /// Konstruktor für eine TiltingStation mit Beschreibung.
        /// </summary>
        /// <param name="moduleNr">ModuleNr</param>
        /// <param name="id">Id</param>
        /// <param name="description">Beschreibung</param>
        public TiltingStation(short moduleNr, int id, string description)
        {
            ModuleNr = moduleNr;
            Id = id;
            Description = description;
        }

        #endregion Konstruktoren

        #region Methoden

        /// <summary>
        /// Valves are compared by DBKey only, so two stations pointing at differently configured
        /// copies of the same valve are still equal. ModuleNr is not compared.
        /// </summary>
        public bool Equals(TiltingStation other)
        {
            if (ReferenceEquals(null, other)) return false;

            return
                Id == other.Id
                && Description == other.Description
                && State == other.State
                && DBUtilities.DBKeyEquals(Valve, other.Valve)
                && DBUtilities.DBKeyEquals(DescentValve, other.DescentValve)
                && StartDelayMs == other.StartDelayMs
                && DeactivationPercent == other.DeactivationPercent;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as TiltingStation);
        }

        public override int GetHashCode()
        {
            var hashCode = -1753796841;
            hashCode = hashCode * -1521134295 + Id.GetHashCode();
            hashCode = hashCode * -1521134295 + (Description?.GetHashCode() ?? 0);
            hashCode = hashCode * -1521134295 + State.GetHashCode();
            // Valves are hashed by DBKey to match the DBKey comparison in Equals.
            hashCode = hashCode * -1521134295 + DBUtilities.GetHashCodeDBKey(Valve);
            hashCode = hashCode * -1521134295 + DBUtilities.GetHashCodeDBKey(DescentValve);
            hashCode = hashCode * -1521134295 + StartDelayMs.GetHashCode();
            hashCode = hashCode * -1521134295 + DeactivationPercent.GetHashCode();
            return hashCode;
        }

        /// <summary>
        /// Aktualisiert alle Eigenschaften dieser TiltingStation auf die Werte der übergebenen Station.
        /// </summary>
        /// <param name="updatedStation">Station, die alle neuen Werte enthält</param>
        /// <exception cref="ArgumentNullException">updatedStation</exception>
        public void Update(TiltingStation updatedStation)
        {
            // Id is left out on purpose: Update never changes the record key, only the content.
            if (updatedStation == null)
                throw new ArgumentNullException(nameof(updatedStation));

            Description = updatedStation.Description;
            State = updatedStation.State;
            // The valves are shared by reference with updatedStation.
            Valve = updatedStation.Valve;
            DescentValve = updatedStation.DescentValve;
            StartDelayMs = updatedStation.StartDelayMs;
            DeactivationPercent = updatedStation.DeactivationPercent;
        }

        /// <summary>
        /// Erzeugt eine Kopie der übergebenen TiltingStation.
        /// </summary>
        /// <param name="tiltingStation">tiltingStation</param>
        /// <returns>null: wenn tiltingStation null ist</returns>
        internal static TiltingStation Clone(TiltingStation tiltingStation)
        {
            if (tiltingStation == null)
                return null;

            // Id is passed to the constructor because Update does not copy it.
            TiltingStation clone = new TiltingStation(tiltingStation.ModuleNr, tiltingStation.Id);
            clone.Update(tiltingStation);

            return clone;
        }

        /// <summary>
        /// Liefert die TopInfo, in diesem Fall nur die Beschreibung.
        /// </summary>
        /// <returns>die Beschreibung</returns>
        internal override string GetTopInfo()
        {
            return Description;
        }
        #endregion Methoden
    }
}

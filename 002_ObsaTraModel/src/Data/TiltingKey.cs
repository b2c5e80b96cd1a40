using System;
using ObsaTra.Model.Domain;

namespace ObsaTra.Model.Data
{
    /// <summary>
    /// A tilting key ties a Key to the TiltingStation it sits on and carries the fill amount and
    /// timing used when that key is tilted.
    /// </summary>
    [Serializable]
    public class TiltingKey : SmartProduct, IEquatable<TiltingKey>
    {
        #region Fields
        
        private Key _key;
        private TiltingStation _tiltingStation;

        #endregion Fields

        #region Properties
        
        /// <summary>
        /// Der Key, der gekippt wird.
        /// </summary>
        public Key Key
        {
            get { return _key; }

            set { _key = value; }
        }

        /// <summary>
        /// Die TiltingStation, an der das TiltingKey angeschlossen ist.
        /// </summary>
        public TiltingStation TiltingStation
        {
            get { return _tiltingStation; }

            set
            {
                _tiltingStation = value;

                // StationId is kept in step with the station reference, so a cleared station also
                // resets StationId to int.MinValue.
                StationId = value != null ? value.Id : int.MinValue;
            }
        }

        /// <summary>
        /// Die Id der TiltingStation, an der das TiltingKey angeschlossen ist.
        /// </summary>
        public int StationId { get; private set; }

        /// <summary>
        /// Die Menge an Flüssigeit, die nach dem Kippen am Key abgefüllt wird.
        /// </summary>
        public int DeactivationMl { get; set; }

        /// <summary>
        /// Dauer des Kippens. Auch "Absenkzeit".
        /// </summary>
        public int DescentTimeMs { get; set; }

        /// <summary>
        /// Pause nach dem Kippen. Bevor Flüssigkeit am Key abgefüllt wird.
        /// </summary>
        public int DescentPauseMs { get; set; }

        #endregion Properties

        #region Constructors
        
        /// <summary>
        /// Use the constructors that take moduleNr so ModuleNr and the DBKey are filled in.
        /// </summary>
        [Obsolete("Der parameterlose Konstruktor darf nicht verwendet werden. Nur für json")]
        public TiltingKey() :base()
        {
        }
        
        /// <summary>
        /// Konstruktor für einen TiltingKey mit der Id des Keys.
        /// </summary>
        /// <param name="moduleNr">ModuleNr</param>
        /// <param name="id">Id in der Station</param>
        public TiltingKey(short moduleNr, int id)
        {
            ModuleNr = moduleNr;
            // The given id goes only into the DBKey, and Key stays null. GetKeyId therefore
            // returns int.MinValue until Key is assigned, for example by Update.
            DBKey.Key1.KeyInt32 = id;
            StationId = int.MinValue;
            DeactivationMl = 0;
            DescentTimeMs = 0;
            DescentPauseMs = 0;
        }

        /// <summary>
        /// Default-Konstruktor für eine TiltingKey.
        /// </summary>
        /// <param name="moduleNr">ModuleNr</param>
        /// <param name="key">Key</param>
        public TiltingKey(short moduleNr, Key key)
        {
            ModuleNr = moduleNr;
            Key = key;
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Setzt die Id der Station.
        /// </summary>
        /// <param name="stationId">Kopfstationswert</param>
        internal void SetStationId(int stationId)
        {
            // Sets StationId without touching the TiltingStation reference, so the two can differ
            // until TiltingStation is assigned again.
            StationId = stationId;
        }

        /// <summary>
        /// Ermittelt die Id des Keys.
        /// </summary>
        /// <returns>Wenn nicht gesetzt: int.MinValue</returns>
        internal int GetKeyId()
        {
            return Key != null ? Key.Id : int.MinValue;
        }
        
        /// <summary>
        /// Equality looks at the Key and StationId but not at ModuleNr or the station object
        /// itself, so two keys on equal station ids compare equal even if their station objects
        /// differ.
        /// </summary>
        public bool Equals(TiltingKey other)
        {
            if (ReferenceEquals(null, other)) return false;

            return object.Equals(Key, other.Key)
                   && StationId == other.StationId
                   && DeactivationMl == other.DeactivationMl
                   && DescentPauseMs == other.DescentPauseMs
                   && DescentTimeMs == other.DescentTimeMs;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as TiltingKey);
        }

        /// <summary>
        /// The hash uses the same five fields as Equals, so equal keys always hash equally.
        /// </summary>
        public override int GetHashCode()
        {
            var hashCode = -2128831035;
            hashCode = hashCode * -1521134295 + (Key?.GetHashCode() ?? 0);
            hashCode = hashCode * -1521134295 + StationId.GetHashCode();
            hashCode = hashCode * -1521134295 + DeactivationMl.GetHashCode();
            hashCode = hashCode * -1521134295 + DescentPauseMs.GetHashCode();
            hashCode = hashCode * -1521134295 + DescentTimeMs.GetHashCode();
            return hashCode;
        }

        /// <summary>
        /// Aktualisiert alle Eigenschaften dieses Keys auf die Werte des übergebenen Keys.
        /// </summary>
        /// <param name="updatedKey">key, der alle neuen Werte enthält und die geupdaten werden</param>
        /// <exception cref="ArgumentNullException">wenn updatedKey null ist</exception>
        public void Update(TiltingKey updatedKey)
        {
            if (updatedKey == null)
                throw new ArgumentNullException(nameof(updatedKey));

            // Key and TiltingStation are shared by reference, not copied. StationId is then taken
            // from the updated key.
            Key = updatedKey.Key;
            TiltingStation = updatedKey.TiltingStation;
            StationId = updatedKey.StationId;
            DeactivationMl = updatedKey.DeactivationMl;
            DescentPauseMs = updatedKey.DescentPauseMs;
            DescentTimeMs = updatedKey.DescentTimeMs;
        }

        /// <summary>
        /// Erzeugt eine Kopie des übergebenen TiltingKey.
        /// </summary>
        /// <param name="tiltingClone">tiltingKey</param>
        /// <returns>null: wenn tiltingClone null ist</returns>
        internal static TiltingKey Clone(TiltingKey tiltingClone)
        {
            if (tiltingClone == null)
                return null;

            // The clone is built from the key id, and Update then replaces Key and the station
            // with the source's references.
            var clone = new TiltingKey(tiltingClone.ModuleNr,
                tiltingClone.Key != null ? tiltingClone.GetKeyId() : tiltingClone.DBKey.Key1.KeyInt32);
            clone.Update(tiltingClone);

            return clone;
        }
        #endregion Methods
    }
}

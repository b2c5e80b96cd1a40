using System.Collections;
using System.Runtime.CompilerServices;

using Newtonsoft.Json;

namespace ObsaTra.Model
{
    /// <summary>
    /// Base class for database-backed products, identified by a DBKey that carries the module
    /// number.
    /// </summary>
    [Serializable]
    public class SmartProduct : IComparable<SmartProduct>
    {
        protected short _moduleNr;
        protected DBKey _dBKey;

        /// <summary>
        /// Flag zum Löschen in der Liste anwendung-> Wir beziehen uns immer noch auf z.B. einen Schank der evt. auch noch in den DBs vorhanden ist. 
        /// </summary>
        public bool DeleteMeFlag { get; set; }
        public DBKey DBKey { get { return _dBKey; } }

        /// <summary>
        /// Schubladenkönnen dynamisch von einem auf einen anderen Rechner verschoben werden!
        /// Die Zuordnung der DBIDs wird per Mac-overwrite ausgeführt.
        /// </summary>
        public short ModuleNr
        {
            get
            {
                return _moduleNr;
            }
            set
            {
                // The module number is mirrored into the key, so both always stay in step.
                _moduleNr = value;
                _dBKey.ModuleNr = _moduleNr;
            }
        }
        public TaltanorMessageContainer TaltanorMessageContainer { get; set; }

        public SmartProduct()
        {
            // The key has to exist before ModuleNr is assigned, because the setter writes into it.
            _dBKey = new DBKey();
            ModuleNr = 0;
            DeleteMeFlag = false;
        }

        /// <summary>
        /// Module number of a product that is not loaded yet (made for the JSON reader).
        /// </summary>
        protected const short ModuleNrNotInitialized = short.MinValue;

        public SmartProduct(short moduleNr) : this()
        {
            ModuleNr = moduleNr;
        }

        /// <summary>
        /// Takes a copy of the key, so the product does not share the caller's key.
        /// </summary>
        public SmartProduct(short moduleNr, DBKey dBKey) : this()
        {
            _dBKey = DBKey.Clone(dBKey);
            ModuleNr = moduleNr;
        }

        /// <summary>
        /// The key of a product numbered by type and index within its module: Key1 the type, Key2
        /// the index.
        /// </summary>
        public SmartProduct(short moduleNr, int type, int index) : this()
        {
            _dBKey = new DBKey(moduleNr, type, index);
            ModuleNr = moduleNr;
        }


        /// <summary>
        /// Error Deeplog, alle Variablen mit Name+Inhalt
        /// </summary>
        public override string ToString()
        {
            return base.GetType().FullName + " " + this.ToJson();
        }

        /// <summary>
        /// Convert SmartProduct to Json
        /// </summary>
        internal virtual string ToJson()
        {
            return JsonConvert.SerializeObject(this, toJsonSettings);
        }  

        internal virtual string GetTechnicalDescription()
        {
            return "Module " + ModuleNr.ToString() + " " + GetType().Name + " Key:" + DBKey.Description;
        }

        /// <summary>
        /// A key counts as empty only when all three parts are empty.
        /// </summary>
        internal virtual bool DBKeyIsEmpty()
        {
            return DBKey.Key1.IsEmpty && DBKey.Key2.IsEmpty && DBKey.Key3.IsEmpty;
        }

        internal virtual string GetTopInfo()
        {
            return "";
        }
        internal virtual string GetMiddleInfo()
        {
            return "";
        }
        internal virtual string GetButtonInfo()
        {
            return "";
        }

        /// <summary>
        /// The default sort order uses the top info text wrapped in a DBKey, and a null other sorts
        /// first.
        /// </summary>
        internal virtual DBKey GetSortKey()
        {

            return new DBKey(GetTopInfo());
        }
        internal virtual string GetSortKey(TaltanorButtonOrder taltanorButtonOrder)
        {
            {
                return GetTopInfo();

            }
        }
        public int CompareTo(SmartProduct other, TaltanorButtonOrder taltanorButtonOrder)
        {
            if (other == null)
            {
                return 1;
            }
            return GetSortKey(taltanorButtonOrder).CompareTo(other.GetSortKey(taltanorButtonOrder));
        }

        public int CompareTo(SmartProduct other)
        {
            if (other == null)
            {
                return 1;
            }
            return GetSortKey().CompareTo(other.GetSortKey());
        }
        /// <summary>
        /// Compares by reference identity, so the serializer treats two equal but distinct objects
        /// as separate objects, not as a loop.
        /// </summary>
        private sealed class ReferenceEqualityComparer : IEqualityComparer
        {
            internal static readonly ReferenceEqualityComparer Instance = new ReferenceEqualityComparer();

            bool IEqualityComparer.Equals(object x, object y) => x == y;
            int IEqualityComparer.GetHashCode(object obj) => RuntimeHelpers.GetHashCode(obj);
        }

        /// <summary>
    /// Mache eine Referenz anstelle von einem Kopie der Daten Methode gültig für alle Objekte die Konvertiert werden sollen.
    /// </summary>
        private static readonly JsonSerializerSettings toJsonSettings = new JsonSerializerSettings()
        {
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            EqualityComparer = ReferenceEqualityComparer.Instance
        };
    }
}

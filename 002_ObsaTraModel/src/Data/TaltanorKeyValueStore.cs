using System;
using System.Collections.Generic;

namespace ObsaTra.Model.Data
{
    /// <summary>
    /// A stored configuration value whose key is a ObsaTraConfigEnum member; the enum's int value
    /// goes into DBKey.Key1.
    /// </summary>
    [Serializable()]
    public class TaltanorKeyValueStore : SmartProduct, IEquatable<TaltanorKeyValueStore>
    {
        #region Felder

        private ObsaTraConfigEnum _key;
        
        #endregion Felder

        #region Eigenschaften

        /// <summary>
        /// Key als Enum
        /// </summary>
        public ObsaTraConfigEnum ObsaTraConfigEnum
        {
            get { return _key; }

            // The enum's numeric value is the DB key, so renumbering enum members changes which
            // stored rows match.
            set { _key = value; _dBKey.Key1.KeyInt32 = (int)value; }
        }

        /// <summary>
        /// Key als Text
        /// </summary>
        public string Key { get; set; }

        /// <summary>
        /// Wert in Text
        /// </summary>
        public string ValueStr { get; set; }

        /// <summary>
        /// Wert als Int
        /// </summary>
        public int ValueInt { get; set; }

        #endregion Eigenschaften

        #region Konstruktor
        
        public TaltanorKeyValueStore(ObsaTraConfigEnum obsaTraConfigEnum)
        {
            ObsaTraConfigEnum = obsaTraConfigEnum;
            // The text Key is set only here, from the enum name, and is neither updated nor
            // compared afterwards.
            Key = obsaTraConfigEnum.ToString();
        }

        #endregion Konstruktor

        #region Methoden

        public override bool Equals(object obj)
        {
            return Equals(obj as TaltanorKeyValueStore);
        }

        /// <summary>
        /// Key text is ignored, and the comparison goes by enum, ValueStr and ValueInt.
        /// </summary>
        public bool Equals(TaltanorKeyValueStore other)
        {
            return other != null
                   && ObsaTraConfigEnum == other.ObsaTraConfigEnum
                   && ValueStr == other.ValueStr
                   && ValueInt == other.ValueInt;
        }

        public override int GetHashCode()
        {
            var hashCode = 1701139003;
            // The hash uses the enum name while Equals compares the enum value. This stays
            // consistent because one enum value always has one name.
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(ObsaTraConfigEnum.ToString());
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(ValueStr);
            hashCode = hashCode * -1521134295 + EqualityComparer<int>.Default.GetHashCode(ValueInt);
            return hashCode;
        }
        #endregion Methoden

        #region Updatemethoden

        /// <summary>
        /// Updatet diesen KeyValueStore auf die übergebenen Daten.
        /// </summary>
        /// <param name="keyValueStore">KeyValueStore, der die neuen Daten enthält</param>
        internal void UpdateData(TaltanorKeyValueStore keyValueStore)
        {
            ObsaTraConfigEnum = keyValueStore.ObsaTraConfigEnum;
            ValueStr = keyValueStore.ValueStr;
            ValueInt = keyValueStore.ValueInt;
        }

        #endregion Updatemethoden
    }
}

/*
 * Holds one object dictionary entry of a CAN node as a database row. The node id, object index and
 * sub-index feed Key1, Key2 and Key3 of the inherited key, and the entry also carries a value, a
 * length, a comment and min/max texts. Object index and value are each kept twice, as an int and
 * as an uppercase hex string, and the setters of each pair keep the two forms in step under a
 * guard flag. Clone and Update copy the fields through these setters, so keys and hex strings are
 * rebuilt from the ints rather than copied.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Contracts;

namespace ObsaTra.Model.Data
{
    [Serializable()]
    public class CanNodeObject : SmartProduct, IEquatable<CanNodeObject>
    {
        /// <summary>
        /// These guard flags stop the int and hex setters of one pair from running while that pair
        /// is already being written; a nested call simply returns.
        /// </summary>
        private bool _isSettingValue;
        private bool _isSettingObjectIndex;
        private int _CanNodeId;
        private int _ObjectIndex;
        private string _ObjectIndexHex;
        private int _SubIndex;
        private int _value;
        private string _valueHex;
        /// <summary>
        /// Writing the node id also writes Key1 of the database key, so the key always follows the
        /// property.
        /// </summary>
        public int CanNodeId { get => _CanNodeId; set { _CanNodeId = value; _dBKey.Key1.KeyInt32 = value; } }
        public int ObjectIndex
        {
            get => _ObjectIndex;
            // Sets the int, regenerates the hex text without leading zeros or prefix, and updates
            // Key2; for example 0x1018 (4120) gives "1018".
            set
            {
                if (_isSettingObjectIndex)
                {
                    return;
                }
                _isSettingObjectIndex = true;
                _ObjectIndex = value;
                _ObjectIndexHex = value.ToString("X");
                _dBKey.Key2.KeyInt32 = value;
                _isSettingObjectIndex = false;
            }
        }

        public string ObjectIndexHex
        {
            get => _ObjectIndexHex;
            // The text is stored as given even if it is not hex. Only when it parses (invariant
            // culture, no 0x prefix) are the int and Key2 changed, so after "1A00" ObjectIndex is
            // 6656, while after "XYZ" it keeps its old value.
            set
            {
                if (_isSettingObjectIndex)
                {
                    return;
                }
                _isSettingObjectIndex = true;
                try
                {
                    _ObjectIndexHex = value;
                    if (int.TryParse(value, System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out var ObjectIndex))
                    {
                        _ObjectIndex = ObjectIndex;
                        _dBKey.Key2.KeyInt32 = ObjectIndex;
                    }
                }
                finally
                {
                    _isSettingObjectIndex = false;
                }
            }
        }
        /// <summary>
        /// The sub-index is the third key part and is mirrored into Key3.
        /// </summary>
        public int SubIndex { get => _SubIndex; set { _SubIndex = value; _dBKey.Key3.KeyInt32 = value; } }

        public int Length { get; set; }
        public string Comment { get; set; }


        public int Value
        {
            get => _value;
            // Same pattern as ObjectIndex but without a key part: the hex text is regenerated from
            // the int.
            set
            {
                if (_isSettingValue)
                {
                    return;
                }
                _isSettingValue = true;
                _value = value;
                _valueHex = value.ToString("X");
                _isSettingValue = false;
            }
        }

        public string ValueHex
        {
            get => _valueHex;
            // Same rule as ObjectIndexHex, without a key: "FF" sets Value to 255, and "FFFFFFFF"
            // parses to -1, which matches the text that Value = -1 produces.
            set
            {
                if (_isSettingValue)
                {
                    return;
                }
                _isSettingValue = true;
                try
                {
                    _valueHex = value;
                    if(int.TryParse(value, System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out var Value))
                    {
                        _value = Value;
                    }
                }
                finally
                {
                    _isSettingValue = false;
                }
            }
        }

        public string MinValue { get; set; }
        public string MaxValue { get; set; }

        /// <summary>
        /// Brauche ich nicht, da ja direkt in die Datenbank geschrieben wird. Das Format ist direkt mit der Datenbank verdahten.
        /// Siehe auch <see cref="DBKey"/>
        /// </summary>
        [Obsolete("Der parameterlose Konstruktor darf nicht verwendet werden. Nur für json")]
        public CanNodeObject() : base()
        {
            // Both start at the smallest value of their types; anything the deserialiser sets
            // afterwards replaces them.
            this.ModuleNr = short.MinValue;
            this.CanNodeId = int.MinValue;
        }

        /// <summary>
        /// Besondere wichtig für die Datenbank. Erst wenn es eine ModuleNr gibt, besteht Aussicht darauf, dass 1 Key ausreicht.
        /// </summary>
        /// <param name="moduleNr"></param>
        public CanNodeObject(short moduleNr) : base()
        {
            this.ModuleNr = moduleNr;
            this.CanNodeId = int.MinValue;
        }

        /// <summary>
        /// Besondere wichtig für die Datenbank. Erst wenn es eine ModuleNr gibt, besteht Aussicht darauf, dass 1 Key ausreicht.
        /// </summary>
        /// <param name="moduleNr"></param>
        public CanNodeObject(short moduleNr, DBKey dBKey) : base()
        {
            // Rebuilds only the three key parts from a stored key. Value stays 0 with ValueHex
            // null, and Comment and the min/max texts stay null.
            this.ModuleNr = moduleNr;
            this.CanNodeId = dBKey.Key1.KeyInt32;
            this.ObjectIndex = dBKey.Key2.KeyInt32;
            this.SubIndex = dBKey.Key3.KeyInt32;
        }

        /// <summary>
        /// Takes the object index as an enum and stores its int value. Min and max start as empty
        /// strings rather than null.
        /// </summary>
        public CanNodeObject(short moduleNr, int canNodeId, ObjectIndexEnum objectIndex, int subIndex, int value, int length, string comment)
        {
            this.ModuleNr = moduleNr;
            this.CanNodeId = canNodeId;
            this.ObjectIndex = (int)objectIndex;
            this.SubIndex = subIndex;
            this.Value = value;
            this.Length = length;
            this.Comment = comment;
            this.MinValue = "";
            this.MaxValue = "";
        }

        public static CanNodeObject Clone(CanNodeObject item)
        {
            if (item == null)
            {
                return null;
            }
            // The copy starts from the source's module and key, then Update rewrites every copied
            // field through the setters. This rebuilds the clone's keys and hex texts from the
            // ints, so a ValueHex text that did not parse is not carried over.
            var clone = new CanNodeObject(item.ModuleNr, item.DBKey);
            clone.Update(item);

            return clone;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as CanNodeObject);
        }

        /// <summary>
        /// Uses exactly the fields compared in Equals, so equal objects hash alike; ModuleNr and
        /// the two hex texts take part in neither.
        /// </summary>
        public override int GetHashCode()
        {
            int hashCode = -1432310071;
            hashCode = hashCode * -1521134295 + CanNodeId.GetHashCode();
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Comment);
            hashCode = hashCode * -1521134295 + ObjectIndex.GetHashCode();
            hashCode = hashCode * -1521134295 + SubIndex.GetHashCode();
            hashCode = hashCode * -1521134295 + Value.GetHashCode();
            hashCode = hashCode * -1521134295 + Length.GetHashCode();
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(MinValue);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(MaxValue);
            return hashCode;
        }

        public bool Equals(CanNodeObject other)
        {
            return other != null &&
                   this.CanNodeId == other.CanNodeId &&
                   this.Comment == other.Comment &&
                   this.ObjectIndex == other.ObjectIndex &&
                   this.SubIndex == other.SubIndex &&
                   this.Value == other.Value &&
                   this.Length == other.Length &&
                   this.MinValue == other.MinValue &&
                   this.MaxValue == other.MaxValue;
        }

        /// <summary>
        /// ModuleNr is not copied; the key parts follow through the CanNodeId, ObjectIndex and
        /// SubIndex setters.
        /// </summary>
        internal void Update(CanNodeObject canNodeObject)
        {
            CanNodeId = canNodeObject.CanNodeId;
            ObjectIndex = canNodeObject.ObjectIndex;
            SubIndex = canNodeObject.SubIndex;
            Comment = canNodeObject.Comment;
            Value = canNodeObject.Value;
            Length = canNodeObject.Length;
            MinValue = canNodeObject.MinValue;
            MaxValue = canNodeObject.MaxValue;
        }

        internal override string GetTechnicalDescription()
        {
            // Example: object index 0x1018, node 5 and comment "Identity" give "CanNodeObject:
            // 0x1018, 5, Identity".
            return "CanNodeObject: 0x"+ObjectIndexHex+", "+ CanNodeId + ", " + Comment;
        }

        /// <summary>
        /// The comment fills the top grid cell; the middle and third cells stay empty.
        /// </summary>
        internal override string GetTopInfo()
        {
            return this.Comment;
        }

        internal override string GetMiddleInfo()
        {
            return "";
        }

        internal override string GetButtonInfo()
        {
            return "";
        }
    }    
}

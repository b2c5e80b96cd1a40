using System;

namespace ObsaTra.Model
{
    /// <summary>
    /// One element of a DBKey: an integer part and a string part. An element is empty while its
    /// integer part is Int32.MinValue and its string part is empty. Order, equality and hash go by
    /// both values, the integer part first.
    /// </summary>
    [Serializable()]
    public class KeyElement : IEquatable<KeyElement>, IComparable<KeyElement>
    {
        public Int32 KeyInt32 { get; set; }
        public string KeyString { get; set; }

        public bool IsEmpty
        {
            get { return KeyInt32 == Int32.MinValue && string.IsNullOrEmpty(KeyString); }
        }

        public KeyElement()
        {
            KeyInt32 = Int32.MinValue;
            KeyString = string.Empty;
        }

        public KeyElement(Int32 intValue)
        {
            KeyInt32 = intValue;
            KeyString = string.Empty;
        }

        public KeyElement(string strValue)
        {
            KeyInt32 = Int32.MinValue;
            KeyString = strValue ?? string.Empty;
        }

        public static KeyElement Clone(KeyElement item)
        {
            if (item == null) return null;
            return new KeyElement { KeyInt32 = item.KeyInt32, KeyString = item.KeyString };
        }

        public override bool Equals(object obj) { return Equals(obj as KeyElement); }

        public bool Equals(KeyElement other)
        {
            if (other == null) return false;
            return KeyInt32 == other.KeyInt32 && string.Equals(KeyString, other.KeyString);
        }

        public int CompareTo(KeyElement other)
        {
            if (other == null) return +1;
            int res = KeyInt32.CompareTo(other.KeyInt32);
            if (res == 0)
                res = string.CompareOrdinal(KeyString, other.KeyString);
            return res;
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(KeyInt32, KeyString);
        }

        /// <summary>
        /// The string part where it is set, else the integer part; an empty element gives "".
        /// </summary>
        public override string ToString()
        {
            if (!string.IsNullOrEmpty(KeyString)) return KeyString;
            if (KeyInt32 != Int32.MinValue) return KeyInt32.ToString();
            return string.Empty;
        }
    }
}

/*
 * Represents a composite database key made of a module number and three key elements, with value
 * equality, ordering and a readable form. Each constructor sets all three elements to instances
 * and leaves the unused ones empty, so a key fills Key1, Key1–Key2 or Key1–Key3. Equals, CompareTo
 * and GetHashCode all walk ModuleNr first, then Key1, Key2 and Key3 in that order.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Reflection;

namespace ObsaTra.Model
{

    [Serializable()]
    public class DBKey : IEquatable<DBKey>, IComparable<DBKey>
    {
        public Int16 ModuleNr { get; set; }
        public KeyElement Key1 { get; set; }
        public KeyElement Key2 { get; set; }
        public KeyElement Key3 { get; set; }

        public bool IsEmpty
        {
            get
            {
                // ModuleNr is not considered, so a key with a module number but three empty
                // elements still counts as empty.
                if (Key1.IsEmpty && Key2.IsEmpty && Key3.IsEmpty)
                    return true;
                else return false;
            }
        }

        public string Description
        {
            get
            {
                // Empty elements are dropped only from the end: with Key3 set, Key2 is printed
                // even when empty, giving three parts joined by " / ".
                if (!Key3.IsEmpty)
                    return Key1.ToString() + " / " + Key2.ToString() + " / " + Key3.ToString();
                else if (!Key2.IsEmpty)
                    return Key1.ToString() + " / " + Key2.ToString();
                else return Key1.ToString();
            }
        }

        public DBKey()
        {
            ModuleNr = 0;
            Key1 = new KeyElement();
            Key2 = new KeyElement();
            Key3 = new KeyElement();
        }

        /// <summary>
        /// A string key always belongs to module 0; the int constructors take the module number
        /// explicitly.
        /// </summary>
        public DBKey(string strValue)
        {
            ModuleNr = 0;
            Key1 = new KeyElement(strValue);
            Key2 = new KeyElement();
            Key3 = new KeyElement();
        }

        public DBKey(Int16 moduleNr, int intValue)
        {
            ModuleNr = moduleNr;
            Key1 = new KeyElement(intValue);
            Key2 = new KeyElement();
            Key3 = new KeyElement();
        }

        public DBKey(Int16 moduleNr, int intValue, int intValue2)
        {
            ModuleNr = moduleNr;
            Key1 = new KeyElement(intValue);
            Key2 = new KeyElement(intValue2);
            Key3 = new KeyElement();
        }

        public DBKey(Int16 moduleNr, int intValue, int intValue2, int intValue3)
        {
            ModuleNr = moduleNr;
            Key1 = new KeyElement(intValue);
            Key2 = new KeyElement(intValue2);
            Key3 = new KeyElement(intValue3);
        }

        /// <summary>
        /// Each element is copied through KeyElement.Clone, so changing the clone's elements leaves
        /// the source untouched; a null source yields null.
        /// </summary>
        public static DBKey Clone(DBKey item)
        {
            if (item == null) return null;
            DBKey retKey = new DBKey
            {
                ModuleNr = item.ModuleNr,
                Key1 = KeyElement.Clone(item.Key1),
                Key2 = KeyElement.Clone(item.Key2),
                Key3 = KeyElement.Clone(item.Key3)
            };
            return retKey;
        }

        /// <summary>
        /// Stores the given element reference without copying, so the caller's instance becomes
        /// shared with this key.
        /// </summary>
        internal void SetKey1(KeyElement keyElement)
        {
            Key1 = keyElement;
        }

        internal void SetKey2(KeyElement keyElement)
        {
            Key2 = keyElement;
        }

        internal void SetKey3(KeyElement keyElement)
        {
            Key3 = keyElement;
        }


        #region Equatable

        public override bool Equals(object obj) { return Equals(obj as DBKey); }

        /// <summary>
        ///  argKey und this sind gleich, wenn die aufsteigenden Zeichenketten einander entsprechen.
        ///  argKey und this sind hier nicht im Verhältnis der Sortierungsreihenfolge zu interpretieren.
        /// </summary>
        public bool Equals(DBKey argKey)
        {
            if (argKey == null) return false;

            // Each element must match in both KeyInt32 and KeyString, and a key that differs only
            // in ModuleNr is unequal.
            if (ModuleNr.Equals(argKey.ModuleNr))
                if (Key1.KeyInt32.Equals(argKey.Key1.KeyInt32) && Key1.KeyString.Equals(argKey.Key1.KeyString))
                    if (Key2.KeyInt32.Equals(argKey.Key2.KeyInt32) && Key2.KeyString.Equals(argKey.Key2.KeyString))
                        if (Key3.KeyInt32.Equals(argKey.Key3.KeyInt32) && Key3.KeyString.Equals(argKey.Key3.KeyString))
                            return true;

            return false;
        }
        #endregion

        #region Comparable

        public int CompareTo(DBKey argKey)
        {
            // Any key sorts after null.
            if (argKey == null) { return +1; }

            // Lexicographic order: the first non-zero result of ModuleNr, Key1, Key2, Key3
            // decides, so module 1 sorts before module 2 whatever the elements hold.
            int res = ModuleNr.CompareTo(argKey.ModuleNr);
            if (res == 0)
            {
                res = Key1.CompareTo(argKey.Key1);
                if (res == 0)
                {
                    res = Key2.CompareTo(argKey.Key2);
                    if (res == 0)
                        res = Key3.CompareTo(argKey.Key3);
                }
            }
            return res;
        }
        #endregion

        public override string ToString()
        {
            // Reflection lists every public property, so the output also carries the derived
            // IsEmpty and Description values next to ModuleNr and the three elements.
            Type type = this.GetType();
            PropertyInfo[] properties = type.GetProperties();

            StringBuilder sb = new StringBuilder();
            sb.Append(type.Name).Append(" ");
            foreach (var prop in properties)
            {
                sb.AppendFormat("{0}={1} ", prop.Name, prop.GetValue(this));
            }
            return sb.ToString();
        }

        public override int GetHashCode()
        {
            // Folds ModuleNr and each element's hash, taken through the default equality comparer
            // for KeyElement, into one value, multiplying by a fixed factor before each addition.
            int hashCode = 1001247783;
            hashCode = hashCode * -1521134295 + ModuleNr.GetHashCode();
            hashCode = hashCode * -1521134295 + EqualityComparer<KeyElement>.Default.GetHashCode(Key1);
            hashCode = hashCode * -1521134295 + EqualityComparer<KeyElement>.Default.GetHashCode(Key2);
            hashCode = hashCode * -1521134295 + EqualityComparer<KeyElement>.Default.GetHashCode(Key3);
            return hashCode;
        }
    }
}

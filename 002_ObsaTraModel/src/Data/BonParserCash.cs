/*
 * Stores one named setting of a receipt parser for one cash register as a key/value pair of
 * strings. CashId and Key form the database key, as its first and second elements. The nested Keys
 * class lists the known setting names. Clone sets the identity (ModuleNr, CashId, Key) itself,
 * because Update copies only Value. Equality and hashing use CashId, Key and Value, and leave
 * ModuleNr out.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace ObsaTra.Model.Data
{
    [Serializable]
    public class
        BonParserCash : SmartProduct, IEquatable<BonParserCash>
    {
        private int _CashId;
        private string _Key;

        /// <summary>
        /// Both setters also write into the inherited database key: CashId into the first element
        /// and Key into the second.
        /// </summary>
        public int CashId { get { return _CashId; } set { _CashId = value; _dBKey.Key1.KeyInt32 = value; } }
        public string Key { get { return _Key; } set { _Key = value; _dBKey.Key2.KeyString = value; } }
        public string Value { get; set; }

        public const string DecimalPointDot = ".";
        public const string DecimalPointComma = ",";

        /// <summary>
        /// Sets the same values as the other constructor, but with Int16.MinValue as the module
        /// number.
        /// </summary>
        [System.Obsolete("Der parameterlose Konstruktor darf nicht verwendet werden. Nur für json")]
        public BonParserCash()
        {
            this.ModuleNr = Int16.MinValue;
            this.CashId = Int32.MinValue;
            this.Key = String.Empty;
            this.Value = String.Empty;
        }

        public BonParserCash(short moduleNr)
        {
            this.ModuleNr = moduleNr;
            this.CashId = Int32.MinValue;
            this.Key = String.Empty;
            this.Value = String.Empty;
        }

        public static BonParserCash Clone(BonParserCash item)
        {
            if (item is null) return null;
            // Identity fields are set in the initializer because Update below copies only Value.
            BonParserCash result = new BonParserCash(item.ModuleNr)
            {
                ModuleNr = item.ModuleNr,
                CashId = item.CashId,
                Key = item.Key
            };
            result.Update(item);
            return result;
        }


        internal void Update(BonParserCash bonParserCashes)
        {
            this.Value = bonParserCashes.Value;
        }

        /// <summary>
        /// A null cash resets CashId to Int32.MinValue. Through the setter, that value also goes
        /// into the database key.
        /// </summary>
        internal void SetCash(Cash cash)
        {
            if (cash is not null)
            {
                this.CashId = cash.Id;
            } else
            {
                this.CashId = int.MinValue;
            }
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as BonParserCash);
        }

        /// <summary>
        /// ModuleNr is not compared, so entries from different modules with the same cash id, key
        /// and value are equal.
        /// </summary>
        public bool Equals(BonParserCash other)
        {
            return other != null &&
                   CashId == other.CashId &&
                   Key == other.Key &&
                   Value == other.Value;
        }

        /// <summary>
        /// EqualityComparer&lt;string&gt;.Default gives 0 for a null string, so null Key or Value
        /// does not throw here.
        /// </summary>
        public override int GetHashCode()
        {
            return
                unchecked(
                    (
                        (
                            ((913353478 *
                              -1521134295) +
                             CashId.GetHashCode()) *
                            -1521134295 +
                            EqualityComparer<string>.Default.GetHashCode(
                                Key)) * -1521134295 +
                        EqualityComparer<string>.Default
                            .GetHashCode(Value))
                );
        }

        public static class Keys
        {
            public const string Encoding = "Encoding";
            public const string CancellationMode = "CancellationMode";
            public const string CancellationText = "CancellationText";
            public const string IdentificationText = "IdentificationText";
            public const string TablePrefix = "TablePrefix";
            public const string WaiterPrefix = "WaiterPrefix";
            public const string ArticleListStart = "ArticleListStart";
            public const string ArticleSeparatorMode = "ArticleSeparatorMode";
            public const string ArticleSeparatorText = "ArticleSeparatorText";
            public const string ArticleListEnd = "ArticleListEnd";
            public const string ArticleLines = "ArticleLines";
            public const string DecimalPoint = "DecimalPoint";
            public const string ArticleTextLength = "ArticleTextLength";
            public const string PluPrefix = "PluPrefix";
            public const string PluOffsets = "PluOffsets";

            /// <summary>
            /// Holds each of the fifteen constants exactly once, in a different order from their
            /// declaration. Code that walks this array sees that order.
            /// </summary>
            public static readonly string[] All = new[]
            {
                Keys.Encoding,
                Keys.DecimalPoint,
                Keys.ArticleTextLength,
                Keys.PluPrefix,
                Keys.ArticleListStart,
                Keys.ArticleListEnd,
                Keys.ArticleSeparatorMode,
                Keys.ArticleSeparatorText,
                Keys.IdentificationText,
                Keys.TablePrefix,
                Keys.WaiterPrefix,
                Keys.CancellationMode,
                Keys.CancellationText,
                Keys.ArticleLines,
                Keys.PluOffsets,
            };
        }


        /// <summary>
        /// Returns the object's own key instance, not a copy, so entries sort by CashId and then
        /// Key. Changes a caller makes to the returned key change this object.
        /// </summary>
        internal override DBKey GetSortKey()
        {
            return _dBKey;
        }

        internal override string GetTechnicalDescription()
        {
            return "BonParserCash " + this.Value;
        }
    }
}

/*
 * Keeps a hardware code both as a number and as an uppercase hex text in the form XXXX.XXXX, with
 * SetValue keeping the two in step.
 */
using System;

namespace ObsaTra.Model.Data
{
    [Serializable()]
    public class LongHexNodeCode : IEquatable<LongHexNodeCode>
    {
        private long _LongValue;
        public long LongValue { get => _LongValue; set { SetValue(value); } }
        public string StringValue { get; private set; }


        public LongHexNodeCode(long value)
        {
            SetValue(value);
        }
        public void SetValue(long value)
        {
            this._LongValue = value;
            // Example: 0x12345 becomes "12345", is padded to "00012345" and is split into
            // "0001.2345".
            this.StringValue = string.Format("{0:X}", value);
            this.StringValue= this.StringValue.PadLeft(8, '0');
            this.StringValue = this.StringValue.Substring(0, 4) + "." + this.StringValue.Substring(4, 4);
        }
        /// <summary>
        /// The raw text is replaced at once by the formatted form through LongValue. Input must be
        /// plain hex, so Convert.ToInt64 rejects the dotted text with an exception.
        /// </summary>
        public void SetValue(string value)
        {
            this.StringValue = value;
            this.LongValue = Convert.ToInt64(value, 16);            
        }

        public override string ToString()
        {
            return this.StringValue;
        }

        public bool Equals(LongHexNodeCode other)
        {
            return other != null &&
                   this.LongValue == other.LongValue &&
                   this.StringValue == other.StringValue;
        }

        public override int GetHashCode()
        {
            return this.LongValue.GetHashCode();
        }
    }
}

using System;

namespace ObsaTra.Model.BitField
{
    /// <summary>
    /// Attribute which has to added to the struct of a BitField.
    /// </summary>
    [AttributeUsage(AttributeTargets.Struct | AttributeTargets.Class, AllowMultiple = false)]
    public sealed class BitFieldNumberOfBitsAttribute : Attribute
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="bitCount">Number of bits the BitField struct has.</param>
        public BitFieldNumberOfBitsAttribute(byte bitCount)
        {
            // The upper limit of 64 matches the width of the UInt64 that ToUInt64 packs into.
            if (bitCount < 1 || bitCount > 64)
            {
                throw new ArgumentOutOfRangeException("bitCount", bitCount, "The number of bits must be between 1 and 64.");
            }

            this.BitCount = bitCount;
        }

        /// <summary>
        /// Number of bits the BitField struct has.
        /// </summary>
        public byte BitCount { get; private set; }
    }
}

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
        /// <param name="bitFieldSize">Number of bits the BitField struct has.</param>
        public BitFieldNumberOfBitsAttribute(byte bitFieldSize)
        {
            // The upper limit of 64 matches the width of the UInt64 that ToUInt64 packs into.
            if (bitFieldSize < 1 || bitFieldSize > 64)
            {
                throw new ArgumentOutOfRangeException("bitFieldSize", bitFieldSize, "The number of bits must be between 1 and 64.");
            }

            this.BitCount = bitFieldSize;
        }

        /// <summary>
        /// Number of bits the BitField struct has.
        /// </summary>
        public byte BitCount { get; private set; }
    }
}

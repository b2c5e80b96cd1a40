using System;

namespace ObsaTra.Model.BitField
{
    /// <summary>
    /// Places a property of a BitField struct: its first bit and its number of bits.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public sealed class BitFieldInfoAttribute : Attribute
    {
        /// <param name="bitOffset">Position of the lowest bit of the field.</param>
        /// <param name="numberOfBits">Number of bits of the field.</param>
        public BitFieldInfoAttribute(byte bitOffset, byte numberOfBits)
        {
            this.Offset = bitOffset;
            this.Length = numberOfBits;
        }

        /// <summary>
        /// Position of the lowest bit of the field.
        /// </summary>
        public byte Offset { get; private set; }

        /// <summary>
        /// Number of bits of the field.
        /// </summary>
        public byte Length { get; private set; }
    }
}

/*
 * Packs and unpacks struct values to and from a UInt64 through reflection. Each public property
 * carrying BitFieldInfoAttribute takes Length bits starting at Offset, and properties without it
 * are skipped. ToUInt64 masks each property value to its width and ORs it in at its offset.
 * CreateBitField does the reverse, shifting and masking each field and then converting it to the
 * property's type. ToBinaryString renders the packed value as BitCount characters, highest bit
 * first.
 */
using System;
using System.Linq;
using System.Text;
using System.Reflection;

namespace ObsaTra.Model.BitField
{
    public static class BitFieldExtensions
    {
        public static UInt64 ToUInt64(this IBitField obj)
        {

            UInt64 value = 0;
            foreach (var property in obj.GetType().GetProperties())
            {
                var attribute = property.GetCustomAttribute(typeof(BitFieldInfoAttribute)) as BitFieldInfoAttribute;
                if(attribute != null)
                {
                    UInt64 mask = 0;
                    // Builds a mask of Length low one-bits, so Length 3 gives binary 111.
                    for (Byte i = 0; i < attribute.Length; i++)
                    {
                        mask = mask | ((UInt64)1 << i);
                    }

                    UInt64 uint64 = Convert.ToUInt64(property.GetValue(obj));
                    // Bits above Length are dropped before the shift. For example, value 5 with
                    // Length 2 and Offset 4 becomes 5 & 3 = 1, shifted to 16.
                    value = value | ((uint64 & mask) << attribute.Offset);
                }
            }

            return value;
        }

        public static T CreateBitField<T>(this UInt64 value) where T : struct
        {
            // The struct is boxed once so that each SetValue changes the same boxed copy that is
            // unboxed at the end. Passing a bare struct would box a new copy on every call and
            // lose the writes.
            object obj = new T();
            foreach (var property in obj.GetType().GetProperties())
            {
                var attribute = property.GetCustomAttribute(typeof(BitFieldInfoAttribute)) as BitFieldInfoAttribute;
                if (attribute != null)
                {
                    // Gives the same mask as ToUInt64, built as 2^Length - 1, so Length 4 gives
                    // 15.
                    UInt64 mask = (UInt64)Math.Pow(2, attribute.Length) - 1;
                    object val = Convert.ChangeType((value >> attribute.Offset) & mask, property.PropertyType);
                    property.SetValue(obj, val);
                }
            }

            return (T)obj;
        }

        public static string ToBinaryString(this IBitField obj)
        {
            var attrNumberOfBits = obj.GetType().GetCustomAttribute(typeof(BitFieldNumberOfBitsAttribute)) as BitFieldNumberOfBitsAttribute;
            if (attrNumberOfBits == null)
            {
                throw new Exception(string.Format("The attribute 'BitFieldNumberOfBitsAttribute' has to be added to the struct '{0}'.", obj.GetType().Name));
            }

            var strBuilder = new StringBuilder(attrNumberOfBits.BitCount);
            UInt64 value = obj.ToUInt64();
            // Walks from bit BitCount-1 down to 0, so BitCount 4 with value 5 gives "0101". Bits
            // at or above BitCount are not shown.
            for (int i = attrNumberOfBits.BitCount - 1; i >= 0; i--)
            {
                UInt64 mask = (UInt64)1 << i;
                strBuilder.Append((((ulong)value & mask) > 0) ? "1" : "0");
            }

            return strBuilder.ToString();
        }
    }
}

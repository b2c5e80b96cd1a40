using System;
using System.Collections;

namespace ObsaTra.Model.Components
{
    /// <summary>
    /// das Attribut [ModuleAttribute(false, false, 0, {false/true,false/true,0,0})] soll und darf hier am Anfang nicht gesetzt werden!!
    /// </summary>
    [Serializable]
    public class ModuleBonPrint: IEquatable<ModuleBonPrint>
    {
        public bool Enabled { get; set; }
        public bool Cut { get; set; }
        //nur für UbaEdge/UserBoard
        public bool Prolonged { get; set; }
        public bool Duplicate { get; set; }
        public bool SupportsProlongedAndDuplicate { get; private set; }
        public static ModuleBonPrint Clone(ModuleBonPrint item)
        {
            if (item == null) return null;
            return new ModuleBonPrint
            {
                Enabled = item.Enabled,
                Cut = item.Cut,
                Prolonged = item.Prolonged,
                SupportsProlongedAndDuplicate = item.SupportsProlongedAndDuplicate,
                Duplicate = item.Duplicate
            };
        }

        /// <summary>
        /// Bit 0: Octet 0 0x01: Bondruck Ein/Aus
        /// Bit 1: Octet 0 0x02: zufällig
        /// Bit 2: Octet 0 0x04: Bondruck bei Getränkeabruf verlängert (dass der Bon misslingt) (nur für UbaEdge/UserBoard)
        /// Bit 3:                  zufällig (nur für eMIS/reserved)
        /// Bit 4: Octet 1 0x01 :     Bon Abschneiden (nur für UserBoard)
        /// Bit 5: Octet 1 0x02: zufällig 
        /// Bit 6: Octet 1 0x04:     Bondruck bei Abruf zweimal (nur für UbaEdge/UserBoard)
        /// </summary>
        internal void SetModuleBonPrint(int bonPrintFlags, bool argSupportsProlongedAndDuplicate)
        {
            // Bits are read from the int's low byte: 0 enabled, 1 cut, 2 prolonged, 3 duplicate.
            BitArray placesInFlags = new BitArray(new int[] { bonPrintFlags });
            Enabled = placesInFlags[0];
            Cut = placesInFlags[1];
            // Prolonged and Duplicate are read only when the module supports them; otherwise they
            // are forced to false.
            if (argSupportsProlongedAndDuplicate == true)
            {
                SupportsProlongedAndDuplicate = true;
                Prolonged = placesInFlags[2];//UbaEdge/UserBoard
                Duplicate = placesInFlags[3];//UbaEdge/UserBoard
            }
            else
            {
                SupportsProlongedAndDuplicate = false;
                Prolonged = false;
                Duplicate = false;
            }
        }
        public int GetBonPrintFlags()
        {
            // Writes the same bit positions that SetModuleBonPrint reads, so the two round-trip;
            // the 32 bits are packed into 4 bytes and read back as an int.
            BitArray placesInFlags = new BitArray(new int[] { 0 });
            placesInFlags[0] = Enabled;
            placesInFlags[1] = Cut;
            placesInFlags[2] = Prolonged; //UbaEdge/UserBoard
            placesInFlags[3] = Duplicate; //UbaEdge/UserBoard

            byte[] data = new byte[4];
            placesInFlags.CopyTo(data, 0);
            int ret = BitConverter.ToInt32(data, 0);
            return (ret);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as ModuleBonPrint);
        }

        /// <summary>
        /// SupportsProlongedAndDuplicate is not compared and not hashed.
        /// </summary>
        public bool Equals(ModuleBonPrint other)
        {
            return other != null &&
                     Enabled == other.Enabled &&
                     Cut == other.Cut &&
                     Prolonged == other.Prolonged &&
                     Duplicate == other.Duplicate;
        }

        public override int GetHashCode()
        {
            int hashCode = 1120273398;
            hashCode = hashCode * -1521134295 + Enabled.GetHashCode();
            hashCode = hashCode * -1521134295 + Cut.GetHashCode();
            hashCode = hashCode * -1521134295 + Prolonged.GetHashCode();
            hashCode = hashCode * -1521134295 + Duplicate.GetHashCode();
            return hashCode;
        }
    }
}

/*
 * Unpacks the two status words of a CAN node into sensor arrays and flags, and packs the second
 * word back. SetState0 creates the three twelve-entry sensor arrays from bits 0–31 of the first
 * word. SetState1 fills the last four valve entries and the flags from the second word, so
 * SetState0 must have run first. GetState1 in turn needs both arrays, which the parameterless
 * constructor leaves null. CanNode drives this through its State0, State1 and Type setters.
 */
using ObsaTra.Model.Components;
using System;
using System.Collections;

namespace ObsaTra.Model.Data
{
    /// <summary>
    /// Aufbau der Zustandsworte des CanNodes.
    /// Bit 40 indiziert Abschlusswiderstand, Bit 41 indiziert misstrauen.
    /// </summary>
    [Serializable()]
    public class CanNodeStateInfo
    {
        public CanNodeStateInfo()
        {

        }

        public CanNodeStateInfo(long state0, long state1)
        {
            SetState0(state0);
            SetState1(state1);
        }

        /// <summary>
        /// CanNode.InitNewNodeState uses this as State1 for a new display node; other node types
        /// start with 0.
        /// </summary>
        public const long DisplayInitialState1 = 98304;

        private CanNodeTypeEnum CanNodeTypeEnum { get; set; }

        /// <summary>Dlz-Sensor
        /// </summary>
        public bool[] Dlz_Sensor { get; private set; }

        /// <summary>Leer-Sensor
        /// </summary>
        public bool[] Leer_Sensor { get; private set; }

        /// <summary>Ventil-Sensor
        /// </summary>
        public bool[] Valve_Sensor { get; private set; }


        /// <summary>Spannungseingang mit Notbetrieb an
        /// </summary>
        public bool Notbetriebseingang { get; private set; }

        public bool Notbetriebsschalter { get; private set; }

        public bool Reinigungsstatus { get; private set; }

        public bool Reinigungseingang { get; private set; }

        public bool AbschlusswiderstandBit40 { get; set; }

        public bool CanNotTrustBit40 { get; set; }

        public bool Bit43 { get; private set; }

        public bool Bit44 { get; private set; }

        public bool Bit45 { get; internal set; }

        public bool Bit46 { get; private set; }

        /// <summary>Für unbekannte Zwecke aufgehoben.
        /// </summary>
        public bool[] UnknownBits { get; private set; }

        internal void SetState0(long state0)
        {
            // Bit k of the word lands in ba[k]: the binary text is read from its left end into
            // ba[31 - i], so state0 = 5 (binary 101) sets ba[0] and ba[2].
            BitArray ba = new BitArray(32);
            string bitString = Convert.ToString(state0, 2).PadLeft(32, '0');
            for (int i = 0; i < 32; i++)
            {
                ba[31 - i] = bitString[i] == '1';
            }

            this.Dlz_Sensor = new bool[] { ba[0], ba[1], ba[2], ba[3], ba[4], ba[5], ba[6], ba[7], ba[8], ba[9], ba[10], ba[11] };
            this.Leer_Sensor = new bool[] { ba[12], ba[13], ba[14], ba[15], ba[16], ba[17], ba[18], ba[19], ba[20], ba[21], ba[22], ba[23] };
            // Bits 24–31 give the first eight valves; entries 8–11 start as true and are replaced
            // by bits 0–3 of the second word in SetState1.
            this.Valve_Sensor = new bool[] { ba[24], ba[25], ba[26], ba[27], ba[28], ba[29], ba[30], ba[31], true, true, true, true };
        }

        internal void SetState1(long state1)
        {
            BitArray ba = new BitArray(32);
            string bitString = Convert.ToString(state1, 2).PadLeft(32, '0');
            for (int i = 0; i < 32; i++)
            {
                ba[31 - i] = bitString[i] == '1';
            }

            // Writes into the array built by SetState0 and throws a NullReferenceException if that
            // has not run yet.
            Valve_Sensor[8] = ba[0];
            Valve_Sensor[9] = ba[1];
            Valve_Sensor[10] = ba[2];
            Valve_Sensor[11] = ba[3];
            Notbetriebseingang = ba[4];
            Notbetriebsschalter = ba[5];
            Reinigungsstatus = ba[6];
            Reinigungseingang = ba[7];
            AbschlusswiderstandBit40 = ba[8];
            CanNotTrustBit40 = ba[9];
            Bit43 = ba[11];
            Bit44 = ba[12];
            Bit45 = ba[13];
            Bit46 = ba[14];
            UnknownBits = new bool[] { ba[15], ba[16], ba[17], ba[18], ba[19], ba[20], ba[21], ba[22], ba[23], ba[24], ba[25], ba[26], ba[27], ba[28], ba[29], ba[30], ba[31] };
        }

        /// <summary>
        /// Returns true regardless of bit 9 for a HOLZFASS board, or for display and VALVE_MODULE_6
        /// nodes; otherwise the stored bit decides.
        /// </summary>
        public bool ICanNotTrustBit40(CircuitBoard circuitBoard, CanNodeTypeEnum canNodeTypeEnum)
        {
            if (circuitBoard != null && circuitBoard.CircuitBoardEnum == CircuitBoardEnum.HOLZFASS)
            {
                return true;
            }
            if (canNodeTypeEnum == CanNodeTypeEnum.DISPLAY_MODULE || canNodeTypeEnum == CanNodeTypeEnum.VALVE_MODULE_6)
            {
                return true;
            }
            return CanNotTrustBit40;
        }

        internal void SetState(CanNodeTypeEnum canNodeTypeEnum)
        {
            this.CanNodeTypeEnum = canNodeTypeEnum;
        }

        internal long GetState1()
        {
            BitArray ba = new BitArray(32);
            ba[0] = Valve_Sensor[8];
            ba[1] = Valve_Sensor[9];
            ba[2] = Valve_Sensor[10];
            ba[3] = Valve_Sensor[11];
            ba[4] = Notbetriebseingang;
            ba[5] = Notbetriebsschalter;
            ba[6] = Reinigungsstatus;
            ba[7] = Reinigungseingang;
            ba[8] = AbschlusswiderstandBit40;
            ba[9] = CanNotTrustBit40;
            ba[11] = Bit43;
            ba[12] = Bit44;
            ba[13] = Bit45;
            ba[14] = Bit46;
            // UnknownBits[0..16] go back to bits 15–31, exactly as SetState1 took them.
            for (int i = 15; i < 32; i++)
            {
                ba[i] = UnknownBits[i - 15];
            }
            // The bits are written highest first so that the binary parse returns the same number;
            // for example, with only AbschlusswiderstandBit40 set the result is 256 (bit 8).
            string bitString = string.Empty;
            for (int i = 31; i >= 0; i--)
            {
                bitString += (ba[i] ? '1' : '0');
            }
            return Convert.ToInt64(bitString, 2);
        }
    }
}

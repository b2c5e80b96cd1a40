/*
 * Describes a display on the bus, identified by its bus node. Up to four default text lines are
 * kept in one string, each line ended by a newline. GetText reads one line, and SetText rewrites
 * the whole string. DisplayMember and Description are taken from the bus node, with an error text
 * when there is none. Clone clones the node and the domain state, and Update copies only the texts
 * and KeyMode.
 */
using System;
using System.Collections.Generic;

namespace ObsaTra.Model.Data
{
    [Serializable]
    public class CanDisplay : SmartCanAddress, IEquatable<CanDisplay>
    {
        public string DefaultTexts { get; set; }

        public int KeyMode { get; set; }

        /// <summary>
        /// Falls back to "Error CanDisplay" when no bus node is set.
        /// </summary>
        public string DisplayMember
        {
            get
            {
                if (this.CanNode != null)
                {
                    return this.CanNode.DisplayMember;
                }
                else
                {
                    return "Error CanDisplay";
                }
            }
        }

        public string Description
        {
            get {
                if (this.CanNode != null)
                {
                    return this.CanNode.Description;
                }
                else
                {
                    return "Error CanDisplay";
                }
            }
        }


        [System.Obsolete("Der parameterlose Konstruktor darf nicht verwendet werden. Nur für json")]
        public CanDisplay()
        {
        }

        /// <summary>
        /// The database key comes from the node's module number and id. SetText("", 0) starts
        /// DefaultTexts as four empty lines, "\n\n\n\n".
        /// </summary>
        public CanDisplay(CanNode canNode)
        {
            this.SetCanNode(canNode);
            this._dBKey.ModuleNr = canNode.ModuleNr;
            this._dBKey.Key1.KeyInt32 = canNode.Id;
            this.ModuleNr = canNode.ModuleNr;
            this.Number = Int32.MinValue;
            this.SetText("",0);
        }

        public static CanDisplay Clone(CanDisplay item)
        {
            if (item is null) return null;
            // The constructor resets DefaultTexts to empty lines, and Update below restores the
            // source's texts and KeyMode.
            CanDisplay result = new CanDisplay(ObsaTra.Model.Data.CanNode.Clone(item.CanNode));
            result.SetModuleDomainState(ObsaTra.Model.Domain.ModuleDomainState.Clone(item.GetModuleDomainState()));
            result.Number = item.Number;
            result.Update(item);
            return result;
        }


        /// <summary>
        /// Index 0 to 3 returns a stored line. Because the string ends with a newline, index 4
        /// returns "", and anything past the split entries also returns "".
        /// </summary>
        public string GetText(int index)
        {
            if (string.IsNullOrEmpty(this.DefaultTexts) == false)
            {
                string[] entries = DefaultTexts.Split('\n');
                if (index < entries.Length)
                {
                    return entries[index];
                }
            }
            return "";

        }

        /// <summary>
        /// Keeps at most the first four existing lines and replaces the one at index, then writes
        /// all four back, each followed by '\n'. Example: "A\nB\n\n\n" with SetText("X", 2) becomes
        /// "A\nB\nX\n\n". An index of 4 or more changes no line but still trims the string to four
        /// lines.
        /// </summary>
        internal void SetText(string text, int index)
        {
            string[] entries = new string[] { "", "", "", "" };
            if (string.IsNullOrEmpty(this.DefaultTexts) == false)
            {
                string[] tmp = DefaultTexts.Split('\n');
                for (int i = 0; i < 4; i++)
                {
                    if (i < tmp.Length)
                    {
                        entries[i] = tmp[i];
                    }
                }
            }
            if (index < 4)
            {
                entries[index] = text;
            }

            DefaultTexts = "";
            for (int i = 0; i < 4; i++)
            {
                DefaultTexts = DefaultTexts + entries[i] + '\n';
            }
        }


        public override bool Equals(object obj)
        {
            return Equals(obj as CanDisplay);
        }

        /// <summary>
        /// The bus node is compared by database key, the texts as one whole string.
        /// </summary>
        public bool Equals(CanDisplay other)
        {
            return other != null &&
                   DBUtilities.DBKeyEquals(this.CanNode, other.CanNode) &&
                   DefaultTexts == other.DefaultTexts &&
                   KeyMode == other.KeyMode;
        }

        public override int GetHashCode()
        {
            return
                unchecked(
                (
                    (
                        -1173033450 * -1521134295 +
                        DBUtilities.GetHashCodeDBKey(this.CanNode)) * -1521134295 +
                    EqualityComparer<string>.Default.GetHashCode(this
                        .DefaultTexts)) * -1521134295 +
                KeyMode.GetHashCode());
        }

        internal void Update(CanDisplay canDisplays)
        {
            DefaultTexts = canDisplays.DefaultTexts;
            KeyMode = canDisplays.KeyMode;
        }

        internal override string GetTechnicalDescription()
        {
            if (this.CanNode != null)
            {
                return "CanDisplay " + this.CanNode.BusId.ToString();
            }
            return "CanDisplay with missing CanNode";
        }

        /// <summary>
        /// Sorts by the node's module number and bus id; without a node every display gets the same
        /// key, (0, 0).
        /// </summary>
        internal override DBKey GetSortKey()
        {
            if (this.CanNode != null)
            {
                return new DBKey(this.CanNode.ModuleNr, this.CanNode.BusId);
            }
            return new DBKey((short)0, 0);
        }
    }
}

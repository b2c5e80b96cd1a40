/*
 * Pairs a controlling valve with an auxiliary valve under a row id that also serves as the
 * database key. The valves are set through internal setters, and Clone gives the copy its own
 * clones of both valves. Equals and GetHashCode look only at RowID and the valves' database keys.
 * EqualsDeep also compares RowID, but compares the valves with Valve's own equality.
 */
using System;
using System.Collections.Generic;

namespace ObsaTra.Model.Data
{
	[Serializable]
	public class AuxValve : SmartProduct, IEquatable<AuxValve>
	{
        private int _rowID;

        /// <summary>
        /// The setter also writes the row id into the first element of the inherited database key.
        /// </summary>
        public int RowID { get { return _rowID; } set { _rowID = value; _dBKey.Key1.KeyInt32 = value; } }

        public Valve ControllingValve { get; private set; }
        public Valve AuxiliaryValve { get; private set; }

        [System.Obsolete("Der parameterlose Konstruktor darf nicht verwendet werden. Nur für json")]
        public AuxValve()
        {
            this.ControllingValve = null;
            this.AuxiliaryValve = null;
            this.ModuleNr = short.MinValue;
        }

        public AuxValve(short moduleNr)
        {
            this.ControllingValve = null;
            this.AuxiliaryValve = null;
            this.ModuleNr = moduleNr;
        }

        public static AuxValve Clone(AuxValve item)
        {
            if (item is null) return null;
            // Update has an empty body, so every field is copied below. The two valves are cloned
            // rather than shared with the source.
            AuxValve result = new AuxValve(item.ModuleNr);
            result.Update(item);
            result.ModuleNr = item.ModuleNr;
            result.RowID = item.RowID;
            result.ControllingValve = Valve.Clone(item.ControllingValve);
            result.AuxiliaryValve = Valve.Clone(item.AuxiliaryValve);
            return result;
        }


        /// <summary>
        /// Has no body, so it copies nothing.
        /// </summary>
        internal void Update(AuxValve auxValves)
        {
        }

        internal void SetControllingValve(Valve valve)
        {
            this.ControllingValve = valve;
        }

        internal void SetAuxiliaryValve(Valve valve)
        {
            this.AuxiliaryValve = valve;
        }

   

        public override bool Equals(object obj)
        {
            return Equals(obj as AuxValve);
        }

        public bool Equals(AuxValve other)
        {
            return other != null &&
                   this.RowID == other.RowID &&
                   DBUtilities.DBKeyEquals(ControllingValve, other.ControllingValve) &&
                   DBUtilities.DBKeyEquals(AuxiliaryValve, other.AuxiliaryValve);
        }

        /// <summary>
        /// EqualityComparer&lt;Valve&gt;.Default calls Valve's Equals and treats two null valves as
        /// equal. GetHashCode matches Equals, not this method.
        /// </summary>
        public bool EqualsDeep(AuxValve other)
        {
            return other != null &&
                   this.RowID == other.RowID &&
                   EqualityComparer<Valve>.Default.Equals(ControllingValve, other.ControllingValve) &&
                   EqualityComparer<Valve>.Default.Equals(AuxiliaryValve, other.AuxiliaryValve);
        }

        public override int GetHashCode()
        {
            return
                unchecked(
                    (
                        (
                            1226054358 * -1521134295 +
                            this.RowID.GetHashCode()) * -1521134295 +
                        DBUtilities.GetHashCodeDBKey(ControllingValve)) * -1521134295 +
                    DBUtilities.GetHashCodeDBKey(AuxiliaryValve)
                );
        }

        /// <summary>
        /// Only valves that are set add a part to the text; with neither set the result is just
        /// "AuxValve ".
        /// </summary>
        internal override string GetTechnicalDescription()
        {
            string txt = "AuxValve ";
            if (ControllingValve is not null) txt += " ControllingValve: " + ControllingValve.DisplayMember;
            if (AuxiliaryValve is not null) txt += " AuxiliaryValve: " + AuxiliaryValve.DisplayMember;
            return txt;
        }
    }
}

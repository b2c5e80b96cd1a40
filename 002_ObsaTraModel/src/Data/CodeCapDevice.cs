/*
 * Holds one module device's settings: a description and on and off intervals in milliseconds. It
 * also holds references to a Scanner, a Valve and a LockDisplayLock, which change only through the
 * internal setters. The Id setter writes through to the inherited database key. Clone builds a
 * fresh instance from ModuleNr, copies the plain settings with Update, then copies Id and clones
 * each reference. Equals compares the references through DBUtilities.DBKeyEquals, while EqualsDeep
 * uses their own equality.
 */
using System.Diagnostics.CodeAnalysis;
using System.Collections.Generic;
using ObsaTra.Model.Components;

namespace ObsaTra.Model.Data
{
    [System.Serializable]
    public class CodeCapDevice : SmartProduct, System.IEquatable<CodeCapDevice>
    {
        private int _id;
        /// <summary>
        /// Setting Id also stores the value in the first element of the inherited _dBKey, so the
        /// key follows the Id; assigning _id directly would leave the key behind.
        /// </summary>
        public int Id
        {
            get { return _id; }
            set
            {
                _id = value;
                _dBKey.Key1.KeyInt32 = value;
            }
        }
        public Scanner Scanner { get; private set; }
        public Valve Valve { get; private set; }
        public string Description { get; set; }
        public LockDisplayLock LockDisplayLock { get; private set; }
        public int OnIntervalMs { get; set; }
        public int OffIntervalMs { get; set; }
        /// <summary>
        /// Sets the module number, Id and both intervals to the error constants and the references
        /// to null, so a deserialized object starts from recognizably unset values.
        /// </summary>
        [System.Obsolete("Der parameterlose Konstruktor darf nicht verwendet werden. Nur für json")]
        public CodeCapDevice()
        {
            this.ModuleNr = NumberStatic.CONSTANT_INT16_ERROR;
            this.Id = NumberStatic.CONSTANT_INT32_ERROR;
            this.Scanner = null;
            this.Valve = null;
            this.Description = string.Empty;
            this.LockDisplayLock = null;
            this.OnIntervalMs = NumberStatic.CONSTANT_INT32_ERROR;
            this.OffIntervalMs = NumberStatic.CONSTANT_INT32_ERROR;
        }
        /// <summary>
        /// Only the module number is meaningful here; Id and the intervals start at the int error
        /// constant and the references stay null until the Set methods run.
        /// </summary>
        public CodeCapDevice(short moduleNr)
        {
            this.ModuleNr = moduleNr;
            this.Id = NumberStatic.CONSTANT_INT32_ERROR;
            this.Scanner = null;
            this.Valve = null;
            this.Description = string.Empty;
            this.LockDisplayLock = null;
            this.OnIntervalMs = NumberStatic.CONSTANT_INT32_ERROR;
            this.OffIntervalMs = NumberStatic.CONSTANT_INT32_ERROR;
        }
        /// <summary>
        /// Returns null for null input. Update copies only Description and the two intervals, so Id
        /// is copied afterwards and each reference goes through its own type's static Clone.
        /// </summary>
        public static CodeCapDevice Clone(CodeCapDevice item)
        {
            if (item == null)
            {
                return null;
            }

            CodeCapDevice clone = new CodeCapDevice(item.ModuleNr);
            clone.Update(item);
            clone.Id = item.Id;
            clone.Scanner = Scanner.Clone(item.Scanner);
            clone.Valve = Valve.Clone(item.Valve);
            clone.LockDisplayLock = LockDisplayLock.Clone(item.LockDisplayLock);
            return clone;
        }
        public override bool Equals(object obj)
        {
            return this.Equals(obj as CodeCapDevice);
        }
        /// <summary>
        /// Shallow equality: Scanner, Valve and LockDisplayLock are compared through
        /// DBUtilities.DBKeyEquals instead of their own Equals, and all scalar fields are compared
        /// by value.
        /// </summary>
        public bool Equals(CodeCapDevice other)
        {
            return other != null &&
                this.Id == other.Id &&
                DBUtilities.DBKeyEquals(this.Scanner, other.Scanner) &&
                DBUtilities.DBKeyEquals(this.Valve, other.Valve) &&
                this.Description == other.Description &&
                DBUtilities.DBKeyEquals(this.LockDisplayLock, other.LockDisplayLock) &&
                this.OnIntervalMs == other.OnIntervalMs &&
                this.OffIntervalMs == other.OffIntervalMs;
        }
        /// <summary>
        /// Compares the same fields as Equals, but the three references use
        /// EqualityComparer.Default, which calls their own Equals, so differing content inside a
        /// referenced object makes the result false.
        /// </summary>
        public bool EqualsDeep(CodeCapDevice other)
        {
            return other != null &&
                this.Id == other.Id &&
                EqualityComparer<Scanner>.Default.Equals(this.Scanner, other.Scanner) &&
                EqualityComparer<Valve>.Default.Equals(this.Valve, other.Valve) &&
                this.Description == other.Description &&
                EqualityComparer<LockDisplayLock>.Default.Equals(this.LockDisplayLock, other.LockDisplayLock) &&
                this.OnIntervalMs == other.OnIntervalMs &&
                this.OffIntervalMs == other.OffIntervalMs;
        }
        /// <summary>
        /// Combines each compared field in turn by multiply-and-add, with int overflow wrapping by
        /// default; the references contribute through DBUtilities.GetHashCodeDBKey, matching the
        /// comparison Equals uses.
        /// </summary>
        public override int GetHashCode()
        {
            int hashCode = 1946896508;
            hashCode = hashCode * -1521134295 + Id.GetHashCode();
            hashCode = hashCode * -1521134295 + DBUtilities.GetHashCodeDBKey(this.Scanner);
            hashCode = hashCode * -1521134295 + DBUtilities.GetHashCodeDBKey(this.Valve);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Description);
            hashCode = hashCode * -1521134295 + DBUtilities.GetHashCodeDBKey(this.LockDisplayLock);
            hashCode = hashCode * -1521134295 + OnIntervalMs.GetHashCode();
            hashCode = hashCode * -1521134295 + OffIntervalMs.GetHashCode();
            return hashCode;
        }
        /// <summary>
        /// Copies only Description and the two intervals; Id, ModuleNr and the references stay as
        /// they are, and a null argument throws.
        /// </summary>
        internal void Update(CodeCapDevice codeCapDevices)
        {
            this.Description = codeCapDevices.Description;
            this.OnIntervalMs = codeCapDevices.OnIntervalMs;
            this.OffIntervalMs = codeCapDevices.OffIntervalMs;
        }
        internal void SetLockDisplayLock(LockDisplayLock lockDisplayLock)
        {
            this.LockDisplayLock = lockDisplayLock;
        }
        internal void SetScanner(Scanner scanner)
        {
            this.Scanner = scanner;
        }
        internal void SetValve(Valve valve)
        {
            this.Valve = valve;
        }
        #region Abstracts
        /// <summary>
        /// Prefixes the type name, so a description of "Hall A" gives "CodeCapDevice Hall A".
        /// </summary>
        internal override string GetTechnicalDescription()
        {
            return "CodeCapDevice " + this.Description;
        }
        internal override string GetTopInfo()
        {
            return this.Description;
        }
        #endregion
    }
}

using System;
using System.Collections.Generic;

namespace ObsaTra.Model.Data
{
    /// <summary>
    /// One applied update script of a database. Its key is the schema version.
    /// </summary>
    [Serializable]
    public class ChangeLog : SmartProduct, IEquatable<ChangeLog>
    {
        private int _version;

        public int Version
        {
            get => _version;
            set
            {
                _version = value;
                // The version is the row key.
                _dBKey.Key1.KeyInt32 = value;
            }
        }

        public string ScriptName { get; set; }

        public DateTime Applied { get; set; }

        public static ChangeLog Clone(ChangeLog item)
        {
            if (item == null) { return null; }
            var clone = new ChangeLog() { ModuleNr = item.ModuleNr };
            clone.Update(item);
            return clone;
        }

        public override bool Equals(object obj) => Equals(obj as ChangeLog);

        public bool Equals(ChangeLog other)
        {
            return other != null &&
                   Version == other.Version &&
                   ScriptName == other.ScriptName &&
                   Applied == other.Applied;
        }

        public override int GetHashCode()
        {
            int hashCode = 1425310219;
            hashCode = hashCode * -1521134295 + Version.GetHashCode();
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(ScriptName);
            hashCode = hashCode * -1521134295 + Applied.GetHashCode();
            return hashCode;
        }

        internal void Update(ChangeLog other)
        {
            Version = other.Version;
            ScriptName = other.ScriptName;
            Applied = other.Applied;
        }
    }
}

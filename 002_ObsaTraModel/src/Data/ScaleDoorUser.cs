/*
 * Links one user to one scale door as a database row identified by RowID, which the setter mirrors
 * into Key1 of the inherited database key. The User and ScaleDoor connections change only through
 * SetUser and SetScaleDoor and may be null. Clone makes a deep copy by cloning both connected
 * objects. Equals and GetHashCode use RowID plus the connections' database keys, while EqualsDeep
 * compares the connected objects in full.
 */
using System;
using System.Collections.Generic;

namespace ObsaTra.Model.Data
{
    [Serializable]
    public class ScaleDoorUser : SmartProduct, IEquatable<ScaleDoorUser>
    {
        private int _rowID;
        public int RowID
        {
            get { return _rowID; }
            set { _rowID = value; _dBKey.Key1.KeyInt32 = value; }
        }

        // connections
        public User? User { get; private set; }    
        public ScaleDoor? ScaleDoor { get; private set; }    

        // display
        public string DisplayUser => User != null ? User.DisplayMember : Ausgabetexte.MissingThing_i.Replace("{0}", Ausgabetexte.User);

        [Obsolete("Der parameterlose Konstruktor darf nicht verwendet werden. Nur für json")]
        public ScaleDoorUser()
        {
            ModuleNr = short.MinValue;
            RowID = int.MinValue;
        }

        public ScaleDoorUser(short moduleNr)
        {
            ModuleNr = moduleNr;
            RowID = int.MinValue;
        }

        /// <summary>
        /// Sets only RowID, so Clone copies ModuleNr separately after calling this constructor.
        /// </summary>
        public ScaleDoorUser(DBKey dBKey) 
        {
            RowID = dBKey.Key1.KeyInt32;
        }

        // clone
        public static ScaleDoorUser? Clone(ScaleDoorUser? item)
        {
            if (item == null) { return null; }
            // The copy starts from the source's key; ModuleNr is then copied and both connections
            // are assigned as clones, not shared.
            ScaleDoorUser result = new ScaleDoorUser(item.DBKey);
            result.Update(item);
            result.ModuleNr = item.ModuleNr;
            result.ScaleDoor = Data.ScaleDoor.Clone(item.ScaleDoor);
            result.User = Data.User.Clone(item.User);

            return result;
        }


        internal void Update(ScaleDoorUser ScaleDoorUsers)
        {
        }

        internal void SetUser(User? user)
        {
            User = user;
        }

        internal void SetScaleDoor(ScaleDoor? scaleDoor)
        {
            ScaleDoor = scaleDoor;
        }

        public override bool Equals(object? obj) => Equals(obj as ScaleDoorUser);

        /// <summary>
        /// Connections are compared by database key only, so two separately loaded User or
        /// ScaleDoor objects with the same key count as the same.
        /// </summary>
        public bool Equals(ScaleDoorUser? other)
        {
            return other != null &&
                   RowID == other.RowID &&
                   DBUtilities.DBKeyEquals(User, other.User) &&
                   DBUtilities.DBKeyEquals(ScaleDoor, other.ScaleDoor);
        }

        public bool EqualsDeep(ScaleDoorUser? other)
        {
            return other != null &&
                   RowID == other.RowID &&
                   EqualityComparer<User?>.Default.Equals(User, other.User) &&
                   EqualityComparer<ScaleDoor?>.Default.Equals(ScaleDoor, other.ScaleDoor);
        }

        public override int GetHashCode()
        {
            int hashCode = 1051394944;
            hashCode = hashCode * -1521134295 + RowID.GetHashCode();
            hashCode = hashCode * -1521134295 + DBUtilities.GetHashCodeDBKey(User);
            hashCode = hashCode * -1521134295 + DBUtilities.GetHashCodeDBKey(ScaleDoor);
            return hashCode;
        }

        internal override string GetTechnicalDescription()
        {
            // Example: user text U and door text D give "ScaleDoorUsers [U D]"; a missing
            // connection shows as "?".
            return $"ScaleDoorUsers [{((User != null) ? User.GetTechnicalDescription(): "?")} {((ScaleDoor != null) ? ScaleDoor.GetTechnicalDescription(): "?")}]";
        }

    }
}

/*
 * Names a lock or display of a module by type and index. It can stand alone or be built from a
 * Lock or a CanDisplay, whose reference it keeps for richer labels. Type and Index are mirrored
 * into the first two elements of the inherited database key. GetDisplayIndex turns the stored
 * index into the number shown to users, and DisplayMember, DrpDisplayMember and
 * GetShortDescription build their texts from it. Equality and hashing use only Type and Index.
 */
using ObsaTra.Model.Components;
using ObsaTra.Model.Mux;
using System;

namespace ObsaTra.Model.Data
{
    [Serializable]
    public class LockDisplayLock : SmartProduct, IEquatable<LockDisplayLock>
    {
        private LockTypeEnum _type;
        private int _index;
        private Lock actLock;
        private CanDisplay actCanDisplay;

        public LockTypeEnum Type
        {
            get { return _type; }
            set
            {
                _type = value;
                // Keeps Key1 equal to the numeric type. The constructors pass 0 as the type to the
                // base and then assign Type, which rewrites Key1.
                _dBKey.Key1.KeyInt32 = (int)value;
            }
        }

        /// <summary>
        /// Key2 follows Index in the same way.
        /// </summary>
        public int Index { get { return _index; } set { _index = value; _dBKey.Key2.KeyInt32 = value; } }

        // Wird von den entsprechenden Unternehmenstasten abgefragt
        public string DisplayMember
        {
            get
            {
                if (IsMainLock()) { return Ausgabetexte.MainLock; }
                else if (Type == LockTypeEnum.LOCK_TYPE_ONBOARD)
                {
                    return Ausgabetexte.Lock + " " + GetDisplayIndex().ToString();
                }
                else if (Type == LockTypeEnum.LOCK_TYPE_CAN_DISPLAY)
                {
                    return Ausgabetexte.Kellnerschloss + " " + GetDisplayIndex().ToString();
                }
                else if (Type == LockTypeEnum.LOCK_TYPE_RELATED_CAN_DISPLAY)
                {
                    return Ausgabetexte.Display + " " + GetDisplayIndex().ToString();
                }
                else { return "? " + GetDisplayIndex().ToString(); }
            }
        }

        // Wird für die Unternehmentasten drop downs verwendet
        public string DrpDisplayMember
        {
            get
            {
                if (IsMainLock()) { return Ausgabetexte.MainLock; }
                string nodeInfo = "";
                // Adds the CAN node description and that node's own LockDisplayLock label; this
                // needs CanNode.LockDisplayLock to be set whenever the display has a node.
                if ((this.actCanDisplay != null) && (this.actCanDisplay.CanNode != null))
                {
                    nodeInfo = "(" + this.actCanDisplay.CanNode.Description + "), " + this.actCanDisplay.CanNode.LockDisplayLock.DisplayMember;
                }
                string lockInfo = "";
                if (actLock != null) { lockInfo = actLock.DisplayMember; }
                if (Type == LockTypeEnum.LOCK_TYPE_ONBOARD)
                {
                    return Ausgabetexte.Lock + " " + GetDisplayIndex().ToString() + " " + nodeInfo + lockInfo;
                }
                else if (Type == LockTypeEnum.LOCK_TYPE_CAN_DISPLAY)
                {
                    return Ausgabetexte.Kellnerschloss + " " + GetDisplayIndex().ToString() + " " + nodeInfo + lockInfo;
                }
                else if (Type == LockTypeEnum.LOCK_TYPE_RELATED_CAN_DISPLAY)
                {
                    return Ausgabetexte.Display + " " + GetDisplayIndex().ToString() + " " + nodeInfo + lockInfo;
                }
                else { return "? " + GetDisplayIndex().ToString(); }
            }
        }

        #region Constructors

        [Obsolete("Der parameterlose Konstruktor darf nicht verwendet werden. Nur für json")]
        public LockDisplayLock() : base() { ModuleNr = -32768; }   // nut for JSON desearilization, but DO NOT USE !

        /// <summary>
        /// The base receives type 0; assigning Type afterwards puts the real type into the key.
        /// </summary>
        public LockDisplayLock(short moduleNr, LockTypeEnum type, int index) : base(moduleNr, type: 0, index: index)
        {
            ModuleNr = moduleNr;
            Index = index;
            Type = type;
            actLock = null;
            actCanDisplay = null;
        }

        public LockDisplayLock(Lock argLock) : base(argLock.ModuleNr, 0, argLock.LockIndex)
        {
            Index = argLock.LockIndex;
            ModuleNr = argLock.ModuleNr;
            Type = LockTypeEnum.LOCK_TYPE_UNKNOWN;
            this.actLock = argLock;
            this.actCanDisplay = null;
            // ONBOARD stays ONBOARD, both CAN display types become RELATED_CAN_DISPLAY, and any
            // other lock type leaves LOCK_TYPE_UNKNOWN. The source lock is kept for
            // DrpDisplayMember.
            if (argLock.Type == LockTypeEnum.LOCK_TYPE_ONBOARD) { Type = LockTypeEnum.LOCK_TYPE_ONBOARD; }
            if (argLock.Type == LockTypeEnum.LOCK_TYPE_CAN_DISPLAY) { Type = LockTypeEnum.LOCK_TYPE_RELATED_CAN_DISPLAY; }
            if (argLock.Type == LockTypeEnum.LOCK_TYPE_RELATED_CAN_DISPLAY) { Type = LockTypeEnum.LOCK_TYPE_RELATED_CAN_DISPLAY; }
        }

        /// <summary>
        /// The bus id of the display's CAN node becomes the index, so canDisplay.CanNode must not
        /// be null.
        /// </summary>
        public LockDisplayLock(CanDisplay canDisplay) : base(canDisplay.ModuleNr, 0, canDisplay.CanNode.BusId)
        {
            this.actCanDisplay = canDisplay;
            this.ModuleNr = canDisplay.ModuleNr;
            this.Index = canDisplay.CanNode.BusId;
            Type = LockTypeEnum.LOCK_TYPE_RELATED_CAN_DISPLAY;
            this.actLock = null;
        }

        #endregion

        public static LockDisplayLock Clone(LockDisplayLock item)
        {
            if (item == null) { return null; }
            // The copy shares the original's Lock and CanDisplay references rather than cloning
            // them.
            return new LockDisplayLock(item.ModuleNr, item.Type, item.Index) { actLock = item.actLock, actCanDisplay = item.actCanDisplay };
        }

        // Index: Side 1, 2, 3 (+Kuehlvs), Main
        /// <summary>
        /// wird von der UI verwendet und stimmt damit mit "S1" und "C1" überein. Der MainLock ist als 0 dargestellt.
        /// </summary>
        /// <returns></returns>
        public int GetDisplayIndex()
        {
            // The main lock shows 0 and onboard indices are shifted by one, so ONBOARD index 2
            // shows 3. Both CAN display types keep their index, and any other type gives -1.
            if (IsMainLock()) { return 0; }
            else if (this.Type == LockTypeEnum.LOCK_TYPE_ONBOARD) { return this.Index + 1; }
            else if (this.Type == LockTypeEnum.LOCK_TYPE_CAN_DISPLAY) { return this.Index; }
            else if (this.Type == LockTypeEnum.LOCK_TYPE_RELATED_CAN_DISPLAY) { return this.Index; }
            return -1;
        }

        public string GetShortDescription()
        {
            if (IsMainLock()) { return "S0"; }
            else if (this.Type == LockTypeEnum.LOCK_TYPE_ONBOARD) { return "S " + GetDisplayIndex().ToString(); }
            else if (this.Type == LockTypeEnum.LOCK_TYPE_CAN_DISPLAY) { return "C " + GetDisplayIndex().ToString(); }
            else if (this.Type == LockTypeEnum.LOCK_TYPE_RELATED_CAN_DISPLAY) { return "D " + GetDisplayIndex().ToString(); }
            // Types matched by no branch give "? -1", since GetDisplayIndex also returns -1 for
            // them.
            return "? " + GetDisplayIndex().ToString();
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as LockDisplayLock);
        }

        public bool IsMainLock()
        {
            return MuxLock.IsMainLock(this.Type, this.Index);
        }

        public bool IsLock()
        {
            if (this.Type == LockTypeEnum.LOCK_TYPE_ONBOARD) { return true; }
            return false;
        }

        public bool IsDisplayLock()
        {
            // Every type other than ONBOARD counts, including LOCK_TYPE_UNKNOWN.
            if (this.Type != LockTypeEnum.LOCK_TYPE_ONBOARD) { return true; }
            return false;
        }

        public bool Equals(LockDisplayLock other)
        {
            // The module number and the referenced Lock or CanDisplay are ignored, so entries of
            // different modules with the same type and index are equal.
            return other != null && this.Type == other.Type && this.Index == other.Index;
        }

        internal override string GetTechnicalDescription()
        {
            return "LockDisplayLock: " + DisplayMember;
        }

        public override int GetHashCode()
        {
            int hashCode = 712033842;
            // Hashes the same two fields that Equals compares.
            hashCode = hashCode * -1521134295 + _index.GetHashCode();
            hashCode = hashCode * -1521134295 + Type.GetHashCode();
            return hashCode;
        }

        public static ConstructionDependencies CrtConstructionDependencies(LockDisplayLock lockDisplayLock)
        {
            return new ConstructionDependencies(lockDisplayLock);
        }

    }
}

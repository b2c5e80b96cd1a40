/*
 * Models an empty indicator attached to a CAN address, with its database id, name, type, mode,
 * minimum amount, active state and the valve used to signal emptiness. Every constructor first
 * runs Init to set sentinel values, then sets the module number or CAN node and builds the module
 * domain state. Clone, Update and UpdatePayload copy between instances; Update leaves the database
 * id alone so a stored record can be overwritten. Equality compares related objects such as
 * CanNode and SignalingValve by their database keys. The remaining internal members give display
 * texts, sort keys and the list of changed fields that the base class and callers use.
 */
using Newtonsoft.Json;
using ObsaTra.Model.Domain;

namespace ObsaTra.Model.Data
{
    [Serializable]
    public class EmptyIndicator : SmartCanAddress, IEquatable<EmptyIndicator>
    {
        private int _id;
        /// <summary>
        /// Starts at the shared placeholder instead of null, and the setter below keeps it that
        /// way.
        /// </summary>
        private Valve _signalingValve = SysPlaceholder.NoSignalOutput;

        public int Id
        {
            get { return _id; }
            set
            {
                _id = value;
                // Mirrors the id into the first database key part, so DBKey always reflects Id.
                _dBKey.Key1.KeyInt32 = value;
            }
        }
        public int State { get; set; }
        public EmptyIndicatorType Type { get; set; }
        public EmptyIndicatorMode Mode { get; set; }
        public string Name { get; set; }
        public int MinAmountMl { get; set; }
        /// <summary>
        /// Although declared nullable, assignments through the setter never store null: a null is
        /// replaced by SysPlaceholder.NoSignalOutput.
        /// </summary>
        public Valve? SignalingValve
        {
            get { return _signalingValve; }
            private set { _signalingValve = value ?? SysPlaceholder.NoSignalOutput; }
        }

        [JsonIgnore]
        public string DisplayMember
        {
            get
            {
                // Example: BusId 2, Number 5 and an empty Name give "(2.5) " followed by the
                // generic empty-indicator text.
                string adr;
                // Subscribers show their source description; otherwise the bus address is used, or
                // "?" when no bus address is known.
                if (IsSubscriber)
                {
                    adr = "(" + GetSourceDescription() + ") ";
                }
                else if (HasBusAddress)
                {
                    adr = "(" + BusId + "." + Number + ") ";
                }
                else
                {
                    adr = "(?." + Number + ") ";
                }
                string name;
                if (string.IsNullOrEmpty(Name))
                {
                    name = Ausgabetexte.EmptyIndicator;
                }
                else
                {
                    name = Name;
                }
                return adr + name;
            }
        }

        [Obsolete("Der parameterlose Konstruktor darf nicht verwendet werden. Nur für json")]
        public EmptyIndicator() : base()
        {
            Init();
            // Init has already set ModuleNr to short.MinValue, so the domain state is created for
            // that sentinel module number.
            SetModuleDomainState(new ModuleDomainState(ModuleNr));
            GetModuleDomainState().SetUsabilityMulti();
        }

        public EmptyIndicator(short moduleNr) : base()
        {
            Init();
            ModuleNr = moduleNr;
            SetModuleDomainState(new ModuleDomainState(ModuleNr));
            GetModuleDomainState().SetUsabilityMulti();
        }

        public EmptyIndicator(short moduleNr, ModuleDomainState moduleDomainState) : base()
        {
            Init();
            ModuleNr = moduleNr;
            // The passed state is not kept; a new state is created and its values are copied in
            // with Update, so the caller's instance is not shared.
            SetModuleDomainState(new ModuleDomainState(moduleNr));
            GetModuleDomainState().Update(moduleDomainState);
        }

        public EmptyIndicator(CanNode canNode, int number) : base()
        {
            Init();
            Number = number;
            // The domain state is created from ModuleNr as Init left it, before SetCanNode runs.
            SetModuleDomainState(new ModuleDomainState(ModuleNr));
            GetModuleDomainState().SetUsabilityMulti();

            SetCanNode(canNode);
        }

        public EmptyIndicator(DBKey dBKey) : base()
        {
            Init();
            ModuleNr = dBKey.ModuleNr;
            // Goes through the Id setter, so the key part written here matches the given key.
            this.Id = dBKey.Key1.KeyInt32;
            SetModuleDomainState(new ModuleDomainState(ModuleNr));
            GetModuleDomainState().SetUsabilityMulti();
        }

        private void Init()
        {
            // Sentinel values mark fields not yet loaded; State 1 and the STANDARD enum values are
            // the defaults of a new indicator.
            this.ModuleNr = short.MinValue;
            this.Id = int.MinValue;
            this.Number = int.MinValue;
            this.State = 1;
            this.Name = "";
            this.Type = EmptyIndicatorType.STANDARD;
            this.Mode = EmptyIndicatorMode.STANDARD;
            this.MinAmountMl = 0;
        }

        #region [Hilfmethoden]
        /// <summary>
        /// Use this method if you like to copy an EmptyIndicator inclusive all detail.
        /// </summary>
        public static EmptyIndicator? Clone(EmptyIndicator? item)
        {
            if (item == null)
            {
                return null;
            }
            EmptyIndicator cloned;
            // With no CanNode the copy is built from the module number; otherwise from a cloned
            // CanNode and the same Number.
            if (item.CanNode is null)
            {
                cloned = new EmptyIndicator(item.ModuleNr);
            }
            else
            {
                cloned = new EmptyIndicator(ObsaTra.Model.Data.CanNode.Clone(item.CanNode), item.Number);
            }
            // Update copies Number, share data and payload, but not Id, which is set separately on
            // the next line.
            cloned.Update(item);
            cloned.Id = item.Id;
            // Replaces the freshly built domain state with a clone of the source's.
            cloned.SetModuleDomainState(ModuleDomainState.Clone(item.GetModuleDomainState()));
            cloned.Mode = item.Mode;
            cloned.Type = item.Type;
            cloned.MinAmountMl = item.MinAmountMl;
            // The placeholder is kept by reference so ReferenceEquals checks on the copy still
            // recognise it; a real valve is cloned.
            cloned.SignalingValve = ReferenceEquals(item.SignalingValve, SysPlaceholder.NoSignalOutput)
                ? SysPlaceholder.NoSignalOutput
                : Valve.Clone(item.SignalingValve);
            return cloned;
        }
        #endregion [Hilfmethoden]
        #region [override methoden]
        public override bool Equals(object? obj)
        {
            return Equals(obj as EmptyIndicator);
        }

        public bool Equals(EmptyIndicator? other)
        {
            // CanNode and SignalingValve are compared only by their database keys, not by content.
            return other != null &&
                   this.ModuleNr == other.ModuleNr &&
                   this.Id == other.Id &&
                   this.Name == other.Name &&
                   DBUtilities.DBKeyEquals(this.CanNode, other.CanNode) &&
                   ShareEquals(other) &&
                   this.Number == other.Number &&
                   this.State == other.State &&
                   this.Type == other.Type &&
                   this.Mode == other.Mode &&
                   this.MinAmountMl == other.MinAmountMl &&
                   DBUtilities.DBKeyEquals(this.SignalingValve, other.SignalingValve);
        }

        public bool EqualsIgnoreShare(EmptyIndicator? other)
        {
            // Same as Equals but without ShareEquals, for comparisons that must ignore the share
            // data.
            return other != null &&
                   this.ModuleNr == other.ModuleNr &&
                   this.Id == other.Id &&
                   this.Name == other.Name &&
                   DBUtilities.DBKeyEquals(this.CanNode, other.CanNode) &&
                   this.Number == other.Number &&
                   this.State == other.State &&
                   this.Type == other.Type &&
                   this.Mode == other.Mode &&
                   this.MinAmountMl == other.MinAmountMl &&
                   DBUtilities.DBKeyEquals(this.SignalingValve, other.SignalingValve);
        }

        public override int GetHashCode()
        {
            int hashCode = -1970037489;
            hashCode = hashCode * -1521134295 + ModuleNr.GetHashCode();
            hashCode = hashCode * -1521134295 + Id.GetHashCode();
            hashCode = hashCode * -1521134295 + EqualityComparer<string?>.Default.GetHashCode(this.Name);
            hashCode = hashCode * -1521134295 + DBUtilities.GetHashCodeDBKey(CanNode);
            hashCode = hashCode * -1521134295 + Number.GetHashCode();
            hashCode = hashCode * -1521134295 + this.State.GetHashCode();
            hashCode = hashCode * -1521134295 + GetShareHashCode();
            hashCode = hashCode * -1521134295 + Type.GetHashCode();
            hashCode = hashCode * -1521134295 + Mode.GetHashCode();
            hashCode = hashCode * -1521134295 + MinAmountMl.GetHashCode();
            // The valve is never null when set through the property, so the 0 fallback only
            // applies otherwise.
            hashCode = hashCode * -1521134295 + (SignalingValve?.GetHashCode() ?? 0);
            return hashCode;
        }
        #endregion [override methoden]
        #region [internale methoden]

        /// <summary>
        /// Übernehme alle Inhalte außer die für die Datenbank interne Id
        /// dadurch können alle Detail überschrieben werden.
        /// Die Id wird gebraucht um den Datensatz eindeutig in der Datenbank zu identifizieren.
        /// Mit Update() kann ein geholtes Produkt aus der Datenbank überschrieben werden.
        /// </summary>
        internal void Update(EmptyIndicator emptyIndicators)
        {
            // Number goes first, then the share data, then everything UpdatePayload copies; Id and
            // module number are untouched.
            Number = emptyIndicators.Number;
            CopyShare(emptyIndicators);
            UpdatePayload(emptyIndicators);
        }

        internal void UpdatePayload(EmptyIndicator emptyIndicators)
        {
            Name = emptyIndicators.Name;
            this.State = emptyIndicators.State;
            Mode = emptyIndicators.Mode;
            Type = emptyIndicators.Type;
            MinAmountMl = emptyIndicators.MinAmountMl;
            // Passes through the property setter, so a null source valve becomes the placeholder.
            SignalingValve = emptyIndicators.SignalingValve;
        }

        /// <summary>
        /// Returns the label of each differing field in a fixed order; equal payloads give an empty
        /// list. Example: differing Name and State give Description, then Active. The signaling
        /// valve is not compared.
        /// </summary>
        internal List<string> GetPayloadDifferences(EmptyIndicator source)
        {
            List<string> diffs = new List<string>();
            if (Name != source.Name)
            {
                diffs.Add(Ausgabetexte.Description);
            }
            if (Type != source.Type)
            {
                diffs.Add(Ausgabetexte.Typ);
            }
            if (Mode != source.Mode)
            {
                diffs.Add(Ausgabetexte.Mode);
            }
            if (MinAmountMl != source.MinAmountMl)
            {
                diffs.Add(Ausgabetexte.MinAmountMl);
            }
            if (this.State != source.State)
            {
                diffs.Add(Ausgabetexte.Active);
            }
            return diffs;
        }

        internal void SetSignalingValve(Valve valve)
        {
            SignalingValve = valve;
        }

        internal override string GetTopInfo()
        {
            return DisplayMember;
        }

        internal override string GetMiddleInfo()
        {
            return "";
        }

        internal override string GetButtonInfo()
        {
            return Name;
        }

        /// <summary>
        /// Liefert den Sortier-Key in der DB-Repräsentation (ModuleNr, BusId, Number).
        /// Ohne Bus-Adresse wird für die zweite Komponente int.MaxValue verwendet.
        /// </summary>
        internal override DBKey GetSortKey()
        {
            if (HasBusAddress)
            {
                // Example: module 1, BusId 3, Number 7 gives the key (1, 3, 7); without a bus
                // address it is (1, int.MaxValue, 7).
                return new DBKey(ModuleNr, BusId, Number);
            }
            return new DBKey(ModuleNr, int.MaxValue, Number);
        }

        internal override string GetSortKey(TaltanorButtonOrder taltanorButtonOrder)
        {
            // DESCRIPTION sorts by Name; every other order uses the text form of the database sort
            // key.
            if (taltanorButtonOrder == TaltanorButtonOrder.DESCRIPTION)
            {
                return Name;
            }
            return GetSortKey().ToString();
        }

        internal override string GetTechnicalDescription()
        {
            // Uses the same three address cases as DisplayMember, without the name.
            if (IsSubscriber)
            {
                return "EmptyIndicator Subscribe: " + GetSourceDescription();
            }
            if (HasBusAddress)
            {
                return "EmptyIndicator " + BusId + "." + Number;
            }
            return "EmptyIndicator with missing CanNode";
        }
        #endregion [internale methoden]
    }
}

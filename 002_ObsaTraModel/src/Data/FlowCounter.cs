/*
 * Models a flow counter at a CAN address: database id, name, active state, impulses per liter,
 * stop correction, low-flow threshold and a FlowCounterTemplate. Constructors set the module
 * number or CAN node and build a module domain state. ImpulsesToLiters and LitersToImpulses
 * convert between counted impulses and volume with ImpulsesPerLiter. Clone and Update copy between
 * instances, Update leaving the database id alone. Equals compares the template and CanNode by
 * database key, while EqualsDeep compares them by their own Equals. The internal members supply
 * display texts and sort keys.
 */
using Newtonsoft.Json;

namespace ObsaTra.Model.Data
{
    [Serializable]
    public class FlowCounter : SmartCanAddress, IEquatable<FlowCounter>
    {
        private int _id;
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
        public string Name { get; set; }
        public int State { get; set; }
        public int ImpulsesPerLiter { get; set; }
        public int StopCorrectionImpulses { get; set; }
        public int ThresholdLowImpPerSec { get; set; }
        /// <summary>
        /// The public field is written directly by anything that bypasses the property, so only
        /// property assignments get the null replacement below.
        /// </summary>
        public FlowCounterTemplate _FlowCounterTemplate;
        public FlowCounterTemplate FlowCounterTemplate
        {
            get { return _FlowCounterTemplate; }
            set
            {
                // A null template becomes a new empty template, so code reading the property need
                // not check for null after a property assignment.
                if (value == null)
                {
                    _FlowCounterTemplate = new FlowCounterTemplate();
                }
                else
                {
                    _FlowCounterTemplate = value;
                }
            }
        }

        [JsonIgnore]
        public string DisplayMember
        {
            get
            {
                if (this.CanNode != null)
                {
                    // A counter at bus 0 with number 0 shows just its name. Example: BusId 1,
                    // Number 3 and Name "Tap" give "(1.3) Tap".
                    if (this.BusId == 0 && this.Number == 0)
                    {
                        return this.Name;
                    }
                    return "(" + this.BusId + "." + this.Number + ") " + this.Name;
                }
                else
                {
                    // Without a CanNode the bus part becomes "?", and this text keeps a space
                    // after the opening bracket.
                    return "( ?." + this.Number + ") " + this.Name;
                }
            }
        }

        [JsonIgnore]
        public string DisplayMemberType
        {
            get
            {
                if (this.FlowCounterTemplate != null)
                {
                    return this.FlowCounterTemplate.Name;
                }
                return "";
            }
        }

        /// <summary>
        /// When this instance does not have any impulsesPerLiter then 0 is returned.
        /// </summary>
        public double ImpulsesToLiters(int impulses)
        {
            // A zero or negative rate gives 0.0 instead of dividing by zero. Example: 450 impulses
            // at 300 per liter give 1.5.
            if (ImpulsesPerLiter <= 0)
            {
                return 0.0;
            }
            return (double)impulses / (double)ImpulsesPerLiter;
        }

        public int LitersToImpulses(double liters)
        {
            // Math.Round uses round-half-to-even by default. Example: 0.5 liters at 301 per liter
            // is 150.5, which becomes 150.
            return (int)Math.Round(liters * ImpulsesPerLiter);
        }

        [Obsolete("Der parameterlose Konstruktor darf nicht verwendet werden. Nur für json")]
        public FlowCounter() : base()
        {
            this.ModuleNr = short.MinValue;
            Id = int.MinValue;
            // ModuleNr is already short.MinValue here, so the domain state is created for that
            // sentinel.
            SetModuleDomainState(new Domain.ModuleDomainState(ModuleNr));
        }

        public FlowCounter(short moduleNr, Domain.ModuleDomainState moduleDomainState) : base()
        {
            this.ModuleNr = moduleNr;
            Id = int.MinValue;
            // The passed state is copied into a new one with Update rather than kept, and no
            // usability is set here.
            SetModuleDomainState(new Domain.ModuleDomainState(ModuleNr));
            GetModuleDomainState().Update(moduleDomainState);
        }
        public FlowCounter(short moduleNr) : base()
        {
            this.ModuleNr = moduleNr;
            Id = int.MinValue;
            SetModuleDomainState(new Domain.ModuleDomainState(ModuleNr));
            GetModuleDomainState().SetUsabilitySingle();
        }

        public FlowCounter(CanNode canNode, int number) : base()
        {
            this.ModuleNr = short.MinValue;
            Id = int.MinValue;
            // Here the CAN node is set before Number, and the domain state is built afterwards
            // from the sentinel ModuleNr.
            SetCanNode(canNode);
            Number = number;
            SetModuleDomainState(new Domain.ModuleDomainState(ModuleNr));
            GetModuleDomainState().SetUsabilitySingle();
        }

        public FlowCounter(DBKey dBKey) : base()
        {
            this.ModuleNr = dBKey.ModuleNr;
            // Through the Id setter, so the key part equals the given key's; Number and CanNode
            // stay unset.
            this.Id = dBKey.Key1.KeyInt32;
            SetModuleDomainState(new Domain.ModuleDomainState(ModuleNr));
            GetModuleDomainState().SetUsabilitySingle();
        }

        public static FlowCounter? Clone(FlowCounter? item)
        {
            if (item == null)
            {
                return null;
            }
            // Starting from the source's DBKey carries over ModuleNr and Id, which Update does not
            // copy.
            FlowCounter cloned = new FlowCounter(item.DBKey);
            // CanNode and domain state are replaced with clones of the source's before the
            // remaining values are copied.
            cloned.SetCanNode(ObsaTra.Model.Data.CanNode.Clone(item.CanNode));
            cloned.SetModuleDomainState(Domain.ModuleDomainState.Clone(item.GetModuleDomainState()));
            cloned.Number = item.Number;
            cloned.FlowCounterTemplate = ObsaTra.Model.Data.FlowCounterTemplate.Clone(item.FlowCounterTemplate);
            cloned.Update(item);
            return cloned;
        }

        #region [override methoden]
        public override bool Equals(object? obj)
        {
            return Equals(obj as FlowCounter);
        }

        public bool Equals(FlowCounter? other)
        {
            // FlowCounterTemplate and CanNode count as equal when their database keys match, even
            // if their content differs.
            return other != null &&
                   ModuleNr == other.ModuleNr &&
                   Id == other.Id &&
                   Name == other.Name &&
                   DBUtilities.DBKeyEquals(this.FlowCounterTemplate, other.FlowCounterTemplate) &&
                   DBUtilities.DBKeyEquals(this.CanNode, other.CanNode) &&
                   Number == other.Number &&
                   this.State == other.State &&
                   ImpulsesPerLiter == other.ImpulsesPerLiter &&
                   StopCorrectionImpulses == other.StopCorrectionImpulses &&
                   ThresholdLowImpPerSec == other.ThresholdLowImpPerSec;
        }

        /// <summary>
        /// Equals vergleicht bei den Foreignkeys nur die DB-Schlüssel.
        /// EqualsDeep vergleicht die Instanzen der Foreignkeys.
        /// </summary>
        public bool EqualsDeep(FlowCounter? other)
        {
            return other != null &&
                   ModuleNr == other.ModuleNr &&
                   Id == other.Id &&
                   Name == other.Name &&
                   EqualityComparer<FlowCounterTemplate?>.Default.Equals(this.FlowCounterTemplate, other.FlowCounterTemplate) &&
                   EqualityComparer<CanNode?>.Default.Equals(this.CanNode, other.CanNode) &&
                   Number == other.Number &&
                   this.State == other.State &&
                   ImpulsesPerLiter == other.ImpulsesPerLiter &&
                   StopCorrectionImpulses == other.StopCorrectionImpulses &&
                   ThresholdLowImpPerSec == other.ThresholdLowImpPerSec;
        }

        public override int GetHashCode()
        {
            int hashCode = 1117235840;
            hashCode = hashCode * -1521134295 + ModuleNr.GetHashCode();
            hashCode = hashCode * -1521134295 + Id.GetHashCode();
            hashCode = hashCode * -1521134295 + EqualityComparer<string?>.Default.GetHashCode(this.Name);
            // Related objects enter the hash only by database key, matching Equals; EqualsDeep has
            // no separate hash.
            hashCode = hashCode * -1521134295 + DBUtilities.GetHashCodeDBKey(this.FlowCounterTemplate);
            hashCode = hashCode * -1521134295 + DBUtilities.GetHashCodeDBKey(CanNode);
            hashCode = hashCode * -1521134295 + Number.GetHashCode();
            hashCode = hashCode * -1521134295 + State.GetHashCode();
            hashCode = hashCode * -1521134295 + ImpulsesPerLiter.GetHashCode();
            hashCode = hashCode * -1521134295 + StopCorrectionImpulses.GetHashCode();
            hashCode = hashCode * -1521134295 + ThresholdLowImpPerSec.GetHashCode();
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
        internal void Update(FlowCounter flowCounter)
        {
            // Copies every value except Id and ModuleNr, so a record loaded from the database can
            // be overwritten while keeping its identity.
            Number = flowCounter.Number;
            Name = flowCounter.Name;
            this.State = flowCounter.State;
            ImpulsesPerLiter = flowCounter.ImpulsesPerLiter;
            StopCorrectionImpulses = flowCounter.StopCorrectionImpulses;
            ThresholdLowImpPerSec = flowCounter.ThresholdLowImpPerSec;
            // A null source template is replaced by a new empty one, like the property setter
            // does.
            this.FlowCounterTemplate = flowCounter.FlowCounterTemplate ?? new FlowCounterTemplate();
        }

        internal override string GetTechnicalDescription()
        {
            if (this.CanNode != null)
            {
                return "FlowCounter " + this.BusId + "." + Number;
            }
            return "FlowCounter with missing CanNode";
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
            // The button shows the template's name, or an empty string when no template is set.
            return DisplayMemberType;
        }

        internal override string GetSortKey(TaltanorButtonOrder taltanorButtonOrder)
        {
            if (taltanorButtonOrder == TaltanorButtonOrder.DESCRIPTION)
            {
                // DESCRIPTION sorts by Name; every other order sorts by the text of
                // ThresholdLowImpPerSec.
                return this.Name;
            }
            return ThresholdLowImpPerSec.ToString();
        }

        /// <summary>
        /// Liefert den Sortier-Key in der DB-Repräsentation (ModuleNr, BusId, Number).
        /// Ist der FlowCounter keinem CAN-Knoten zugeordnet, wird int.MaxValue
        /// verwendet, damit er am Ende der Liste steht.
        /// </summary>
        internal override DBKey GetSortKey()
        {
            if (this.CanNode != null)
            {
                // Example: module 1, BusId 2, Number 4 gives (1, 2, 4); without CanNode it is (1,
                // int.MaxValue, 4).
                return new DBKey(this.ModuleNr, this.BusId, this.Number);
            }
            return new DBKey(this.ModuleNr, int.MaxValue, this.Number);
        }

        /// <summary>
        /// Liefert die Adresse fuer Anzeige.
        /// CanNode wird angezeigt falls vorhanden,
        /// sonst wird ein Platzhalter dafuer gesetzt.
        /// </summary>
        public string GetAdresse()
        {
            if (this.CanNode != null)
            {
                // Example: BusId 2 and Number 4 give "2.4"; without CanNode it is "?.4".
                return this.BusId + "." + this.Number;
            }
            return "?." + this.Number;
        }
        #endregion [internale methoden]
    }
}

/*
 * Holds the configuration of one failure input on a bus node: severity, text, display ids, repeat
 * interval, delay, lock mode, signaling valve and a disabled flag. SignalingValve is never null,
 * because its setter and the field's initial value fall back to SysPlaceholder.NoSignalOutput.
 * Clone clones the bus node, the domain state and the valve, but keeps the placeholder itself. It
 * copies Number and share data separately, then calls Update without the bus node. Equality and
 * hashing include the share data from the base class. GetPayloadDifferences lists a label for each
 * changed setting. The description, button text and sort key depend on whether the input is a
 * subscriber or has a bus address.
 */
using System;
using System.Collections.Generic;
using ObsaTra.Model.Domain;

namespace ObsaTra.Model.Data
{
    [Serializable]
    public class
        CanFailureInputs : SmartCanAddress, IEquatable<CanFailureInputs>
    {
        private int _id;
        /// <summary>
        /// Initialized to the placeholder so that even the JSON constructor path starts with a
        /// non-null valve.
        /// </summary>
        private Valve _signalingValve = SysPlaceholder.NoSignalOutput;

        /// <summary>
        /// The setter also writes the id into the first element of the inherited database key.
        /// </summary>
        public int Id { get { return _id; } set { _id = value; _dBKey.Key1.KeyInt32 = value; } }

        public ServertyEnum Severity { get; set; } 
        public string Text { get; set; }
        public string DisplayIds { get; set; }

        /// <summary>
        /// DisplayIds is the stored string form; these two methods convert it to and from a
        /// DisplayIdSet.
        /// </summary>
        public DisplayIdSet GetDisplayIdSet() => DisplayIdSet.Parse(DisplayIds);

        public void SetDisplayIdSet(DisplayIdSet displayIdSet)
        {
            DisplayIds = displayIdSet.Encode();
        }

        public int RepeatIntervalSeconds { get; set; } 
        public int DelaySeconds { get; set; } 
        public LockWhenActiveEnum LockWhenActive { get; set; } 

        public Valve SignalingValve
        {
            get => _signalingValve;
            // A null value is replaced by the placeholder, so readers never see null.
            private set => _signalingValve = value ?? SysPlaceholder.NoSignalOutput;
        }

        public bool Disabled { get; set; } 

        [System.Obsolete("Der parameterlose Konstruktor darf nicht verwendet werden. Nur für json")]
        public CanFailureInputs() 
        {
            SignalingValve = SysPlaceholder.NoSignalOutput;
        }

        /// <summary>
        /// DisplayIds is left null here, while the bus-node constructor sets it to "0".
        /// </summary>
        public CanFailureInputs(short moduleNr)
        {
            this.ModuleNr = moduleNr;
            this.Id = Int32.MinValue;
            this.Text = Ausgabetexte.CanFailureInput;
            SignalingValve = SysPlaceholder.NoSignalOutput;
            this.SetModuleDomainState(new ModuleDomainState(this.ModuleNr));
            this.GetModuleDomainState().SetUsabilityMulti();
        }
        public CanFailureInputs(short moduleNr, int id)
        {
            this.ModuleNr = moduleNr;
            this.Id = id;
            this.Text = Ausgabetexte.CanFailureInput;
            SignalingValve = SysPlaceholder.NoSignalOutput;
            this.SetModuleDomainState(new ModuleDomainState(this.ModuleNr));
            this.GetModuleDomainState().SetUsabilityMulti();
        }

        /// <summary>
        /// Gives a new input its starting values: severity INFO, display ids "0", repeat every 300
        /// seconds, no delay, NO_BAN, no signal output, enabled.
        /// </summary>
        public CanFailureInputs(CanNode canNode, int number)
        {
            this.Id = Int32.MinValue;
            this.SetCanNode(canNode);
            this.Number = number;
            this.Severity = ServertyEnum.INFO;
            this.Text = Ausgabetexte.CanFailureInput;
            this.DisplayIds = "0";
            this.RepeatIntervalSeconds = 300;
            this.DelaySeconds = 0;
            this.LockWhenActive = LockWhenActiveEnum.NO_BAN;
            SignalingValve = SysPlaceholder.NoSignalOutput;
            this.Disabled = false;
            this.SetModuleDomainState(new ModuleDomainState(this.ModuleNr));
            this.GetModuleDomainState().SetUsabilityMulti();
        }



        public static CanFailureInputs Clone(CanFailureInputs item)
        {
            if (item is null) return null;
            CanFailureInputs result = new CanFailureInputs(item.ModuleNr, item.Id);
            if (item.CanNode != null)
            {
                result.SetCanNode(ObsaTra.Model.Data.CanNode.Clone(item.CanNode));
            }
            result.SetModuleDomainState(ObsaTra.Model.Domain.ModuleDomainState.Clone(item.GetModuleDomainState()));
            // The placeholder is kept by reference so the clone still matches ReferenceEquals
            // checks for "no output"; a real valve is cloned.
            result.SignalingValve =
                ReferenceEquals(item.SignalingValve, SysPlaceholder.NoSignalOutput) ? 
                    SysPlaceholder.NoSignalOutput :
                    Valve.Clone(item.SignalingValve);
            // Update without incCanNode keeps the bus node cloned above; number and share data are
            // copied on their own.
            result.Number = item.Number;
            result.CopyShare(item);
            result.Update(item, false);
            return result;
        }



  

        public override bool Equals(object obj)
        {
            return Equals(obj as CanFailureInputs);
        }

        public bool Equals(CanFailureInputs other)
        {
            // Share data is compared through ShareEquals from the base class, and the valve
            // through its database key.
            return other != null &&
                Id == other.Id &&
                DBUtilities.DBKeyEquals(CanNode, other.CanNode) &&
                Number == other.Number &&
                Severity == other.Severity &&
                ShareEquals(other) &&
                EqualityComparer<string>.Default.Equals(Text, other.Text) &&
                EqualityComparer<string>.Default.Equals(DisplayIds, other.DisplayIds) &&
                RepeatIntervalSeconds == other.RepeatIntervalSeconds &&
                DelaySeconds == other.DelaySeconds &&
                LockWhenActive == other.LockWhenActive &&
                DBUtilities.DBKeyEquals(SignalingValve, other.SignalingValve) &&
                Disabled == other.Disabled
                ;

        }

        /// <summary>
        /// Covers the same fields as Equals in the same order, with the share data from
        /// GetShareHashCode; unchecked lets the arithmetic wrap on overflow.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                int hashCode = -1944382260 * -1521134295 + Id.GetHashCode();
                hashCode = hashCode * -1521134295 + DBUtilities.GetHashCodeDBKey(this.CanNode);
                hashCode = hashCode * -1521134295 + Number.GetHashCode();
                hashCode = hashCode * -1521134295 + Severity.GetHashCode();
                hashCode = hashCode * -1521134295 + GetShareHashCode();
                hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Text);
                hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(DisplayIds);
                hashCode = hashCode * -1521134295 + RepeatIntervalSeconds.GetHashCode();
                hashCode = hashCode * -1521134295 + DelaySeconds.GetHashCode();
                hashCode = hashCode * -1521134295 + LockWhenActive.GetHashCode();
                hashCode = hashCode * -1521134295 + (SignalingValve?.GetHashCode() ?? 0);
                hashCode = hashCode * -1521134295 + Disabled.GetHashCode();
                return hashCode;
            }
        }


        /// <summary>
        /// With incCanNode true, the bus node, Number and share data are also taken from the
        /// source. The settings are always copied, and the signaling valve is shared, not cloned.
        /// Id and ModuleNr are never copied.
        /// </summary>
        internal void Update(CanFailureInputs canFailureInput, bool incCanNode)
        {
            if (incCanNode)
            {
                this.CopyCanNode(canFailureInput);
                this.Number = canFailureInput.Number;
                this.CopyShare(canFailureInput);
            }
            Severity = canFailureInput.Severity;
            Text = canFailureInput.Text;
            DisplayIds = canFailureInput.DisplayIds;
            RepeatIntervalSeconds = canFailureInput.RepeatIntervalSeconds;
            DelaySeconds = canFailureInput.DelaySeconds;
            LockWhenActive = canFailureInput.LockWhenActive;
            SignalingValve = canFailureInput.SignalingValve;
            Disabled = canFailureInput.Disabled;
        }
        /// <summary>
        /// Returns one label per differing setting, in a fixed order, and an empty list when all
        /// match. Example: if only DelaySeconds and Disabled differ, the list is Delay then
        /// Disabled. SignalingValve, bus node, Number and share data are not checked.
        /// </summary>
        internal List<string> GetPayloadDifferences(CanFailureInputs source)
        {
            List<string> dif = new List<string>();

            if (Text != source.Text)
            {
                dif.Add(Ausgabetexte.Description);
            }

            if (Severity != source.Severity)
            {
                dif.Add(Ausgabetexte.Severity);
            }

            if (DisplayIds != source.DisplayIds)
            {
                // A DisplayIds difference is reported under the EmptyMessageDisplays label.
                dif.Add(Ausgabetexte.EmptyMessageDisplays);
            }
            
            if (RepeatIntervalSeconds != source.RepeatIntervalSeconds)
            {
                dif.Add(Ausgabetexte.Repeat);
            }
            
            if (DelaySeconds != source.DelaySeconds)
            {
                dif.Add(Ausgabetexte.Delay);
            }

            if (LockWhenActive != source.LockWhenActive)
            {
                dif.Add(Ausgabetexte.LockWhenActive);
            }

            if (Disabled != source.Disabled)
            {
                dif.Add(Ausgabetexte.Disabled);
            }

            return dif;
        }

        internal void SetSignalingValve(Valve valve)
        {
            this.SignalingValve = valve;
        }




        internal override string GetTechnicalDescription()
        {
            // The subscriber case is checked first, so it wins even when a bus address is also
            // present.
            if (IsSubscriber)
            {
                return "CanFailureInput Subscripe: " + this.GetSourceDescription();
            }
            else if (HasBusAddress)
            {
                return "CanFailureInput " + BusId.ToString() + "." + Number.ToString();
            }

            return "CanFailureInput with missing CanNode";

        }

        internal override string GetTopInfo()
        {
            if (this.HasBusAddress)
            {
                return this.Text;
            }
            else
            {
                return "no Name";
            }
        }

        /// <summary>
        /// Example: bus id 12, number 3, node description "Hall" gives "(12 F 3) Hall", with the
        /// Disabled label appended in parentheses when disabled.
        /// </summary>
        internal override string GetButtonInfo()
        {
            if (this.HasBusAddress)
            {
                var txt = "(" + BusId.ToString() + " F " + Number.ToString() + ") " + this.CanNode?.Description;
                return Disabled ? txt + " (" + Ausgabetexte.Disabled + ")" : txt;
            }

            return ("? " + Ausgabetexte.Number + " " + Number.ToString());
        }


        /// <summary>
        /// Sorts by bus id and then input number. Without a bus address an unset DBKey is returned.
        /// </summary>
        internal override DBKey GetSortKey()
        {
            DBKey tmp = new DBKey();
            if (HasBusAddress)
            {
                tmp.SetKey1(new KeyElement(BusId));
                tmp.SetKey2(new KeyElement(Number));
            }

            return tmp;
        }
    }
}

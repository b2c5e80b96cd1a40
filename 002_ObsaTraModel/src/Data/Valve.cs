/*
 * Models a valve reachable at a CAN bus address, stored under an Id that the Id setter mirrors
 * into Key1 of the DB key. Every constructor sets ModuleNr, an Id, the double.MinValue marker for
 * an unset MixRatio and the lever and reverse defaults, then gives the valve its own
 * ModuleDomainState. Assigning Type afterwards sets that state's usability through SetDomainState.
 * Update copies the non-key settings from another valve, and Clone combines the (moduleNr, id)
 * constructor, Update and clones of the node, state and reverse object. Equals and GetHashCode
 * treat an unset MixRatio as 0, and GetDomainDuplicateDifferences lists the settings on which two
 * valves disagree.
 */
using Newtonsoft.Json;
using ObsaTra.Model.Components;
using ObsaTra.Model.Domain;
using ObsaTra.Model.Mux;
using System;
using System.Collections.Generic;

namespace ObsaTra.Model.Data
{
    [Serializable()]
    public class Valve : SmartCanAddress, IEquatable<Valve>
    {
        #region Felder

        private int _id;
        /// <summary>
        /// Backing field for Type, so the setter can refresh the domain usability right after
        /// storing the new value.
        /// </summary>
        private ValveTypeEnum _type;
        
        #endregion Felder
        
        #region Eigenschaften
        /// <summary>
        /// Wert für ein inaktives AutomaticReverse: -1.
        /// </summary>
        internal const int AutomaticReverseOff = -1;

        /// <summary>
        /// Die Id des Ventils. Muss in der DB eindeutig sein.
        /// Als Setter auf jeden fall verwenden, denn ansonsten wird der DBKey nicht gesetzt.
        /// </summary>
        public int Id
        {
            get { return _id; }
            // Every constructor assigns Id through this setter, which keeps Key1 in line with it.
            set { _id = value; _dBKey.Key1.KeyInt32 = value; }
        }

        /// <summary>
        /// Der Typ des Ventils
        /// </summary>
        public ValveTypeEnum Type
        {
            get { return _type; }

            // The value is stored first because SetDomainState switches on the Type property. It
            // writes to the object GetModuleDomainState returns, which is why each constructor
            // installs a state before Type can be assigned.
            set { _type = value; SetDomainState(); }
        }

        /// <summary>
        /// Die Bezeichnung des Ventils
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Die Pumpdauer für einen Liter Flüssigkeit in ms
        /// </summary>
        public int FlowTimePerLiterMs { get; set; }

        /// <summary>
        /// These four values feed no calculation here, but Equals, GetHashCode and Update treat
        /// them like the other settings.
        /// </summary>
        public int FlowTimePerLiterMsAt25_Obsolte { get; set; }
        public int FlowTimePerLiterMsAt50_Obsolte { get; set; }
        public int FlowTimePerLiterMsAt75__Obsolte { get; set; }
        public int FlowTimePerLiterMsAt100__Obsolte { get; set; }

        /// <summary>
        /// Die Standardleistung in Prozent. 0 - 100.
        /// </summary>
        public int DefaultPowerPercent { get; set; }


        /// <summary>
        /// Das Refreshintervall in Sekunden.
        /// </summary>
        public int RefreshIntervalSeconds { get; set; }

        /// <summary>
        /// Öffnungszeit des Ventils in ms.
        /// </summary>
        public int OpenTimeMs { get; set; }

        /// <summary>
        /// Der Modus des Ventils.
        /// </summary>
        public int Mode { get; set; }

        /// <summary>
        /// Timeout in Sekunden.
        /// </summary>
        public int TimeoutSeconds { get; set; }

        /// <summary>
        /// Die Minimalleistung der Pumpe beim Pumpen in Prozent. 0 - 100.
        /// </summary>
        public int PumpMinPowerPercent { get; set; }

        /// <summary>
        /// Ein anderes Ventil, mit dem dieses Ventil mixt.
        /// </summary>
        public Valve MixPartner { get; set; }

        /// <summary>
        /// Der Anteil am Mixvolumen.
        /// </summary>
        public double MixRatio { get; set; }

        /// <summary>
        /// Starts at AutomaticReverseOff (-1) through SetDefaultValues.
        /// </summary>
        public int LeverToKeyNum { get; set; }

        /// <summary>
        /// Das AutomaticReverse des Ventils.
        /// </summary>
        public CanNodeObject AutomaticReverse { get; set; }

        /// <summary>
        /// Die Gruppe, die die App verwenden soll.
        /// </summary>
        public int _TapLayoutValveGroup { get; set; }

        #endregion Eigenschaften

        #region Ausgaben

        [JsonIgnore]
        public string DisplayMember
        {
            get
            {
                // Builds "(bus.number) name", e.g. BusId 10, Number 31 and Name "Pumpe" give
                // "(10.31) Pumpe". Without a CanNode the bus shows as "?", and an unset Number
                // (int.MinValue) shows as "_". When Name equals the NotAssigned or NotSet text,
                // only the name is returned.
                string uiBus = string.Empty;
                if (Ausgabetexte.NotAssigned.Equals(Name) == false && Ausgabetexte.NotSet.Equals(Name) == false)
                {
                    uiBus = "(";

                    if (CanNode != null)
                    {
                        uiBus += BusId.ToString();
                    }
                    else
                    {
                        uiBus += "?";
                    }
                    if (Number == int.MinValue)
                    {
                        uiBus += "._) ";
                    }
                    else
                    {
                        uiBus = uiBus + "." + Number.ToString() + ") ";
                    }
                }
                return uiBus + Name;
            }
        }

        [JsonIgnore]
        public string DisplayMemberType 
        {
            get
            {
                // Text for the type from Util.EnumTranslate; GetButtonInfo returns this as well.
                return Util.EnumTranslate(Type);
            }
        }

        #endregion Ausgaben
        
        #region Konstruktoren

        [Obsolete("Der parameterlose Konstruktor darf nicht verwendet werden. Nur für json")]
        public Valve() : base()
        {
            // Used for JSON: the domain state is installed here, before the serializer assigns
            // properties, so setting Type during deserialization updates this valve's own state.
            // Unlike the other constructors, this one does not set usability to single.
            ModuleNr = short.MinValue;
            Id = int.MinValue;
            MixRatio = double.MinValue;

            SetDefaultValues();
            SetModuleDomainState(new ModuleDomainState(ModuleNr));
        }

        /// <summary>
        /// Default-Konstruktor für ein Valve.
        /// </summary>
        /// <param name="moduleNr">ModuleNr</param>
        public Valve(short moduleNr) : base()
        {
            ModuleNr = moduleNr;
            Id = int.MinValue;
            MixRatio = double.MinValue;

            SetDefaultValues();
            SetModuleDomainState(new ModuleDomainState(ModuleNr));
            // Starts with single usability; a later Type assignment can change it through
            // SetDomainState.
            GetModuleDomainState().SetUsabilitySingle();
        }

        /// <summary>
        /// Konstruktor für eine Valve, die schon deklariert wurde/ wird.
        /// </summary>
        /// <param name="moduleNr">ModuleNr</param>
        /// <param name="moduleDomainState">ModuleDomainState</param>
        public Valve(short moduleNr, ModuleDomainState moduleDomainState) : base()
        {
            ModuleNr = moduleNr;
            Id = int.MinValue;
            MixRatio = double.MinValue;

            SetDefaultValues();
            // A fresh state is created and then given the passed state's values via Update, so the
            // valve does not keep the caller's object.
            SetModuleDomainState(new ModuleDomainState(ModuleNr));
            GetModuleDomainState().Update(moduleDomainState);
        }

        /// <summary>
        /// Konstruktor für eine Valve, die über Datenbank gefunden wurde
        /// </summary>
        /// <param name="moduleNr">ModuleNr</param>
        /// <param name="id">Id</param>
        public Valve(short moduleNr, int id) : base()
        {
            ModuleNr = moduleNr;
            // Id goes through the setter so Key1 matches the stored record.
            Id = id;
            MixRatio = double.MinValue;

            SetDefaultValues();
            SetModuleDomainState(new ModuleDomainState(ModuleNr));
            GetModuleDomainState().SetUsabilitySingle();
        }

        /// <summary>
        /// Konstruktor für ein Valve an einem CanNode.
        /// </summary>
        /// <param name="canNode">CanNode</param>
        /// <param name="number">Nr des Ventils am Bus</param>
        public Valve(CanNode canNode, int number) : base()
        {
            // canNode is dereferenced here, so it must not be null; the ModuleNr is taken from the
            // node.
            ModuleNr = canNode.ModuleNr;
            Id = int.MinValue;
            MixRatio = double.MinValue;

            SetDefaultValues();
            // The node is set before Number, which together give the valve its full bus address.
            SetCanNode(canNode);
            Number = number;
            SetModuleDomainState(new ModuleDomainState(ModuleNr));
            GetModuleDomainState().SetUsabilitySingle();
        }

        public Valve(DBKey dBKey) :base()
        {
            // Module and Id come from the key's ModuleNr and Key1, the same slot the Id setter
            // writes.
            ModuleNr = dBKey.ModuleNr;
            Id = dBKey.Key1.KeyInt32;
            MixRatio = double.MinValue;

            SetDefaultValues();
            SetModuleDomainState(new ModuleDomainState(ModuleNr));
            GetModuleDomainState().SetUsabilitySingle();
        }

        private void SetDefaultValues()
        {
            // LeverToKeyNum reuses the -1 off value; AutomaticReverse starts absent, so
            // IsAutomaticReverseActive returns false.
            LeverToKeyNum = AutomaticReverseOff;
            AutomaticReverse = null;
        }

        /// <summary>
        /// Erzeugt eine Kopie des übergebenen Valves.
        /// </summary>
        /// <param name="item">Valve</param>
        /// <returns>null: wenn item null ist</returns>
        public static Valve Clone(Valve item)
        {
            if (item == null)
                return null;

            // Id and ModuleNr go through the constructor because Update never copies keys. Update
            // also sets Type, which sets usability on the fresh state; two steps later that state
            // is replaced by a clone of the source's state, so the source's usability is what
            // remains.
            Valve clone = new Valve(item.ModuleNr, item.Id);
            clone.Update(item);
            // CanNode is cloned rather than shared, whereas MixPartner, copied by Update, remains
            // the same object as the source's.
            clone.SetCanNode(CanNode.Clone(item.CanNode));
            clone.SetModuleDomainState(ModuleDomainState.Clone(item.GetModuleDomainState()));
            // Needed because Update only fills in an existing AutomaticReverse, and the new valve
            // starts without one.
            clone.AutomaticReverse = CanNodeObject.Clone(item.AutomaticReverse);

            return clone;
        }

        private void SetDomainState()
        {
            // STOP, CALL, POWER_LOCKED and CODE_CAP select SetUsabilitySingle; PUMP, MIX, VENTING,
            // WATER_FLUSHING, SWITCHING and AUXILIARY_PUMP select SetUsabilityMulti; any other
            // type, including enum members added later, falls to SetUsabilityAdmin.
            switch (Type)
            {
                case ValveTypeEnum.STOP:
                case ValveTypeEnum.CALL:
                case ValveTypeEnum.POWER_LOCKED:
                case ValveTypeEnum.CODE_CAP:
                    GetModuleDomainState().SetUsabilitySingle();
                    break;
                case ValveTypeEnum.PUMP:
                case ValveTypeEnum.MIX:
                case ValveTypeEnum.VENTING:
                case ValveTypeEnum.WATER_FLUSHING:
                    GetModuleDomainState().SetUsabilityMulti();
                    break;
                case ValveTypeEnum.SWITCHING:
                case ValveTypeEnum.AUXILIARY_PUMP:
                    GetModuleDomainState().SetUsabilityMulti();
                    break;
                default:
                    GetModuleDomainState().SetUsabilityAdmin();
                    break;
            }
        }
        #endregion Konstruktoren

        #region Methoden

        public override bool Equals(object obj)
        {
            var valve = obj as Valve;
            return Equals(valve);
        }

        /// <summary>
        /// Vergleicht valve mit diesem Valve anhand der Eigenschaften.
        /// </summary>
        /// <param name="other">valve</param>
        /// <returns>ob gleich</returns>
        public bool Equals(Valve other)
        {
            // Keys and settings are compared first, with CanNode and MixPartner compared through
            // DBUtilities.DBKeyEquals rather than Valve.Equals. _TapLayoutValveGroup is not part
            // of the comparison.
            if (other == null 
                || ModuleNr != other.ModuleNr
                || Id != other.Id
                || DBUtilities.DBKeyEquals(CanNode, other.CanNode) == false
                || Number != other.Number
                || Name != other.Name
                || Type != other.Type
                || FlowTimePerLiterMs != other.FlowTimePerLiterMs
                || FlowTimePerLiterMsAt25_Obsolte != other.FlowTimePerLiterMsAt25_Obsolte
                || FlowTimePerLiterMsAt50_Obsolte != other.FlowTimePerLiterMsAt50_Obsolte
                || FlowTimePerLiterMsAt75__Obsolte != other.FlowTimePerLiterMsAt75__Obsolte
                || FlowTimePerLiterMsAt100__Obsolte != other.FlowTimePerLiterMsAt100__Obsolte
                || DefaultPowerPercent != other.DefaultPowerPercent
                || RefreshIntervalSeconds != other.RefreshIntervalSeconds
                || OpenTimeMs != other.OpenTimeMs
                || Mode != other.Mode
                || TimeoutSeconds != other.TimeoutSeconds
                || PumpMinPowerPercent != other.PumpMinPowerPercent
                || LeverToKeyNum != other.LeverToKeyNum
                || EqualityComparer<CanNodeObject>.Default.Equals(AutomaticReverse, other.AutomaticReverse) == false
                || DBUtilities.DBKeyEquals(MixPartner, other.MixPartner) == false
                )
            {
                return false;
            }

            // MixRatio is compared last, with the unset marker read as 0, so a valve holding
            // double.MinValue equals one holding 0.0.
            return MixRatioOrZero(MixRatio) == MixRatioOrZero(other.MixRatio);
        }

        /// <summary>
        /// Liefert den MixRatio.
        /// </summary>
        /// <param name="mixRatio">MixRatio</param>
        /// <returns>nicht double.MinValue: mixRatio. double.MinValue: wird 0 zurückgeliefert.</returns>
        private static double MixRatioOrZero(double mixRatio)
        {
            // double.MinValue is the marker every constructor assigns; any other value, negatives
            // included, passes through unchanged.
            if (mixRatio != double.MinValue)
                return mixRatio;
            else
                return 0;
        }

        public override int GetHashCode()
        {
            var hashCode = 2089923474;
            // ModuleNr is compared in Equals but not hashed; every hashed value is compared there,
            // so equal valves get equal hashes.
            hashCode = hashCode * -1521134295 + Id.GetHashCode();
            hashCode = hashCode * -1521134295 + DBUtilities.GetHashCodeDBKey(CanNode);
            hashCode = hashCode * -1521134295 + Number.GetHashCode();
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Name);
            hashCode = hashCode * -1521134295 + Type.GetHashCode();
            hashCode = hashCode * -1521134295 + FlowTimePerLiterMs.GetHashCode();
            hashCode = hashCode * -1521134295 + FlowTimePerLiterMsAt25_Obsolte.GetHashCode();
            hashCode = hashCode * -1521134295 + FlowTimePerLiterMsAt50_Obsolte.GetHashCode();
            hashCode = hashCode * -1521134295 + FlowTimePerLiterMsAt75__Obsolte.GetHashCode();
            hashCode = hashCode * -1521134295 + FlowTimePerLiterMsAt100__Obsolte.GetHashCode();
            hashCode = hashCode * -1521134295 + DefaultPowerPercent.GetHashCode();
            hashCode = hashCode * -1521134295 + RefreshIntervalSeconds.GetHashCode();
            hashCode = hashCode * -1521134295 + OpenTimeMs.GetHashCode();
            hashCode = hashCode * -1521134295 + Mode.GetHashCode();
            hashCode = hashCode * -1521134295 + TimeoutSeconds.GetHashCode();
            hashCode = hashCode * -1521134295 + PumpMinPowerPercent.GetHashCode();
            hashCode = hashCode * -1521134295 + DBUtilities.GetHashCodeDBKey(MixPartner);
            // Same zero mapping as Equals, so an unset ratio and 0 hash alike.
            hashCode = hashCode * -1521134295 + MixRatioOrZero(MixRatio).GetHashCode();
            hashCode = hashCode * -1521134295 + LeverToKeyNum.GetHashCode();
            hashCode = hashCode * -1521134295 + EqualityComparer<CanNodeObject>.Default.GetHashCode(AutomaticReverse);
            return hashCode;
        }

        /// <summary>
        /// Updatet dieses Valve auf die übergebenen, darf aber keine Fremdschlüssel bzw. eigenen Schlüssel updaten.
        /// </summary>
        /// <param name="valve">Valve, das die neuen Daten enthält</param>
        internal void Update(Valve valve)
        {
            // Id, ModuleNr and CanNode are not touched, so the valve keeps its key and bus node;
            // Number, however, is copied.
            Number = valve.Number;
            Name = valve.Name;
            // Assigning Type runs SetDomainState, so usability follows the source's type.
            Type = valve.Type;
            FlowTimePerLiterMs = valve.FlowTimePerLiterMs;
            FlowTimePerLiterMsAt25_Obsolte = valve.FlowTimePerLiterMsAt25_Obsolte;
            FlowTimePerLiterMsAt50_Obsolte = valve.FlowTimePerLiterMsAt50_Obsolte;
            FlowTimePerLiterMsAt75__Obsolte = valve.FlowTimePerLiterMsAt75__Obsolte;
            FlowTimePerLiterMsAt100__Obsolte = valve.FlowTimePerLiterMsAt100__Obsolte;
            DefaultPowerPercent = valve.DefaultPowerPercent;
            RefreshIntervalSeconds = valve.RefreshIntervalSeconds;
            OpenTimeMs = valve.OpenTimeMs;
            Mode = valve.Mode;
            TimeoutSeconds = valve.TimeoutSeconds;
            PumpMinPowerPercent = valve.PumpMinPowerPercent;
            // MixPartner is copied as a reference, not cloned.
            MixPartner = valve.MixPartner;
            MixRatio = valve.MixRatio;
            LeverToKeyNum = valve.LeverToKeyNum;
            // AutomaticReverse is only updated when both valves have one, by copying Value and
            // SubIndex. If either has none, the source's value is not taken over, as
            // ValveCtl.UpdateAutomaticRevert leaves the stored object alone for a valve without one.
            if (AutomaticReverse != null && valve.AutomaticReverse != null)
            {
                AutomaticReverse.Value = valve.AutomaticReverse.Value;
                AutomaticReverse.SubIndex = valve.AutomaticReverse.SubIndex;
            }
            _TapLayoutValveGroup = valve._TapLayoutValveGroup;
        }

        /// <summary>
        /// Ermittelt, welche Eigenschaften dem Inhalt nach ungleich sind.
        /// </summary>
        /// <param name="duplicate">Valve, über den die Prüfung läuft</param>
        /// <returns>Liste mit den abweichenden Feldern; leer wenn alle Eigenschaften gleich sind</returns>
        internal List<string> GetDomainDuplicateDifferences(Valve duplicate)
        {
            // Collects one Ausgabetexte label per differing setting. Id, ModuleNr, bus node,
            // Number and Mode are not examined, so two valves at different addresses can still
            // match.
            List<string> match = new List<string> { };

            void Check(bool equal, string field)
            {
                if (equal == false)
                {
                    match.Add(field);
                }
            }

            Check(Name == duplicate.Name, Ausgabetexte.Description);
            Check(Type == duplicate.Type, Ausgabetexte.ValveType);
            Check(FlowTimePerLiterMs == duplicate.FlowTimePerLiterMs, Ausgabetexte.TimeLiter);
            // The label depends on whether MuxValve.IsPump counts this valve as a pump.
            Check(DefaultPowerPercent == duplicate.DefaultPowerPercent, MuxValve.IsPump(this) ? Ausgabetexte.DefaultPumpPerformance : Ausgabetexte.PowerPercentHold);
            Check(RefreshIntervalSeconds == duplicate.RefreshIntervalSeconds, Ausgabetexte.Refreshintervall);
            Check(OpenTimeMs == duplicate.OpenTimeMs, Ausgabetexte.PowerOpen);
            Check(TimeoutSeconds == duplicate.TimeoutSeconds, Ausgabetexte.Timeout);
            Check(PumpMinPowerPercent == duplicate.PumpMinPowerPercent, Ausgabetexte.MinPumpPerformance);
            // Partners are compared by bus address, not by object identity or Id.
            Check(SameMixPartnerAddress(MixPartner, duplicate.MixPartner), Ausgabetexte.MixPartner);
            Check(MixRatioOrZero(MixRatio) == MixRatioOrZero(duplicate.MixRatio), Ausgabetexte.MixRatio);
            Check(LeverToKeyNum == duplicate.LeverToKeyNum, Ausgabetexte.LeverToKeyNum);
            // Uses the effective value, so an absent AutomaticReverse and one with Value -1 both
            // count as -1 and do not differ.
            Check(GetEffectiveAutomaticReverse() == duplicate.GetEffectiveAutomaticReverse(), Ausgabetexte.AutomaticReverse);
            
            return match;
        }

        /// <summary>
        /// Vergleicht die Busadresse zweier Mixpartner. Null vs. nicht-null gilt als ungleich.
        /// </summary>
        private static bool SameMixPartnerAddress(Valve mixPartner, Valve other)
        {
            // Both absent counts as equal, only one absent as different.
            if (mixPartner == null || other == null)
            {
                return mixPartner == null && other == null;
            }

            // Without a node there is no BusId to compare, so the result is unequal even when both
            // partners lack a node.
            if (mixPartner.CanNode == null || other.CanNode == null)
            {
                return false;
            }

            return mixPartner.BusId == other.BusId && mixPartner.Number == other.Number;
        }

        internal override string GetTechnicalDescription()
        {
            // Gives e.g. "Valve (Module 2) (10.31) Pumpe".
            return "Valve (Module " + ModuleNr.ToString() + ") " + DisplayMember;
        }
        
        /// <summary>
        /// Setzt für das mehrkanalige Mixen den Mixpartner dieses Valves.
        /// </summary>
        /// <param name="mixPartner">mixpartner, mit dem das Aktuelle (this) verbunden ist.</param>
        internal void SetMixPartner(Valve mixPartner)
        {
            MixPartner = mixPartner;
        }
        
        internal bool IsAutomaticReverseActive()
        {
            // Active only with an object whose Value is not -1.
            return AutomaticReverse != null && AutomaticReverse.Value != AutomaticReverseOff;
        }
        
        private int GetEffectiveAutomaticReverse()
        {
            if (IsAutomaticReverseActive() == false) return AutomaticReverseOff;
            return AutomaticReverse.Value;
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
            return DisplayMemberType;
        }

        internal string GetBusInfo()
        {
            if (CanNode != null)
            {
                // Same text as GetAdresse, e.g. "10.31", or "?.31" without a node.
                return BusId.ToString() + "." + Number.ToString();
            }
            else
            {
                return "?." + Number.ToString();
            }
        }

        internal override DBKey GetSortKey()
        {
            if (CanNode != null)
            {
                // Sort order is module, then bus, then number.
                return new DBKey(ModuleNr, BusId, Number);
            }
            else
            {
                // Without a node, int.MaxValue takes the bus position; it is the largest int, so
                // in ascending order these valves follow those on any bus.
                return new DBKey(ModuleNr, int.MaxValue, Number);
            }
        }

        /// <summary>
        /// Liefert die Adresse: Bus.Nummer, Z.B.: 10.31
        /// </summary>
        /// <returns>Adresse</returns>
        public string GetAdresse()
        {
            if (CanNode != null)
            {
                return BusId.ToString() + "." + Number.ToString();
            }
            else
            {
                return "?." + Number.ToString();
            }
        }

        /// <summary>
        /// Erzeugt die ConstructionDependencies für das übergebene Valve.
        /// </summary>
        /// <param name="cloneValve">Valve</param>
        /// <returns>ConstructionDependencies</returns>
        public static ConstructionDependencies CrtConstructionDependencies(Valve cloneValve)
        {
            // Wraps the ConstructionDependencies constructor for the given valve.
            return new ConstructionDependencies(cloneValve);
        }
        #endregion Methoden
    }
}

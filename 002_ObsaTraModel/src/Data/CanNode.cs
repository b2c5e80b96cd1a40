using System;
using System.Collections.Generic;
using System.ComponentModel;
using Newtonsoft.Json;
using ObsaTra.Model;
using ObsaTra.Model.Domain;

namespace ObsaTra.Model.Data
{
    /// <summary>
    /// CanNode entspricht einem Device im CanOpen-Protokoll. Die ID ist im CANopen spezifiziert, die BusId im CanOpen-Geflecht der Besonderheiten von obsaTra.
    /// Der CanNode kann ein Display sein, ein Mainmodule, oder ein Board.
    /// </summary>
    [Serializable()]
    public class CanNode : SmartProduct, IEquatable<CanNode>
    {
        /// <summary>
        /// Hardwaresensoren sollen bereits im CanNode interpretiert werden.
        /// </summary>
        [NonSerialized]
        public CanNodeStateInfo CanNodeStateInfo;

        //----------------------------Primary Datas                  
        private short _module;
        /// <summary>
        /// Id is mirrored into the first database key part on every set, so the property and the
        /// key never drift apart.
        /// </summary>
        private int _id;
        private int _type;
        private LongHexNodeCode _ProductCode;
        private LongHexNodeCode _SerialNumber;
        private LongHexNodeCode _RevisionNumber;
        private long _state0;
        private long _state1;

        /// <summary>
        /// Zu diesem CanNode gibt es einen Modul Nr. Die Module Nr soll eindeutig das gesamte OEM identifizieren. 
        /// Daher liegt die Sortierung ganz oben. Dann kommt für jedes OEM die ModulNr nocheinmal vor.
        /// </summary>
        public short ModuleNr
        {
            get
            {
                return _module;
            }
            set
            {
                _module = value;
                // ModuleNr is written to three places (own field, database key, base class); all
                // three must change together or the key and the base class disagree.
                _dBKey.ModuleNr = value;
                base.ModuleNr = value;
            }
        }

        /// <summary>
        /// ID des CanNodes im CanOpen-Netzwerk. Die Ids können automatisch vergeben werden. Eine Id wird für immer an ein Bauteil vergeben bzw stellt das gleiche interne Device dar.
        /// ID ist eindeutig in einem CanOpen-Netzwerk, darf aber identisch sein im Netzwerk einer anderen ModulNr.
        /// </summary>
        public int Id { get => _id; set { _id = value; _dBKey.Key1.KeyInt32 = value; } }

        /// <summary>
        /// Der Type enthält die Besonderheiten des Moduls, ob es ein Mainmodul, Display oder Board ist. Wichtig auch, ob es sich um ein RCD Modul handelt, oder ein getrenntes Lock.
        /// </summary>
        public CanNodeTypeEnum Type
        {
            get { return (CanNodeTypeEnum)_type; }
            set
            {
                // SetDomainState runs first and then the state info learns the type. Both need
                // CanNodeStateInfo to exist, which every constructor creates before anything else.
                _type = (int)value;
                SetDomainState();
                this.CanNodeStateInfo.SetState(value);
            }
        }

        /// <summary>
        /// Die Can BusId identifiziert das Device eindeutig innerhalb des OEMs. BusId ist daher von der ModuleNr nocheinmal abhängig.
        /// </summary>
        public int BusId { get; set; }

        /// <summary>
        /// Im Fehlerfall können CAN-Nodes ausgetausch werden. Revisionsnummer wird, wie der Name schon verrät, hochgezählt. 
        /// Die Product Code identifiziert ein Hardware-Device eindeutig.
        /// Serial Number ist das Kennzeichen, eine Hardware Device Individuell. Ein typischerweise hochzählendes Kennzeichen.
        /// </summary>
        public LongHexNodeCode ProductCode
        {
            get
            {
                return _ProductCode;
            }
            set
            {
                // Only the numeric value is copied into the existing code object; the passed
                // object is never stored. The field must already exist, which the constructors
                // that call DefaultInit ensure.
                SetProductCode(value.LongValue);
            }
        }

        /// <summary>
        /// Im Fehlerfall können CAN-Nodes ausgetausch werden. Revisionsnummer wird, wie der Name schon verrät, hochgezählt. 
        /// Die Product Code identifiziert ein Hardware-Device eindeutig.
        /// Serial Number ist das Kennzeichen, eine Hardware Device Individuell. Ein typischerweise hochzählendes Kennzeichen.
        /// </summary>
        public LongHexNodeCode SerialNumber
        {
            get
            {
                return _SerialNumber;
            }
            set
            {
                SetSerialNumber(value.LongValue);
            }
        }

        /// <summary>
        /// Im Fehlerfall können CAN-Nodes ausgetausch werden. Revisionsnummer wird, wie der Name schon verrät, hochgezählt. 
        /// Die Product Code identifiziert ein Hardware-Device eindeutig.
        /// Serial Number ist das Kennzeichen, eine Hardware Device Individuell. Ein typischerweise hochzählendes Kennzeichen.
        /// </summary>
        public LongHexNodeCode RevisionNumber
        {
            get
            {
                return _RevisionNumber;
            }
            set
            {
                SetRevisionNumber(value.LongValue);
            }
        }

        /// <summary>
        /// Ein HR-Kürzel. Reicht an der HMI meist von OEM1 bis OEM12
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Kodiert Änderungen des CanNodes. Nur der CanNode von der Hardware gemessen gültig.
        /// </summary>
        public long State0
        {
            get => _state0; set
            {
                _state0 = value;
                // Decoding State0 rebuilds the sensor arrays. This includes Valve_Sensor, whose
                // channels 8 to 11 are reset to true, so State1 has to be applied after State0.
                this.CanNodeStateInfo.SetState0(value);
            }
        }

        /// <summary>
        /// Kodiert Änderungen des CanNodes. Nur der CanNode von der Hardware gemessen gültig.
        /// Pendant von gutem Ventil, Beispielsweise Abschlusswiderstand als Fehler.
        /// </summary>
        public long State1
        {
            get => _state1; set
            {
                if (_state1 != 0 && value == 0)
                {
                    _state1 = value;
                }

                _state1 = value;
                // Decoding State1 writes into Valve_Sensor, which only exists after a State0
                // decode.
                this.CanNodeStateInfo.SetState1(value);
            }
        }

        /// <summary>
        /// Beispielsweise ein Can Node der voll beschaltet ist, vier Ventile, und einem Display hat etwas mehr Overhead. Läuft mit 100ms. Einfache Display Module mit 250ms.
        /// Reduziert auf kleinere Boards erhöht das nochmals die Geschwindigkeit.
        /// </summary>
        public int UpdateIntervalMs { get; set; }

        /// <summary>
        /// Darf der Filter geleert werden bzw ist Automatische Reinigung erlaubt?
        /// </summary>
        public bool AutoCleaning { get; set; }

        /// <summary>
        /// Kann der Abschlusswiderstand des Can NODEs verwendet werden. Wahrscheinlich nur Boardabhängig
        /// </summary>
        public bool CanManualTerminated { get; set; }

        /// <summary>
        /// Das Schloss muss auf der Hardware mit einem id eingestellt werden. Registriert sich beim Can-Master. Wird direkt in die Tabelle geschrieben.
        /// </summary>
        public LockDisplayLock LockDisplayLock { get; set; }

        public bool DoNotTouch { get; set; }

        public bool NodeInactive { get; set; }

        /// <summary>
        /// Dan Display soll nur nach den Ordnungsmerkmalen Label oder BusId angezeigt werden.
        /// </summary>
        [JsonIgnore]
        public string DisplayMember
        {
            get
            {
                // The main module shows a fixed text. Every other node shows "(BusId)
                // Description", for example BusId 3 with Description "OEM3" gives "(3) OEM3".
                if (IsMainModule())
                {
                    return Ausgabetexte.Mainmodule;
                }
                return "(" + BusId.ToString() + ") " + Description;
            }
        }

        /// <summary>
        /// Der Type soll nicht in Rotwellsch, sondern übersetzt.
        /// </summary>
        [JsonIgnore]
        public string DisplayMemberType
        {
            get => Util.EnumTranslate(Type);
        }

        /// <summary>
        /// Brauche ich nicht, da ja direkt in die Datenbank geschrieben wird. Das Format ist direkt mit der Datenbank verdahten.
        /// Siehe auch <see cref="DBKey"/>
        /// </summary>
        [Obsolete("Der parameterlose Konstruktor darf nicht verwendet werden. Nur für json")]
        public CanNode() : base()
        {
            // Ids, codes, lock and domain state stay unset here; the JSON reader has to fill them.
            this.CanNodeStateInfo = new CanNodeStateInfo();
        }

        /// <summary>
        /// Besondere wichtig für die Datenbank. Erst wenn es eine ModuleNr gibt, besteht Aussicht darauf, dass 1 Key ausreicht.
        /// </summary>
        /// <param name="modulNr"></param>
        public CanNode(short modulNr) : base()
        {
            // The state info is created first because the Type and State setters call into it.
            this.CanNodeStateInfo = new CanNodeStateInfo();
            ModuleNr = modulNr;
            // int.MinValue marks "no id"; IsMainModule depends on this value.
            Id = int.MinValue;

            // DefaultInit runs after ModuleNr is set so that the lock and the domain state get the
            // module number.
            DefaultInit(modulNr);
        }

        /// <summary>
        /// Besondere wichtig für die Datenbank. Erst wenn es eine ModuleNr gibt, besteht Aussicht darauf, dass 1 Key ausreicht.
        /// </summary>
        /// <param name="modulNr"></param>
        public CanNode(short modulNr, int id) : base()
        {
            this.CanNodeStateInfo = new CanNodeStateInfo();
            ModuleNr = modulNr;
            Id = id;

            DefaultInit(modulNr);
        }

        /// <summary>
        /// Besondere wichtig für die Datenbank. Erst wenn es eine ModuleNr gibt, besteht Aussicht darauf, dass 1 Key ausreicht.
        /// </summary>
        /// <param name="modulNr"></param>
        public CanNode(short modulNr, DBKey dBKey) : base()
        {
            this.CanNodeStateInfo = new CanNodeStateInfo();
            ModuleNr = modulNr;
            Id = dBKey.Key1.KeyInt32;

            DefaultInit(modulNr);
        }

        /// <summary>
        /// Die Version des Produktes. Die Version der Knoten soll gegen das Gewünschte Geflecht verglichen werden.
        /// </summary>
        /// <returns></returns>
        internal int GetVersion()
        {
            try
            {
                // The version is the first four characters of the formatted revision, read as a
                // decimal number. For example 0x00120005 gives "0012.0005", then "0012", then 12.
                // Hex letters in those four characters make the conversion fail.
                return Convert.ToInt32(this.RevisionNumber.ToString().Substring(0, 4));
            }
            catch (Exception)
            {
                LogWriter.Instance.Log(MessageType.WARNING, "Aus CanNode " + GetTechnicalDescription() + " konnte aus der Revesionsnummer die Version nicht ermittelt werden:" + this.RevisionNumber?.ToString());
            }

            // 0 stands for "version unknown".
            return 0;
        }

        private void DefaultInit(short moduleNr)
        {
            this.LockDisplayLock = new LockDisplayLock(moduleNr, LockTypeEnum.LOCK_TYPE_ONBOARD, 0);
            this.ModuleDomainState = new ModuleDomainState(moduleNr);
            _ProductCode = new LongHexNodeCode(0);
            _SerialNumber = new LongHexNodeCode(0);
            _RevisionNumber = new LongHexNodeCode(0);
            // 250 ms is the interval described for simple display modules.
            UpdateIntervalMs = 250;
            // State0 comes before State1 because the State0 decode creates the arrays the State1
            // decode writes into.
            State0 = 0;
            State1 = 0;
        }

        [NonSerialized]
        private ModuleDomainState ModuleDomainState;

        public static CanNode Clone(CanNode item)
        {
            if (item == null)
            {
                return null;
            }
            // This constructor runs DefaultInit, so the clone gets its own code objects instead of
            // sharing item's.
            var clone = new CanNode(item.ModuleNr, item.Id)
            {
                LockDisplayLock = LockDisplayLock.Clone(item.LockDisplayLock),
                CanNodeStateInfo = new CanNodeStateInfo(item.State0, item.State1),
            };
            // true: the clone also takes over DoNotTouch, which a plain Update leaves alone.
            clone.Update(item, true);
            clone._ProductCode.SetValue(item.ProductCode.LongValue);
            clone._SerialNumber.SetValue(item.SerialNumber.LongValue);
            clone._RevisionNumber.SetValue(item.RevisionNumber.LongValue);
            return clone;
        }

        private void SetDomainState()
        {
            if (GetModuleDomainState() == null)
            {
                // ModuleDomainState is not serialized, so after deserialization it is null; a
                // placeholder with module -1 is created here.
                SetModuleDomainState(new ModuleDomainState(-1));
            }
            // Only display modules get single usability; every other type gets multi usability.
            if (Type != CanNodeTypeEnum.DISPLAY_MODULE)
            {
                GetModuleDomainState().SetUsabilityMulti();
            }
            else
            {
                GetModuleDomainState().SetUsabilitySingle();
            }
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as CanNode);
        }

        public bool IsDisplay()
        {
            return Type == CanNodeTypeEnum.DISPLAY_MODULE;
        }

        public bool IsMainModule()
        {
            // A main module has BusId 0 and no Id (int.MinValue). BusId 0 with any other Id is
            // logged as a serious error and treated as not being a main module.
            var mainmodule = this.BusId == 0;
            if (mainmodule && this.Id != int.MinValue)
            {
                LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, "Invalid Modul: BusId=0 with id not NULL is invalid!", this);
                return false;
            }
            return mainmodule;
        }

        /// <summary>
        /// Ein Modul besteht aus einer Basisplatine. Der Typ enthält die Ventile des Moduls.
        /// </summary>
        /// <returns></returns>
        public bool IsCircuitBoard()
        {
            // Anything that is neither main module nor display counts as a circuit board,
            // including an invalid node with BusId 0.
            return !this.IsMainModule() && !this.IsDisplay();
        }

        internal void SetProductCode(long productCode)
        {
            this._ProductCode.SetValue(productCode);
        }

        internal void SetSerialNumber(long serialNumber)
        {
            this._SerialNumber.SetValue(serialNumber);
        }

        internal void SetRevisionNumber(long revisionNumber)
        {
            this._RevisionNumber.SetValue(revisionNumber);
        }

        public bool Equals(CanNode other)
        {
            // Equality covers the persisted fields, but not CanNodeStateInfo or the domain state;
            // the lock is compared by database key only.
            return other != null &&
                   this.Id == other.Id &&
                   this.ModuleNr == other.ModuleNr &&
                   this.BusId == other.BusId &&
                   this.ProductCode.Equals(other.ProductCode) &&
                   this.SerialNumber.Equals(other.SerialNumber) &&
                   this.RevisionNumber.Equals(other.RevisionNumber) &&
                   this.Description == other.Description &&
                   this.Type == other.Type &&
                   this.State0 == other.State0 &&
                   this.State1 == other.State1 &&
                   this.UpdateIntervalMs == other.UpdateIntervalMs &&
                   this.AutoCleaning == other.AutoCleaning &&
                   DBUtilities.DBKeyEquals(LockDisplayLock, other.LockDisplayLock) &&
                   this.CanManualTerminated == other.CanManualTerminated &&
                   this.DoNotTouch == other.DoNotTouch &&
                   this.NodeInactive == other.NodeInactive;
        }

        public override int GetHashCode()
        {
            int hashCode = 580868510;
            hashCode = hashCode * -1521134295 + Id.GetHashCode();
            hashCode = hashCode * -1521134295 + ModuleNr.GetHashCode();
            hashCode = hashCode * -1521134295 + BusId.GetHashCode();
            hashCode = hashCode * -1521134295 + ProductCode.GetHashCode();
            hashCode = hashCode * -1521134295 + SerialNumber.GetHashCode();
            hashCode = hashCode * -1521134295 + RevisionNumber.GetHashCode();
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Description);
            hashCode = hashCode * -1521134295 + Type.GetHashCode();
            hashCode = hashCode * -1521134295 + State0.GetHashCode();
            hashCode = hashCode * -1521134295 + State1.GetHashCode();
            hashCode = hashCode * -1521134295 + UpdateIntervalMs.GetHashCode();
            hashCode = hashCode * -1521134295 + AutoCleaning.GetHashCode();
            hashCode = hashCode * -1521134295 + EqualityComparer<LockDisplayLock>.Default.GetHashCode(LockDisplayLock);
            hashCode = hashCode * -1521134295 + CanManualTerminated.GetHashCode();
            hashCode = hashCode * -1521134295 + DoNotTouch.GetHashCode();
            hashCode = hashCode * -1521134295 + NodeInactive.GetHashCode();
            return hashCode;
        }
        internal void Update(CanNode canNode)
        {
            this.Update(canNode, false);
        }

        /// <summary>
        /// Auf Wunsch wird auch DoNotTouch übernommen.
        /// </summary>
        /// <param name="canNode"></param>
        /// <param name="updateDoNotTouch"></param>
        internal void Update(CanNode canNode, bool updateDoNotTouch)
        {
            // Id and ModuleNr are not copied, so the key identity of this node is kept. DoNotTouch
            // is copied only on request.
            this.BusId = canNode.BusId;
            this._ProductCode.SetValue(canNode.ProductCode.LongValue);
            this._SerialNumber.SetValue(canNode.SerialNumber.LongValue);
            this._RevisionNumber.SetValue(canNode.RevisionNumber.LongValue);
            this.Description = canNode.Description;
            // Type is set before the state words, so the state info knows the type when they are
            // decoded.
            this.Type = canNode.Type;
            this.State0 = canNode.State0;
            this.State1 = canNode.State1;
            this.UpdateIntervalMs = canNode.UpdateIntervalMs;
            this.AutoCleaning = canNode.AutoCleaning;
            this.CanManualTerminated = canNode.CanManualTerminated;
            this.CanNodeStateInfo.SetState0(State0);
            this.CanNodeStateInfo.SetState1(State1);
            if (updateDoNotTouch)
            {
                this.DoNotTouch = canNode.DoNotTouch;
            }

            this.NodeInactive = canNode.NodeInactive;
        }

        internal void SetSw2Dip1On()
        {
            CanNodeStateInfo.Bit45 = true;
            // The flag is changed in decoded form and then encoded back into State1, so the word
            // and the flags agree.
            this.State1 = CanNodeStateInfo.GetState1();
        }

        internal void InitNewNodeState()
        {
            this.State0 = 0;
            if (this.IsDisplay())
            {
                // Displays start with a preset State1 instead of zero.
                this.State1 = CanNodeStateInfo.DisplayInitialState1;
            }
            else
            {
                this.State1 = 0;
            }
        }

        internal void SetPlannedTermination(bool terminated)
        {
            this.CanNodeStateInfo.AbschlusswiderstandBit40 = terminated;
            // A planned termination also clears the distrust flag before the word is encoded
            // again.
            this.CanNodeStateInfo.CanNotTrustBit40 = false;
            this.State1 = CanNodeStateInfo.GetState1();
        }

        internal override string GetTechnicalDescription()
        {
            return "CanNode " + BusId.ToString();
        }

        /// <summary>
        /// Das Display `DisplayMember` hat beides, links und rechts, in sich.
        /// </summary>
        /// <returns></returns>
        internal override string GetTopInfo()
        {
            if (IsDisplay())
            {
                // A display shows its DisplayMember in the middle column. Other nodes show it in
                // the top column and their type in the third column.
                return "";
            }
            else
            {
                return DisplayMember;
            }
        }

        /// <summary>
        /// Gibt die benötigten Informationen, die für die mittlere Spalte in der DBGrid gebraucht wird.
        /// </summary>
        /// <returns></returns>
        internal override string GetMiddleInfo()
        {
            if (IsDisplay())
            {
                return DisplayMember;
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// Gibt die Information, die für die dritte Spalte in der DBGrid gebraucht wird.
        /// </summary>
        /// <returns></returns>
        internal override string GetButtonInfo()
        {
            if (IsDisplay())
            {
                return "";
            }
            else
            {
                return DisplayMemberType;
            }
        }

        internal override DBKey GetSortKey()
        {
            // Nodes sort by ModuleNr first, then BusId.
            return new DBKey(this.ModuleNr, this.BusId);
        }

        internal void SetModuleDomainState(ModuleDomainState moduleDomainState)
        {
            this.ModuleDomainState = moduleDomainState;
        }

        internal ModuleDomainState GetModuleDomainState()
        {
            return this.ModuleDomainState;
        }

        internal string LockText()
        {
            if (IsMainModule())
            {
                return "S 0";
            }

            if (LockDisplayLock == null)
            {
                return BusId.ToString() + " S No Lock?";
            }
            // An Id of int.MaxValue is shown with the fixed RCD product text instead of a lock
            // index.
            if (this.Id == int.MaxValue)
            {
                return Ausgabetexte.RCDProduct;
            }                
            // For example, BusId 4 with display index 2 gives "4 2".
            return this.BusId.ToString() + " " + this.LockDisplayLock.GetDisplayIndex().ToString();
        }

        internal string DisplayText()
        {
            if (IsMainModule())
            {
                return Ausgabetexte.Mainmodule;
            }
            if (this.Id == int.MaxValue)
            {
                return Ausgabetexte.RCDProduct;
            }
            return DisplayMember;
        }
    }
}

/*
 * Defines serializable data records derived from SmartProduct: serial interface settings, key and
 * station records for side-up stations, CAN bus addresses with share modes, and tap keys bound to
 * Key objects. Several classes copy their integer id into the inherited _dBKey through a property
 * setter, so the database key follows every id assignment, including those made in constructors.
 * Each record class has a Clone that builds a new instance with its identity and then calls Update
 * to copy the remaining settings. SmartCanAddress tracks whether an address is local, published or
 * subscribed, and takes its bus id either from its own CanNode or from a stored subscribed bus id.
 * SmartBusAddressEqualityComparer compares addresses by that bus id and their number.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Tracing;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Xml.Serialization;

namespace ObsaTra.Model.Data
{
	/// <summary>
	/// Holds one serial line: interface type, port in its stored database form, and the baud, bits,
	/// parity and stop parameters.
	/// </summary>
	[Serializable]
    public class SerialInterface : SmartProduct, IEquatable<SerialInterface>
    {
        private int _rowID;
        /// <summary>
        /// Setting RowID also writes the value into the inherited _dBKey.Key1, so every constructor
        /// that assigns RowID keeps the database key in step; assigning _rowID directly would leave
        /// the two apart.
        /// </summary>
        public int RowID
        {
            get { return _rowID; }
            set
            {
                _rowID = value;
                _dBKey.Key1.KeyInt32 = value;
            }
        }
        public InterfaceBaseTypeEnum InterfaceBaseType { get; set; }
        public int Port { get; set; }
        public int Baud { get; set; }
        public int Bits { get; set; }
        public string Parity { get; set; }
        public int Stop { get; set; }
        /// <summary>
        /// JsonIgnore keeps this derived value, and DisplayMember below, out of JSON output; the
        /// serial test itself is done by Mux.MuxScanner.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public bool IsSerial => Mux.MuxScanner.IsSerial(InterfaceBaseType);
        [Newtonsoft.Json.JsonIgnore]
        public string DisplayMember
        {
            get
            {
                // Onboard ports show the raw stored Port, e.g. Port 3 gives "COM 3"; every other
                // type goes through the port enum mapping below.
                if(InterfaceBaseType == InterfaceBaseTypeEnum.SERIAL_ONBOARD)
                {
                    return "COM " + Port;
                }

                SerialInterfacePortEnum portEnum = GetSerialInterfacePortEnum();
                // DEVICE_AP_64 is tested before TAP_DISPLAY_2 because both are ">=" range checks. Values
                // at or above DEVICE_AP_64 would otherwise also match the display branch.
                if(portEnum >= SerialInterfacePortEnum.DEVICE_AP_64)
                {
                    return Util.EnumTranslate(portEnum);
                }
                if(portEnum >= SerialInterfacePortEnum.TAP_DISPLAY_2)
                {
                    return Ausgabetexte.Zapfdisplay + " " + Port;
                }

                // Reached when the mapped port enum lies below TAP_DISPLAY_2; the text names the
                // type and the stored port.
                return Ausgabetexte.Error + " SerialInterface " + InterfaceBaseType.ToString() + "/" + Port;
            }
        }

        /// <summary>
        /// The Obsolete text limits this constructor to JSON use; it marks the instance with
        /// ModuleNrNotInitialized and the CONSTANT_INT32_ERROR row id.
        /// </summary>
        [Obsolete("Der parameterlose Konstruktor darf nicht verwendet werden. Nur für json")]
        public SerialInterface()
		{
            ModuleNr = ModuleNrNotInitialized;
			RowID = NumberStatic.CONSTANT_INT32_ERROR;
		}
		/// <summary>
		/// Without a row id the instance carries CONSTANT_INT32_ERROR as RowID, which the RowID
		/// setter also writes into the database key.
		/// </summary>
		public SerialInterface(short moduleNr)
		{
            ModuleNr = moduleNr;
            RowID = NumberStatic.CONSTANT_INT32_ERROR;
        }
		public SerialInterface(short moduleNr, int rowId)
        {
            ModuleNr = moduleNr;
            RowID = rowId;
        }

        /// <summary>
        /// Identity (ModuleNr, RowID and, through RowID, the database key) comes from the
        /// constructor, the six settings from Update. DeleteMeFlag, which Equals compares, is
        /// copied by neither. Returns null for null input.
        /// </summary>
        public static SerialInterface Clone(SerialInterface item)
        {
            if (item == null) return null;

            SerialInterface itemClone = new SerialInterface(item.ModuleNr, item.RowID);
            itemClone.Update(item);
            return itemClone;
        }

        /// <summary>
        /// Builds an instance without a row id, with the port converted by SetTypeAndPort, 9600
        /// baud, 8 bits, parity "N" and 1 stop bit; GetDescription renders these as "9600-N-8-1".
        /// </summary>
        public static SerialInterface CreateDefault(short moduleNr, InterfaceBaseTypeEnum type, int port)
        {
            SerialInterface serialInterface = new SerialInterface(moduleNr);
            serialInterface.SetTypeAndPort(type, port);
            serialInterface.Baud = 9600;
            serialInterface.Parity = "N";
            serialInterface.Bits = 8;
            serialInterface.Stop = 1;
            return serialInterface;
        }

        /// <summary>
        /// Matches records by ModuleNr, type and stored Port alone, so two entries for the same
        /// port match even when their RowID or line parameters differ.
        /// </summary>
        internal bool IsSameRow(SerialInterface other)
        {
            if (other == null) return false;
            if (ModuleNr != other.ModuleNr) return false;
            if (InterfaceBaseType != other.InterfaceBaseType) return false;
            if (Port != other.Port) return false;
            return true;
        }

        /// <summary>
        /// Copies type, port and line parameters but leaves ModuleNr, RowID and DeleteMeFlag
        /// untouched, so the target keeps its own identity. A null argument throws
        /// NullReferenceException.
        /// </summary>
        internal void Update(SerialInterface serialInterfaces)
		{
            InterfaceBaseType = serialInterfaces.InterfaceBaseType;
            Port = serialInterfaces.Port;
            Baud = serialInterfaces.Baud;
            Bits = serialInterfaces.Bits;
            Parity = serialInterfaces.Parity;
            Stop = serialInterfaces.Stop;
        }

        /// <summary>
        /// Port is stored as returned by Mux.MuxInterface.ToDbPort, not as passed in;
        /// GetSerialInterfacePortEnum hands the stored value with the type back to ToPortEnum.
        /// </summary>
        internal void SetTypeAndPort(InterfaceBaseTypeEnum type, int port)
        {
            InterfaceBaseType = type;
            Port = Mux.MuxInterface.ToDbPort(port);
        }

        /// <returns>Original Port zurück</returns>
        public SerialInterfacePortEnum GetSerialInterfacePortEnum()
        {
            return ObsaTra.Model.Mux.MuxInterface.ToPortEnum(this.InterfaceBaseType, this.Port);
        }

        public override bool Equals(object obj)
		{
            return Equals(obj as SerialInterface);
        }

		#region Ausgabe
        /// <summary>
        /// Casts the stored Port straight to SerialInterfacePortEnum, without the ToPortEnum
        /// mapping that DisplayMember uses. The line parameters follow in the order
        /// baud-parity-bits-stop.
        /// </summary>
        public string GetDescription()
        {
            return Util.EnumTranslate(InterfaceBaseType) + " " + Util.EnumTranslate((SerialInterfacePortEnum)Port) + "  " + Baud.ToString() + "-" + Parity + "-" + Bits.ToString() + "-" + Stop.ToString();
        }
		#endregion

		#region Equals
		/// <summary>
		/// Value equality over the settings plus DeleteMeFlag; ModuleNr and RowID are not compared,
		/// so one configuration held in different rows or modules compares equal.
		/// </summary>
		public bool Equals(SerialInterface other)
        {
            if (other == null) return false;
            if (InterfaceBaseType != other.InterfaceBaseType) return false;
            if (Port != other.Port) return false;
            if (Baud != other.Baud) return false;
            if (Bits != other.Bits) return false;
            if (Parity != other.Parity) return false;
            if (Stop != other.Stop) return false;
            if (DeleteMeFlag != other.DeleteMeFlag) return false;
            return true;
        }

        /// <summary>
        /// Combines the settings Equals compares except DeleteMeFlag, so equal objects hash alike;
        /// a null Parity hashes to 0 through EqualityComparer&lt;string&gt;.Default.
        /// </summary>
        public override int GetHashCode()
        {
            int hashCode = 898840985;
            hashCode = hashCode * -1521134295 + InterfaceBaseType.GetHashCode();
            hashCode = hashCode * -1521134295 + Port.GetHashCode();
            hashCode = hashCode * -1521134295 + Baud.GetHashCode();
            hashCode = hashCode * -1521134295 + Bits.GetHashCode();
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Parity);
            hashCode = hashCode * -1521134295 + Stop.GetHashCode();
            return hashCode;
        }
        #endregion

        internal override string GetTechnicalDescription()
        {
			return "SerialInterface Typ:" + InterfaceBaseType.ToString() + " Port:" + Port.ToString();
        }
    }

    /// <summary>
    /// Links a Key to a station id under a row id; Key can only be set through SetKey or Clone.
    /// </summary>
    [Serializable]
    public class SideUpKey : SmartProduct, IEquatable<SideUpKey>
    {
        private int _rowID;

        /// <summary>
        /// Like SerialInterface.RowID, the setter mirrors the value into _dBKey.Key1.
        /// </summary>
        public int RowID
        {
            get { return _rowID; }
            set
            {
                _rowID = value;
                _dBKey.Key1.KeyInt32 = value;
            }
        }

        public Key Key { get; private set; }

        public int StationId { get; set; }

        public string DisplayMember
        {
		get
                  {
                      // Falls back to a fixed error text while no Key has been attached through
                      // SetKey.
                      if(Key != null)
                      {
                          return Key.Description;
                      }
                      else
                      {
                          return "Error SideUpKey";
                      }
                  }
        }

		#region Konstruktoren

        [Obsolete("Der parameterlose Konstruktor darf nicht verwendet werden. Nur für json")]
		public SideUpKey() 
		{ 
			RowID = NumberStatic.CONSTANT_INT32_ERROR; 
            ModuleNr = ModuleNrNotInitialized;
        }

        public SideUpKey(short moduleNr) 
		{ 
			RowID = NumberStatic.CONSTANT_INT32_ERROR; 
            ModuleNr= moduleNr; 
        }

        /// <summary>
        /// Takes the row id from Key1 of the given database key; going through RowID writes it back
        /// into this instance's own _dBKey.
        /// </summary>
        public SideUpKey(short moduleNr, DBKey dBKey) 
		{ 
			ModuleNr = moduleNr; 
			RowID = dBKey.Key1.KeyInt32; 
		}

        public static SideUpKey Clone(SideUpKey item)
        {
            if (item == null) return null;

            // The copy gets its row id from the source's DBKey, its StationId through Update, and
            // its Key from Key.Clone rather than the source's reference.
            SideUpKey itemClone = new SideUpKey(item.ModuleNr, item.DBKey);
            itemClone.Update(item);
            itemClone.ModuleNr = item.ModuleNr;
            itemClone.Key = ObsaTra.Model.Data.Key.Clone(item.Key);
            return itemClone;
        }
		#endregion
		#region Update
		/// <summary>
		/// Copies only StationId; RowID and Key are set by the constructor and SetKey.
		/// </summary>
		internal void Update(SideUpKey sideUpKey)
        {
            StationId = sideUpKey.StationId;
        }
		#endregion

		internal void SetKey(Key key)
		{
            Key = key;
		}

		#region Equals

		public override bool Equals(object obj)
		{
			return Equals(obj as SideUpKey);
		}

		/// <summary>
		/// Compares row id, the Key through DBUtilities.DBKeyEquals, and StationId; GetHashCode
		/// below combines the same three values.
		/// </summary>
		public bool Equals(SideUpKey other)
		{
			if (other == null) return false;
            if (RowID != other.RowID) return false;
			if (!DBUtilities.DBKeyEquals(Key, other.Key)) return false;
			if (StationId != other.StationId) return false;
            return true;
        }

		public override int GetHashCode()
		{
			int hashCode = 1051394944;
			hashCode = hashCode * -1521134295 + RowID.GetHashCode();
			hashCode = hashCode * -1521134295 + StationId.GetHashCode();
			hashCode = hashCode * -1521134295 + DBUtilities.GetHashCodeDBKey(Key);
			return hashCode;
		}

		#endregion

		internal override string GetTechnicalDescription()
        {
            // Uses "?" for the key part when no Key is attached, e.g. "SideUpKeys [? 4]" for
            // station 4.
            string keyDescription = "?";
            if(Key != null)
            {
                keyDescription = Key.GetTechnicalDescription();
            }
            return "SideUpKeys [" + keyDescription + " " + StationId.ToString() + "]";
        }
	}

    /// <summary>
    /// Holds one station's description, index, timeout and delay values and an LED node id, with Id
    /// mirrored into the database key.
    /// </summary>
    [Serializable]
    public class SideUpStation : SmartProduct, IEquatable<SideUpStation>
    {
        private int _id;
        public int Id
        {
            get { return _id; }
            set
            {
                _id = value;
                _dBKey.Key1.KeyInt32 = value;
            }
        }
       
        public string Description { get; set; }
        public int EmptyIndexS1 { get; set; }
        public int ValveIndexS1 { get; set; }
        public int ValveIndexV1 { get; set; }
        public int EmptyIndexS2 { get; set; }
        public int ValveIndexV2 { get; set; }
        public int TimeoutS2 { get; set; }
        public int EmptyIndexS3 { get; set; }
        public int ValveIndexV3 { get; set; }
        public int TimeoutS3 { get; set; }
        public int TurnOffDelayS3 { get; set; }
        public int EmptyIndexS4 { get; set; }
        public int ValveIndexV4 { get; set; }
        public int TimeoutS4 { get; set; }
        public int TurnOffDelayS4 { get; set; }
        public int LedNodeId { get; set; }

        #region Konstruktoren
        [Obsolete("Der parameterlose Konstruktor darf nicht verwendet werden. Nur für json")]
        public SideUpStation()
        { 
			ModuleNr = ModuleNrNotInitialized; 
			Id = NumberStatic.CONSTANT_INT32_ERROR; 
        }
        public SideUpStation(short moduleNr) 
		{
			ModuleNr = moduleNr;
            Id = NumberStatic.CONSTANT_INT32_ERROR; 
        }

        public SideUpStation(short moduleNr, int id)
        { 
			ModuleNr = moduleNr; 
			Id = id; 
		}

        /// <summary>
        /// Takes Id from Key1 of the given key; the Id setter writes it back into this instance's
        /// _dBKey.
        /// </summary>
        public SideUpStation(short moduleNr, DBKey dBKey) 
		{ 
			ModuleNr = moduleNr; 
			Id = dBKey.Key1.KeyInt32; 
		}

        /// <summary>
        /// Identity comes from the source's DBKey, the other sixteen properties from Update.
        /// </summary>
        public static SideUpStation Clone(SideUpStation item)
        {
            if (item == null) return null;

            SideUpStation itemClone = new SideUpStation(item.ModuleNr, item.DBKey);
            itemClone.Update(item);
            return itemClone;
        }
		#endregion

		#region Equals
		public override bool Equals(object obj)
		{
			return Equals(obj as SideUpStation);
		}

        /// <summary>
        /// Covers Id and all sixteen other properties, the same set Equals checks; a new property
        /// has to be added to Equals, GetHashCode and Update together, or clones and comparisons
        /// stop agreeing.
        /// </summary>
        public override int GetHashCode()
        {
            int hashCode = -1432310071;
            hashCode = hashCode * -1521134295 + Id.GetHashCode();
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Description);
            hashCode = hashCode * -1521134295 + ValveIndexS1.GetHashCode();
            hashCode = hashCode * -1521134295 + ValveIndexV1.GetHashCode();
            hashCode = hashCode * -1521134295 + EmptyIndexS2.GetHashCode();
            hashCode = hashCode * -1521134295 + ValveIndexV2.GetHashCode();
            hashCode = hashCode * -1521134295 + TimeoutS2.GetHashCode();
            hashCode = hashCode * -1521134295 + EmptyIndexS3.GetHashCode();
            hashCode = hashCode * -1521134295 + ValveIndexV3.GetHashCode();
            hashCode = hashCode * -1521134295 + TimeoutS3.GetHashCode();
            hashCode = hashCode * -1521134295 + TurnOffDelayS3.GetHashCode();
            hashCode = hashCode * -1521134295 + EmptyIndexS4.GetHashCode();
            hashCode = hashCode * -1521134295 + ValveIndexV4.GetHashCode();
            hashCode = hashCode * -1521134295 + TimeoutS4.GetHashCode();
            hashCode = hashCode * -1521134295 + TurnOffDelayS4.GetHashCode();
            hashCode = hashCode * -1521134295 + LedNodeId.GetHashCode();
            hashCode = hashCode * -1521134295 + EmptyIndexS1.GetHashCode();
            return hashCode;
        }
        public bool Equals(SideUpStation other)
        {
            if (other == null) return false;
            if (Id != other.Id) return false;
            if (Description != other.Description) return false;
            if (ValveIndexS1 != other.ValveIndexS1) return false;
            if (ValveIndexV1 != other.ValveIndexV1) return false;
            if (EmptyIndexS2 != other.EmptyIndexS2) return false;
            if (ValveIndexV2 != other.ValveIndexV2) return false;
            if (TimeoutS2 != other.TimeoutS2) return false;
            if (EmptyIndexS3 != other.EmptyIndexS3) return false;
            if (ValveIndexV3 != other.ValveIndexV3) return false;
            if (TimeoutS3 != other.TimeoutS3) return false;
            if (TurnOffDelayS3 != other.TurnOffDelayS3) return false;
            if (EmptyIndexS4 != other.EmptyIndexS4) return false;
            if (ValveIndexV4 != other.ValveIndexV4) return false;
            if (TimeoutS4 != other.TimeoutS4) return false;
            if (TurnOffDelayS4 != other.TurnOffDelayS4) return false;
            if (LedNodeId != other.LedNodeId) return false;
            if (EmptyIndexS1 != other.EmptyIndexS1) return false;
            return true;
        }
        #endregion

        /// <summary>
        /// Copies every property except Id, so the target keeps its own identity.
        /// </summary>
        internal void Update(SideUpStation pressureController)
        {
            Description = pressureController.Description;
            ValveIndexS1 = pressureController.ValveIndexS1;
            ValveIndexV1 = pressureController.ValveIndexV1;
            EmptyIndexS2 = pressureController.EmptyIndexS2;
            ValveIndexV2 = pressureController.ValveIndexV2;
            TimeoutS2 = pressureController.TimeoutS2;
            EmptyIndexS3 = pressureController.EmptyIndexS3;
            ValveIndexV3 = pressureController.ValveIndexV3;
            TimeoutS3 = pressureController.TimeoutS3;
            TurnOffDelayS3 = pressureController.TurnOffDelayS3;
            EmptyIndexS4 = pressureController.EmptyIndexS4;
            ValveIndexV4 = pressureController.ValveIndexV4;
            TimeoutS4 = pressureController.TimeoutS4;
            TurnOffDelayS4 = pressureController.TurnOffDelayS4;
            LedNodeId = pressureController.LedNodeId;
            EmptyIndexS1 = pressureController.EmptyIndexS1;
        }

        internal override string GetTechnicalDescription()
        {
            return "SideUpStation " + Id.ToString() + " " + Description;
        }

        /// <summary>
        /// Only the top info carries text, the description; the middle and button overrides below
        /// return empty strings.
        /// </summary>
        internal override string GetTopInfo()
        {
            return Description;
        }

        internal override string GetMiddleInfo()
        {
            return "";
        }

        internal override string GetButtonInfo()
        {
            return "";
        }
    }

    /// <summary>
    /// Addresses a node as bus id plus Number. A LOCAL or PUBLISH address takes its bus from its
    /// own CanNode, while a SUBSCRIBE address has no CanNode and stores the source module and bus
    /// id itself.
    /// </summary>
    [Serializable]
    public class SmartCanAddress : SmartProduct
    {
        /// <summary>
        /// NotSet (-1) marks unused source module and subscribed bus ids, and is the BusId returned
        /// when an address needs a CanNode but has none.
        /// </summary>
        public const int NotSet = -1;
        /// <summary>
        /// IsShareSupported compares the database major version against this value, so version 64
        /// yields false and 65 true.
        /// </summary>
        public const int ShareMinDbMajorVersion = 65;

        public CanNode CanNode { get; private set; } = null;
        public ShareMode ShareMode { get; private set; }
        public short SourceModuleNr { get; private set; }
        /// <summary>
        /// Bus id of the address subscribed to; BusId reads it only while ShareMode is SUBSCRIBE.
        /// </summary>
        int _SubscribedBusId;
        /// <summary>
        /// Excluded from binary serialization, so a deserialized address has no domain state until
        /// SetModuleDomainState is called.
        /// </summary>
        [NonSerialized]
        Domain.ModuleDomainState ModuleDomainState = null;
        public int BusId => GetBusId();
        public int Number { get; set; }
        public bool IsSubscriber => ShareMode == ShareMode.SUBSCRIBE;
        public bool IsPublisher => ShareMode == ShareMode.PUBLISH;
        /// <summary>
        /// A subscriber always has a bus address through its stored bus id; a LOCAL or PUBLISH
        /// address has one only while a CanNode is set.
        /// </summary>
        public bool HasOwnCanNode => !IsSubscriber;
        public bool HasBusAddress => !HasOwnCanNode || CanNode != null;

        /// <summary>
        /// Starts as LOCAL with no CanNode and the CONSTANT_INT32_ERROR number; SetLocal also
        /// resets both share ids to NotSet.
        /// </summary>
        public SmartCanAddress()
        {
            ModuleNr = ModuleNrNotInitialized;
            CanNode = null;
            Number = NumberStatic.CONSTANT_INT32_ERROR;
            ModuleDomainState = null;
            SetLocal();
        }

        public SmartCanAddress(short moduleNr)
        {
            ModuleNr = moduleNr;
            CanNode = null;
            Number = NumberStatic.CONSTANT_INT32_ERROR;
            ModuleDomainState = null;
            SetLocal();
        }

        public static bool IsShareSupported()
        {
            return DataManager.DataLoaderFactory.Instance.GetMajorVersion() >= ShareMinDbMajorVersion;
        }

        /// <summary>
        /// Besides storing the node, overwrites ModuleNr with the node's ModuleNr. A null node is
        /// logged and rejected with false, leaving the current node in place.
        /// </summary>
        internal virtual bool SetCanNode(CanNode canNode)
        {
            if (canNode == null)
            {
                LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, "SetCanNode NULL is not valid");
                return false; //no update
            }
            CanNode = canNode;
            ModuleNr = canNode.ModuleNr;
            return true;
        }

        internal void ClearCanNode()
        {
            CanNode = null;
        }

        /// <summary>
        /// A missing node on the other side is copied as a plain clear instead of going through
        /// SetCanNode, which would log null as a serious error.
        /// </summary>
        internal void CopyCanNode(SmartCanAddress other)
        {
            if (other.CanNode == null)
            {
                CanNode = null;
                return;
            }
            SetCanNode(other.CanNode);
        }

        /// <summary>
        /// LOCAL and PUBLISH both clear the subscription fields, since their bus id comes from the
        /// CanNode.
        /// </summary>
        internal void SetLocal()
        {
            ShareMode = ShareMode.LOCAL;
            SourceModuleNr = NotSet;
            _SubscribedBusId = NotSet;
        }

        internal void SetPublished()
        {
            ShareMode = ShareMode.PUBLISH;
            SourceModuleNr = NotSet;
            _SubscribedBusId = NotSet;
        }

        internal void SetShareMode(ShareMode mode)
        {
            switch (mode)
            {
                case ShareMode.PUBLISH:
                    SetPublished();
                    break;

                // Switching to SUBSCRIBE drops the CanNode but keeps SourceModuleNr,
                // _SubscribedBusId and Number as they are; SetSourceModuleNr and
                // SetSubscribedBusId set those, or SubscribeTo sets all at once.
                case ShareMode.SUBSCRIBE:
                    ShareMode = ShareMode.SUBSCRIBE;
                    CanNode = null;
                    break;

                // Any other value, LOCAL included, falls back to SetLocal.
                default:
                    SetLocal();
                    break;
            }
        }

        internal void SubscribeTo(short sourceModuleNr, int busId, int number)
        {
            ShareMode = ShareMode.SUBSCRIBE;
            SourceModuleNr = sourceModuleNr;
            _SubscribedBusId = busId;
            Number = number;
            CanNode = null;
        }

        internal void SetSourceModuleNr(short sourceModuleNr)
        {
            SourceModuleNr = sourceModuleNr;
        }

        internal void SetSubscribedBusId(int busId)
        {
            _SubscribedBusId = busId;
        }

        /// <summary>
        /// Copies only the share state; CanNode and Number stay as they are, and CopyCanNode copies
        /// the node separately.
        /// </summary>
        internal void CopyShare(SmartCanAddress other)
        {
            ShareMode = other.ShareMode;
            SourceModuleNr = other.SourceModuleNr;
            _SubscribedBusId = other._SubscribedBusId;
        }

        /// <summary>
        /// For LOCAL and PUBLISH addresses the subscribed bus id is not compared, since their bus
        /// comes from the CanNode. Two subscribers to module 3 with bus ids 1 and 2 are unequal;
        /// two publishers differing only there are equal.
        /// </summary>
        internal bool ShareEquals(SmartCanAddress other)
        {
            if (other == null) return false;

            if (ShareMode != other.ShareMode ||
                SourceModuleNr != other.SourceModuleNr)
            {
                return false;
            }
            if (HasOwnCanNode)
            {
                return true;
            }
            return _SubscribedBusId == other._SubscribedBusId;
        }

        /// <summary>
        /// Mirrors ShareEquals: the subscribed bus id enters the hash only for subscribers, so
        /// share-equal addresses hash alike.
        /// </summary>
        internal int GetShareHashCode()
        {
            int hashCode = 17;
            hashCode = hashCode * 23 + ShareMode.GetHashCode();
            hashCode = hashCode * 23 + SourceModuleNr.GetHashCode();
            if (HasOwnCanNode) return hashCode;
            else return hashCode * 23 + _SubscribedBusId.GetHashCode();
        }

        /// <summary>
        /// Reads BusId, so an owning address without a CanNode logs an error here; source 3, bus 1,
        /// number 7 gives the Modul text followed by " 3: 1.7".
        /// </summary>
        internal string GetSourceDescription()
        {
            return Ausgabetexte.Modul + " " + SourceModuleNr.ToString() + ": " + BusId.ToString() + "." + Number.ToString();
        }

        /// <summary>
        /// Subscribers answer from the stored bus id; others need their CanNode, and without one
        /// the call logs a serious error and returns NotSet, so BusId reads -1.
        /// </summary>
        private int GetBusId()
        {
            if (HasOwnCanNode == false)
            {
                return _SubscribedBusId;
            }
            else
            {
                if (CanNode != null)
                {
                    return CanNode.BusId;
                }
                else
                {
                    LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, "Interner Fehler in SmartCanAddress: No CanNode!");
                    return NotSet;
                }
            }
        }

        /// <summary>
        /// Checking HasBusAddress first keeps an unresolved address away from GetBusId and its
        /// error log; an owning address without node and Number 5 gives "?.5".
        /// </summary>
        internal string GetAddress()
        {
            if (HasBusAddress)
            {
                return BusId.ToString() + "." + Number.ToString();
            }
            else
            {
                return "?." + Number.ToString();
            }
        }

        /// <summary>
        /// Unlike GetAddress, a missing bus address is logged and both parts are replaced, giving
        /// "?.?".
        /// </summary>
        internal string GetBusDescription()
        {
            if (HasBusAddress)
            {
                return BusId.ToString() + "." + Number.ToString();
            }
            LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, "Interner Fehler in SmartCanAddress: No CanNode!");
            return "?.?";
        }

        /// <summary>
        /// Addresses without a bus address never match, not even each other, so unresolved nodes
        /// are not reported as the same address. Otherwise Number and BusId decide, e.g. 1.5 equals
        /// 1.5 but not 2.5.
        /// </summary>
        internal bool EqaulCanAddress(SmartCanAddress other)
        {
            if (other == null) return false;
            if (HasBusAddress == false || other.HasBusAddress == false)
            {
                return false;
            }
            if (Number != other.Number) return false;
            if (BusId != other.BusId) return false;
            return true;
        }

        public Domain.ModuleDomainState GetModuleDomainState()
        {
            return ModuleDomainState;
        }

        internal void SetModuleDomainState(Domain.ModuleDomainState moduleDomainState)
        {
            ModuleDomainState = moduleDomainState;
        }
    }

    /// <summary>
    /// Compares addresses only by BusId and Number, ignoring share mode and module; reading BusId
    /// on an owning address without CanNode logs an error and yields NotSet.
    /// </summary>
    public class SmartBusAddressEqualityComparer : IEqualityComparer<SmartCanAddress>
    {
        public bool Equals(SmartCanAddress x, SmartCanAddress y)
        {
            if (object.ReferenceEquals(x, y)) return true;
            if (object.ReferenceEquals(x, null) || object.ReferenceEquals(y, null)) return false;

            return x.BusId == y.BusId
                && x.Number == y.Number;
        }

        public int GetHashCode(SmartCanAddress obj)
        {
            // Two null arguments count as equal in Equals, and null hashes to 0 here.
            if (object.ReferenceEquals(obj, null)) return 0;

            // An int hashes to its own value, so bus 2, number 5 gives 2 ^ 5 = 7; bus 5, number 2
            // also gives 7, and Equals then tells the two apart.
            var busIdHashCode = obj.BusId.GetHashCode();
            var numberHashCode = obj.Number.GetHashCode();

            // XOR combination
            return busIdHashCode ^ numberHashCode;
        }
    }

    /// <summary>
    /// Binds a Key and an optional StartKey to a start/stop behaviour; its database key is taken
    /// from Key.
    /// </summary>
    [Serializable]
    public class TapKey : SmartProduct, IEquatable<TapKey>
	{
		Key _key;
        public Key Key
		{
            get { return _key; }
            private set
            {
                // Null is logged with a stack trace but still stored; _dBKey is copied from a
                // non-null Key only, so after a null assignment it still holds the previous key's
                // value.
                if (value == null)
                {
                    LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, " In TapKey wird für Key der Wert null gesetzt!" + new System.Diagnostics.StackTrace().ToString());
                }
                _key = value;
				if (value != null)
				{
					_dBKey = value.DBKey;
				}
			}
        }
        public StartStopBehaviourEnum StartStopBehaviour { get; set; }

        public Key StartKey { get; private set; } = null;

        [Obsolete("Der parameterlose Konstruktor darf nicht verwendet werden. Nur für json")]
        public TapKey()
        {
			ModuleNr = ModuleNrNotInitialized;
		}
        public TapKey(short moduleNr)
        {
			ModuleNr = moduleNr;
        }


		#region Clone
        /// <summary>
        /// The clone shares the source's Key reference, assigned through the setter so _dBKey
        /// follows, while StartKey comes from Key.Clone and StartStopBehaviour from Update. A
        /// source with a null Key makes the clone's setter log an error.
        /// </summary>
        public static TapKey Clone(TapKey item)
        {
            if (item == null) return null;

            TapKey itemClone = new TapKey(item.ModuleNr);
            itemClone.Update(item);
            itemClone.Key = item.Key;
            itemClone.StartKey = Key.Clone(item.StartKey);
            return itemClone;
        }
        #endregion

        #region Equals
        public override bool Equals(object obj)
        {
            return Equals(obj as TapKey);
        }
        /// <summary>
        /// Compares both keys through DBUtilities.DBKeyEquals; GetHashCode matches this method, not
        /// EqualsDeep.
        /// </summary>
        public bool Equals(TapKey other)
        {
            if (other == null)
            {
                return false;
            }
            if (!DBUtilities.DBKeyEquals(Key, other.Key)) return false;
            if (StartStopBehaviour != other.StartStopBehaviour) return false;
            if (!DBUtilities.DBKeyEquals(StartKey, other.StartKey)) return false;
            return true;
        }
		/// <summary>
		/// Uses EqualityComparer&lt;Key&gt;.Default, that is Key's own Equals, which also counts
		/// two null keys as equal.
		/// </summary>
		public bool EqualsDeep(TapKey other)
		{
			if (other == null)
			{
				return false;
			}
			if (!EqualityComparer<Key>.Default.Equals(Key, other.Key)) return false;
			if (StartStopBehaviour != other.StartStopBehaviour) return false;
			if (!EqualityComparer<Key>.Default.Equals(StartKey, other.StartKey)) return false;
			return true;
		}

		public override int GetHashCode()
        {
            int hashCode = 1543994894;
            hashCode = hashCode * -1521134295 + DBUtilities.GetHashCodeDBKey(Key);
            hashCode = hashCode * -1521134295 + StartStopBehaviour.GetHashCode();
            hashCode = hashCode * -1521134295 + DBUtilities.GetHashCodeDBKey(StartKey);
            return hashCode;
        }
        #endregion

        /// <summary>
        /// StartKey is not copied either; Clone sets both keys itself.
        /// </summary>
        internal void Update(TapKey tapKey)
        {
            //ausgenommen Key
            StartStopBehaviour = tapKey.StartStopBehaviour;
        }

        /// <summary>
        /// The start key is stored even when its ModuleNr differs from Key's; the mismatch is only
        /// logged, and only when both keys are present.
        /// </summary>
        internal void SetStartKey(Key argKey)
        {
            StartKey = argKey;
            if(StartKey != null)
            {
                if(Key != null)
                {
                    if(Key.ModuleNr != StartKey.ModuleNr)
                    {
                        LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, "Unstimmigkeit in TapKey bezüglich der ModuleNr");
                    }
                }
            }
		}

        /// <summary>
        /// Takes ModuleNr from a non-null key, then checks an already set StartKey against it, so
        /// the mismatch check runs whichever of SetKey and SetStartKey is called last.
        /// </summary>
        internal void SetKey(Key argKey)
        {
            Key = argKey;
            if (argKey != null) ModuleNr = argKey.ModuleNr;
            if (StartKey != null)
            {
                if (StartKey.ModuleNr != ModuleNr)
                {
                    LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, "Unstimmigkeit in TapKey bezüglich der ModuleNr");
                }
            }
        }

        internal override string GetTechnicalDescription()
        {
            if(Key != null)
            {
                return "TapKey " + Key.Description;
            }
            else
            {
                return "TapKey with missing Key";
            }
        }
	}
}

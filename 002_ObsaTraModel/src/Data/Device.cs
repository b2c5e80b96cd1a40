/*
 * Describes a device attached to a module: protocol, timeout, polling interval, mode and flags,
 * with optional LockDisplayLock and SerialInterface references. Flags holds protocol-specific
 * options. For EEXTERNAL, bit 1 is the checksum and bit 2 means sending credits with a number. For
 * CSI, bit 1 is reference acknowledgement. For CHARACTER, Flags is edited as two two-digit hex
 * halves. The setters change Flags only when the protocol matches, while the getters read bits
 * regardless of protocol. Clone, Equals and hashing follow the pattern of the sibling data types.
 */
using System;
using System.Globalization;
using System.Diagnostics.CodeAnalysis;

namespace ObsaTra.Model.Data
{
    [Serializable]
    public class Device : SmartProduct, IEquatable<Device>
    {
        /// <summary>
        /// Backing field for Id; the setter mirrors the value into the inherited database key.
        /// </summary>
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
        public DeviceProtocolEnum Protocol { get; set; }
        /// <summary>
        /// Private setter: Flags changes only through SetFlag, the bit setters, the hex setters and
        /// Update.
        /// </summary>
        public int Flags { get; private set; }
        public int TimeoutMs { get; set; }
        public DeviceEntryOperatingModeEnum Mode { get; set; }
        public bool PreDraw { get; set; }
        public bool OfflineNotification { get; set; }
        public int PollingIntervalMs { get; set; }
        public LockDisplayLock LockDisplayLock { get; private set; }
        public SerialInterface SerialInterface { get; private set; }
        public string DisplayMember
        {
            get
            {
                return this.Description;
            }
        }
        /// <summary>
        /// Sets Id and ModuleNr to the error constants and Protocol to UNKNOWN, so none of the
        /// protocol-gated setters change Flags until Protocol is set.
        /// </summary>
        [Obsolete("Der parameterlose Konstruktor darf nicht verwendet werden. Nur für json")]
        public Device()
        {
            this.Id = NumberStatic.CONSTANT_INT32_ERROR;
            this.ModuleNr = NumberStatic.CONSTANT_INT16_ERROR;
            this.Protocol = DeviceProtocolEnum.UNKNOWN;
        }
        public Device(short moduleNr)
        {
            this.Id = NumberStatic.CONSTANT_INT32_ERROR;
            this.ModuleNr = moduleNr;
            this.Protocol = DeviceProtocolEnum.UNKNOWN;
        }
        /// <summary>
        /// Sets the protocol up front, which decides which flag setters have any effect.
        /// </summary>
        public Device(short moduleNr, int id, DeviceProtocolEnum deviceProtocol)
        {
            this.Id = id;
            this.ModuleNr = moduleNr;
            this.Protocol = deviceProtocol;
        }
        /// <summary>
        /// Protocol goes into the constructor and Update copies it again along with Flags; the two
        /// references are passed through their own static Clone methods.
        /// </summary>
        public static Device Clone(Device item)
        {
            if (item == null)
            {
                return null;
            }

            Device clone = new Device(item.ModuleNr, item.Id, item.Protocol);
            clone.Update(item);
            clone.LockDisplayLock = LockDisplayLock.Clone(item.LockDisplayLock);
            clone.SerialInterface = SerialInterface.Clone(item.SerialInterface);
            return clone;
        }
        /// <summary>
        /// Overwrites all bits at once, regardless of protocol.
        /// </summary>
        internal void SetFlag(int flags)
        {
            this.Flags = flags;
        }
        /// <summary>
        /// Acts only for CSI and changes only bit 1: with Flags 2, true gives 3 and false leaves 2.
        /// </summary>
        internal void SetReferenceAcknowledgement(bool value)
        {
            if (this.Protocol == DeviceProtocolEnum.CSI)
            {
                if (value)
                {
                    this.Flags |= (int)DeviceFlags.CheckSum_ReferenceAcknowledgement;
                }
                else
                {
                    this.Flags &= ~(int)DeviceFlags.CheckSum_ReferenceAcknowledgement;
                }
            }
        }
        /// <summary>
        /// Reads bit 1 without checking the protocol, the same bit GetCheckSum reads.
        /// </summary>
        public bool GetReferenceAcknowledgement()
        {
            return (this.Flags & (int)DeviceFlags.CheckSum_ReferenceAcknowledgement) == (int)DeviceFlags.CheckSum_ReferenceAcknowledgement;
        }
        /// <summary>
        /// Acts only for EEXTERNAL and sets or clears the same bit 1 that CSI uses for reference
        /// acknowledgement, leaving other bits intact.
        /// </summary>
        internal void SetCheckSum(bool value)
        {
            if (this.Protocol == DeviceProtocolEnum.EEXTERNAL)
            {
                if (value)
                {
                    this.Flags |= (int)DeviceFlags.CheckSum_ReferenceAcknowledgement;
                }
                else
                {
                    this.Flags &= ~(int)DeviceFlags.CheckSum_ReferenceAcknowledgement;
                }
            }
        }
        public bool GetCheckSum()
        {
            return (this.Flags & (int)DeviceFlags.CheckSum_ReferenceAcknowledgement) == (int)DeviceFlags.CheckSum_ReferenceAcknowledgement;
        }
        /// <summary>
        /// Acts only for EEXTERNAL and changes only bit 2: with Flags 1, true gives 3.
        /// </summary>
        internal void SetCreditsWithNumber(bool value)
        {
            if (this.Protocol == DeviceProtocolEnum.EEXTERNAL)
            {
                if (value)
                {
                    this.Flags |= (int)DeviceFlags.SendCreditsWithNumber;
                }
                else
                {
                    this.Flags &= ~(int)DeviceFlags.SendCreditsWithNumber;
                }
            }
        }
        public bool GetSendCreditsWithNumber()
        {
            return (this.Flags & (int)DeviceFlags.SendCreditsWithNumber) == (int)DeviceFlags.SendCreditsWithNumber;
        }
        /// <summary>
        /// Uppercase hex without padding, e.g. Flags 418 gives "1A2".
        /// </summary>
        public string GetHexValue()
        {
            return this.Flags.ToString("X");
        }
        /// <summary>
        /// Accepts plain hex digits only, with no 0x prefix; null or empty input returns false.
        /// </summary>
        internal static bool IsValidHexValue(string value)
        {
            int parsedInt;
            return Int32.TryParse(value, NumberStyles.HexNumber, null, out parsedInt);
        }
        /// <summary>
        /// Concatenates the current high pair with the given value and parses the result. With
        /// Flags 0x1234, "AB" gives 0x12AB, and a one-digit "A" gives 0x12A. Text that does not
        /// parse resets Flags to 0, and only CHARACTER devices are affected.
        /// </summary>
        public void SetHexValuePositiv(string value)
        {
            if (this.Protocol == DeviceProtocolEnum.CHARACTER)
            {
                try
                {
                    this.Flags = Int32.Parse(this.GetHexValueNegativ() + value, NumberStyles.HexNumber);
                }
                catch (Exception)
                {
                    this.Flags = 0;
                }
            }
        }
        /// <summary>
        /// Pads to four digits and returns the third and fourth characters, e.g. "1A2" becomes
        /// "01A2" and yields "A2".
        /// </summary>
        public string GetHexValuePositiv()
        {
            string hex = this.GetHexValue();

            while (hex.Length < 4)
            {
                hex = "0" + hex;
            }
            return "" + hex[2] + hex[3];
        }
        /// <summary>
        /// Puts the given value in front of the current low pair: with Flags 0x1234, "AB" gives
        /// 0xAB34. A parse failure resets Flags to 0, and only CHARACTER devices are affected.
        /// </summary>
        public void SetHexValueNegativ(string value)
        {
            if (this.Protocol == DeviceProtocolEnum.CHARACTER)
            {
                try
                {
                    this.Flags = Int32.Parse(value + this.GetHexValuePositiv(), NumberStyles.HexNumber);
                }
                catch (Exception)
                {
                    this.Flags = 0;
                }
            }
        }
        /// <summary>
        /// Pads to four digits and returns the first two characters, e.g. "1A2" becomes "01A2" and
        /// yields "01".
        /// </summary>
        public string GetHexValueNegativ()
        {
            string hex = this.GetHexValue();

            while (hex.Length < 4)
            {
                hex = "0" + hex;
            }
            return "" + hex[0] + hex[1];
        }
        public override bool Equals(object obj)
        {
            return this.Equals(obj as Device);
        }
        /// <summary>
        /// LockDisplayLock is compared through DBUtilities.DBKeyEquals, SerialInterface by its own
        /// Equals, and every scalar field by value.
        /// </summary>
        public bool Equals(Device other)
        {
            return other != null &&
                this.Id == other.Id &&
                this.Description == other.Description &&
                this.Protocol == other.Protocol &&
                this.Flags == other.Flags &&
                this.TimeoutMs == other.TimeoutMs &&
                this.Mode == other.Mode &&
                this.PreDraw == other.PreDraw &&
                DBUtilities.DBKeyEquals(this.LockDisplayLock, other.LockDisplayLock) &&
                System.Collections.Generic.EqualityComparer<SerialInterface>.Default.Equals(this.SerialInterface, other.SerialInterface) &&
                this.OfflineNotification == other.OfflineNotification &&
                this.PollingIntervalMs == other.PollingIntervalMs;
        }
        /// <summary>
        /// Like Equals, but LockDisplayLock is also compared by its own Equals, so its inner
        /// content counts.
        /// </summary>
        public bool EqualsDeep(Device other)
        {
            return other != null &&
                this.Id == other.Id &&
                this.Description == other.Description &&
                this.Protocol == other.Protocol &&
                this.Flags == other.Flags &&
                this.TimeoutMs == other.TimeoutMs &&
                this.Mode == other.Mode &&
                this.PreDraw == other.PreDraw &&
                System.Collections.Generic.EqualityComparer<LockDisplayLock>.Default.Equals(this.LockDisplayLock, other.LockDisplayLock) &&
                System.Collections.Generic.EqualityComparer<SerialInterface>.Default.Equals(this.SerialInterface, other.SerialInterface) &&
                this.OfflineNotification == other.OfflineNotification &&
                this.PollingIntervalMs == other.PollingIntervalMs;
        }
        /// <summary>
        /// Mixes all compared fields by repeated multiply-and-add; both references contribute
        /// through DBUtilities.GetHashCodeDBKey.
        /// </summary>
        public override int GetHashCode()
        {
            int hashCode = 2110118908;
            hashCode = hashCode * -1521134295 + this.Id.GetHashCode();
            hashCode = hashCode * -1521134295 + System.Collections.Generic.EqualityComparer<string>.Default.GetHashCode(this.Description);
            hashCode = hashCode * -1521134295 + this.Protocol.GetHashCode();
            hashCode = hashCode * -1521134295 + this.Flags.GetHashCode();
            hashCode = hashCode * -1521134295 + this.TimeoutMs.GetHashCode();
            hashCode = hashCode * -1521134295 + this.Mode.GetHashCode();
            hashCode = hashCode * -1521134295 + this.PreDraw.GetHashCode();
            hashCode = hashCode * -1521134295 + DBUtilities.GetHashCodeDBKey(this.LockDisplayLock);
            hashCode = hashCode * -1521134295 + DBUtilities.GetHashCodeDBKey(this.SerialInterface);
            hashCode = hashCode * -1521134295 + this.OfflineNotification.GetHashCode();
            hashCode = hashCode * -1521134295 + this.PollingIntervalMs.GetHashCode();
            return hashCode;
        }
        /// <summary>
        /// Copies Protocol and Flags together, so the flag bits keep the meaning of the protocol
        /// they were set under; Id and the references are left unchanged.
        /// </summary>
        internal void Update(Device device)
        {
            this.Description = device.Description;
            this.Protocol = device.Protocol;
            this.Flags = device.Flags;
            this.TimeoutMs = device.TimeoutMs;
            this.Mode = device.Mode;
            this.PreDraw = device.PreDraw;
            this.OfflineNotification = device.OfflineNotification;
            this.PollingIntervalMs = device.PollingIntervalMs;
        }
        internal void SetLockDisplayLock(LockDisplayLock lockDisplayLock)
        {
            this.LockDisplayLock = lockDisplayLock;
        }
        internal void SetSerialInterface(SerialInterface serialInterface)
        {
            this.SerialInterface = serialInterface;
        }
        #region Abstracts
        /// <summary>
        /// E.g. module 2 and description "Tap" give "Module 2, Device Tap".
        /// </summary>
        internal override string GetTechnicalDescription()
        {
            return "Module " + this.ModuleNr.ToString() + ", Device " + this.Description;
        }
        internal override string GetTopInfo()
        {
            return this.DisplayMember;
        }
        internal override string GetMiddleInfo()
        {
            return "";
        }
        /// <summary>
        /// Translated protocol name via Util.EnumTranslate.
        /// </summary>
        internal override string GetButtonInfo()
        {
            return Util.EnumTranslate(this.Protocol);
        }
        #endregion
        /// <summary>
        /// Bit values stored in Flags; value 1 serves both the checksum and the reference
        /// acknowledgement options, which are told apart by the device's protocol.
        /// </summary>
        [Flags]
        private enum DeviceFlags
        {
            None = 0,
            CheckSum_ReferenceAcknowledgement = 1,
            SendCreditsWithNumber = 2,
        }
    }
}

using System;
using System.Collections.Generic;
using ObsaTra.Model.Mux;

namespace ObsaTra.Model.Data
{
    /// <summary>
    /// Operating key of a module: a tap, tap pool, container or module key on a CAN node, a device
    /// or pourer key on a device, a pieces key on a scale, or a start, navigation, VNC or info key.
    /// ParentId holds what the key hangs on in the file (the bus id of its CAN node, the id of its
    /// device or of its scale); SetCanNode, SetDevice and SetScale link the object itself. The
    /// switches of a key are bits of ExtendedSettings (see ExtendedSettingsFlags), the times of its
    /// time window seconds of the day.
    /// </summary>
    [Serializable]
    public class Key : SmartProduct, IEquatable<Key>
    {
        /// <summary>
        /// Bits 0 and 1 of ExtendedSettings hold the TastenfreigabeEnum value.
        /// </summary>
        private const int RestrictionsMask = 3;

        /// <summary>
        /// 23:59:59, the end of a day without time limitation.
        /// </summary>
        private const int EndOfDaySeconds = 86399;

        private int _id;
        private int _timeEnabled;
        private int _timeDisabled;

        public int Id
        {
            get => _id;
            set
            {
                _id = value;
                // Keeps the first DB key element equal to Id.
                _dBKey.Key1.KeyInt32 = value;
            }
        }

        public KeyTypeEnum Type { get; set; }
        public int ParentId { get; private set; }
        public int SequenceNumber { get; set; }
        public string Description { get; set; }
        public int Pieces { get; set; }
        public int PriceGroup { get; set; }

        /// <summary>
        /// Price in cents of the layouts before version 65; int.MinValue where the file has no
        /// price column.
        /// </summary>
        public int Price_Obsolte { get; set; }

        public int Amount { get; set; }
        public CreditAutomodeEnum CreditAutomode { get; set; }
        public bool SubCredit_Obsolete { get; set; }

        /// <summary>
        /// Bit field of the key's switches, stored as one column (see ExtendedSettingsFlags).
        /// </summary>
        public int ExtendedSettings { get; set; }

        public int ColorScheme { get; set; }
        public int DebitPermPauseMs { get; set; }

        public DrinkArticle DrinkArticle { get; private set; }
        public CanNode CanNode { get; private set; }
        public Device Device { get; private set; }
        public Scale Scale { get; private set; }

        public TastenfreigabeEnum Restrictions
        {
            get => (TastenfreigabeEnum)(ExtendedSettings & RestrictionsMask);
            set => ExtendedSettings = (ExtendedSettings & ~RestrictionsMask) | ((int)value & RestrictionsMask);
        }

        public bool TimeLimitationActive { get => GetFlag(ExtendedSettingsFlags.timeLimitationActive); set => SetFlag(ExtendedSettingsFlags.timeLimitationActive, value); }
        public bool StaffAllowed { get => GetFlag(ExtendedSettingsFlags.staffAllowed); set => SetFlag(ExtendedSettingsFlags.staffAllowed, value); }
        public bool BreakfastAllowed { get => GetFlag(ExtendedSettingsFlags.breakfastAllowed); set => SetFlag(ExtendedSettingsFlags.breakfastAllowed, value); }
        public bool BreakfastMode { get => GetFlag(ExtendedSettingsFlags.breakfastMode); set => SetFlag(ExtendedSettingsFlags.breakfastMode, value); }
        public bool VariableAmountAllowed { get => GetFlag(ExtendedSettingsFlags.variableAmountAllowed); set => SetFlag(ExtendedSettingsFlags.variableAmountAllowed, value); }
        public bool UseTilitiongStation { get => GetFlag(ExtendedSettingsFlags.useTiltingStation); set => SetFlag(ExtendedSettingsFlags.useTiltingStation, value); }
        public bool DuplicateToCredit { get => GetFlag(ExtendedSettingsFlags.duplicateToCredit); set => SetFlag(ExtendedSettingsFlags.duplicateToCredit, value); }
        public bool UserDisallowed { get => GetFlag(ExtendedSettingsFlags.userDisallowed); set => SetFlag(ExtendedSettingsFlags.userDisallowed, value); }
        public bool ManagerDisallowed { get => GetFlag(ExtendedSettingsFlags.managerDisallowed); set => SetFlag(ExtendedSettingsFlags.managerDisallowed, value); }
        public bool CleaningDisallowed { get => GetFlag(ExtendedSettingsFlags.cleaningDisallowed); set => SetFlag(ExtendedSettingsFlags.cleaningDisallowed, value); }
        public bool PredrawWaiterDisallowed { get => GetFlag(ExtendedSettingsFlags.predrawWaiterDisallowed); set => SetFlag(ExtendedSettingsFlags.predrawWaiterDisallowed, value); }
        public bool DebitWaiterDisallowed { get => GetFlag(ExtendedSettingsFlags.debitWaiterDisallowed); set => SetFlag(ExtendedSettingsFlags.debitWaiterDisallowed, value); }
        public bool SelfServiceDefaultDisallowed { get => GetFlag(ExtendedSettingsFlags.selfServiceDefaultDisallowed); set => SetFlag(ExtendedSettingsFlags.selfServiceDefaultDisallowed, value); }
        public bool SelfServiceNotDefaultDisallowed { get => GetFlag(ExtendedSettingsFlags.selfServiceNotDefaultDisallowed); set => SetFlag(ExtendedSettingsFlags.selfServiceNotDefaultDisallowed, value); }
        public bool PermanentDebitActive { get => GetFlag(ExtendedSettingsFlags.debitPermanentActive); set => SetFlag(ExtendedSettingsFlags.debitPermanentActive, value); }
        public bool PermanentDebitAllowed { get => GetFlag(ExtendedSettingsFlags.debitPermanentAllowed); set => SetFlag(ExtendedSettingsFlags.debitPermanentAllowed, value); }

        /// <summary>
        /// The two permanent debit bits as one value: ACTIVE sets the active bit, ALLOWED the
        /// allowed bit, NOT_ACTIVE clears both.
        /// </summary>
        public DebitPermanentEnum DebitPermanent
        {
            get
            {
                if (PermanentDebitActive)
                {
                    return DebitPermanentEnum.ACTIVE;
                }
                return PermanentDebitAllowed ? DebitPermanentEnum.ALLOWED : DebitPermanentEnum.NOT_ACTIVE;
            }
            set
            {
                PermanentDebitActive = value == DebitPermanentEnum.ACTIVE;
                PermanentDebitAllowed = value == DebitPermanentEnum.ALLOWED;
            }
        }

        /// <summary>
        /// Start of the time window as "HH:mm" (see Util.SecondsToTimeStamp). A text that names the
        /// stored minute keeps the stored seconds, so a mask that writes back what it shows changes
        /// nothing (23:59 keeps the end of the day, 23:59:59).
        /// </summary>
        public string TimeEnabled
        {
            get => Util.SecondsToTimeStamp(_timeEnabled);
            set { int seconds = Util.TimeStampToSeconds(value); if (seconds != _timeEnabled / 60 * 60) _timeEnabled = seconds; }
        }

        /// <summary>
        /// End of the time window as "HH:mm", like TimeEnabled.
        /// </summary>
        public string TimeDisabled
        {
            get => Util.SecondsToTimeStamp(_timeDisabled);
            set { int seconds = Util.TimeStampToSeconds(value); if (seconds != _timeDisabled / 60 * 60) _timeDisabled = seconds; }
        }

        /// <summary>
        /// Credit automode switched on (any mode but NOT_ACTIVE).
        /// </summary>
        public bool AutomodeOn => CreditAutomode != CreditAutomodeEnum.NOT_ACTIVE;

        /// <summary>
        /// Cups a device key pours; kept in Pieces.
        /// </summary>
        public CupCountEnum CupCount
        {
            get => (CupCountEnum)Pieces;
            set => Pieces = (int)value;
        }

        /// <summary>
        /// Page a navigation key leads to; kept in Amount, which navigation keys do not use.
        /// </summary>
        public int NavigationTargetPage
        {
            get => Amount;
            set => Amount = value;
        }

        public string DisplayMember => GetKeyNumberString() + " " + (string.IsNullOrEmpty(Description) ? DrinkArticle?.Name : Description);

        [Obsolete("Nur für json")]
        public Key()
        {
            Id = Int32.MinValue;
            ParentId = Int32.MinValue;
        }

        public Key(short moduleNr) : this(moduleNr, Int32.MinValue)
        {
        }

        public Key(short moduleNr, int id)
        {
            ModuleNr = moduleNr;
            Id = id;
            ParentId = Int32.MinValue;
        }

        public Key(DBKey dBKey) : this(dBKey.ModuleNr, dBKey.Key1.KeyInt32)
        {
        }

        private bool GetFlag(ExtendedSettingsFlags flag)
        {
            return (ExtendedSettings & (int)flag) != 0;
        }

        private void SetFlag(ExtendedSettingsFlags flag, bool value)
        {
            ExtendedSettings = value ? ExtendedSettings | (int)flag : ExtendedSettings & ~(int)flag;
        }

        public int GetTimeEnabled() => _timeEnabled;

        public void SetTimeEnabled(int seconds) => _timeEnabled = seconds;

        public int GetTimeDisabled() => _timeDisabled;

        public void SetTimeDisabled(int seconds) => _timeDisabled = seconds;

        /// <summary>
        /// Switches the time limitation off and opens the window for the whole day.
        /// </summary>
        public void ResetTimeLimitationWindow()
        {
            TimeLimitationActive = false;
            _timeEnabled = 0;
            _timeDisabled = EndOfDaySeconds;
        }

        /// <summary>
        /// The window must not end before it starts.
        /// </summary>
        public bool HasOrderedTimeWindow()
        {
            return _timeEnabled <= _timeDisabled;
        }

        /// <summary>
        /// Clears both permanent debit bits on a key type that has no permanent debit (only tap and
        /// tap pool keys have it).
        /// </summary>
        public void ResetDebitPermanentIfUnsupported()
        {
            if (!MuxKey.SupportsDebitPermanent(Type))
            {
                PermanentDebitActive = false;
                PermanentDebitAllowed = false;
            }
        }

        public void SetAutomodeOn(bool automodeOn)
        {
            CreditAutomode = automodeOn ? CreditAutomodeEnum.ACTIVE : CreditAutomodeEnum.NOT_ACTIVE;
        }

        public string Get_Description() => Description;

        public void Set_Description(string description) => Description = description;

        /// <summary>
        /// Price in cents: the stored price of the layouts before version 65, else the article's
        /// price of the key's price group (1 to 4).
        /// </summary>
        public int GetPrice() => Price_Obsolte != int.MinValue || DrinkArticle == null ? Price_Obsolte
            : PriceGroup switch { 1 => DrinkArticle.Price1InCent, 2 => DrinkArticle.Price2InCent, 3 => DrinkArticle.Price3InCent, 4 => DrinkArticle.Price4InCent, _ => 0 };

        public void SetParentId(int parentId)
        {
            ParentId = parentId;
        }

        public void SetDrinkArticle(DrinkArticle drinkArticle)
        {
            DrinkArticle = drinkArticle;
        }

        /// <summary>
        /// Hangs the key on the CAN node: its bus id becomes the parent id, and the main module
        /// (bus id 0) gives int.MinValue, the parent id of the main module's keys.
        /// </summary>
        public void SetCanNode(CanNode canNode)
        {
            SetCanNode(canNode, canNode == null || canNode.IsMainModule() ? Int32.MinValue : canNode.BusId);
        }

        public void SetCanNode(CanNode canNode, int parentId)
        {
            CanNode = canNode;
            ParentId = parentId;
        }

        /// <summary>
        /// Hangs the key on the device: the device id becomes the parent id.
        /// </summary>
        public void SetDevice(Device device)
        {
            Device = device;
            if (device != null)
            {
                ParentId = device.Id;
            }
        }

        /// <summary>
        /// Hangs the key on the scale: the scale id becomes the parent id.
        /// </summary>
        public void SetScale(Scale scale)
        {
            Scale = scale;
            if (scale != null)
            {
                ParentId = scale.Id;
            }
        }

        /// <summary>
        /// Bus id of the key's CAN node; 0 (the main module) for a key without one.
        /// </summary>
        public int GetBusId()
        {
            return CanNode == null ? 0 : CanNode.BusId;
        }

        /// <summary>
        /// False, with the reason, for a key of a CAN node type whose CAN node is not set.
        /// </summary>
        public bool TryResolveBusId(out int busId, out string errorMessage)
        {
            busId = GetBusId();
            errorMessage = null;
            if (CanNode == null && Device == null && Scale == null && NeedsCanNode())
            {
                errorMessage = "Key " + GetKeyNumberString() + ": no CAN node";
                return false;
            }
            return true;
        }

        private bool NeedsCanNode()
        {
            switch (Type)
            {
                case KeyTypeEnum.MODULE:
                case KeyTypeEnum.TAPPOOL:
                case KeyTypeEnum.TAP:
                case KeyTypeEnum.START:
                case KeyTypeEnum.CONTAINER:
                case KeyTypeEnum.NAVIGATION:
                case KeyTypeEnum.VNC_CASH:
                case KeyTypeEnum.SELF_INFO:
                    return true;
                default:
                    return false;
            }
        }

        public string GetBusIdDisplayText()
        {
            return CanNode == null ? "-" : CanNode.BusId.ToString();
        }

        /// <summary>
        /// Bus id and key number, e.g. "3.12".
        /// </summary>
        public string GetKeyNumberString()
        {
            return GetBusId().ToString() + "." + SequenceNumber.ToString();
        }

        public string GetDisplayKeyNumberString()
        {
            return Ausgabetexte.Keynumber + " " + GetKeyNumberString();
        }

        /// <summary>
        /// Key number, type and article, e.g. for the choice of a billing key.
        /// </summary>
        public string GetKeyExtendesDescription()
        {
            return GetKeyNumberString() + " " + Util.EnumTranslate(Type) + " " + (DrinkArticle == null ? string.Empty : DrinkArticle.DisplayMember);
        }

        /// <summary>
        /// A VNC cash key keeps its connection as JSON in Description.
        /// </summary>
        internal KeyVncConnection GetVncConnection(bool createIfNull)
        {
            return KeyVncConnection.FromJson(Description, createIfNull);
        }

        internal void SetVncConnection(KeyVncConnection keyVncConnection)
        {
            Description = KeyVncConnection.ToJson(keyVncConnection);
        }

        /// <summary>
        /// The clone has its own copy of the article and shares CAN node, device and scale.
        /// </summary>
        public static Key Clone(Key item)
        {
            if (item == null) { return null; }
            var clone = new Key(item.DBKey);
            clone.Update(item);
            clone.SetDrinkArticle(DrinkArticle.Clone(item.DrinkArticle));
            clone.SetCanNode(item.CanNode, item.ParentId);
            clone.Device = item.Device;
            clone.Scale = item.Scale;
            return clone;
        }

        public override bool Equals(object obj) => Equals(obj as Key);

        /// <summary>
        /// Article, CAN node, device and scale are compared by their keys.
        /// </summary>
        public bool Equals(Key other)
        {
            return other != null &&
                   Id == other.Id &&
                   ModuleNr == other.ModuleNr &&
                   Type == other.Type &&
                   ParentId == other.ParentId &&
                   SequenceNumber == other.SequenceNumber &&
                   Description == other.Description &&
                   Pieces == other.Pieces &&
                   PriceGroup == other.PriceGroup &&
                   Price_Obsolte == other.Price_Obsolte &&
                   Amount == other.Amount &&
                   CreditAutomode == other.CreditAutomode &&
                   SubCredit_Obsolete == other.SubCredit_Obsolete &&
                   ExtendedSettings == other.ExtendedSettings &&
                   _timeEnabled == other._timeEnabled &&
                   _timeDisabled == other._timeDisabled &&
                   ColorScheme == other.ColorScheme &&
                   DebitPermPauseMs == other.DebitPermPauseMs &&
                   DBUtilities.DBKeyEquals(DrinkArticle, other.DrinkArticle) &&
                   DBUtilities.DBKeyEquals(CanNode, other.CanNode) &&
                   DBUtilities.DBKeyEquals(Device, other.Device) &&
                   DBUtilities.DBKeyEquals(Scale, other.Scale);
        }

        public override int GetHashCode()
        {
            int hashCode = 1146478319;
            hashCode = hashCode * -1521134295 + Id.GetHashCode();
            hashCode = hashCode * -1521134295 + ModuleNr.GetHashCode();
            hashCode = hashCode * -1521134295 + Type.GetHashCode();
            hashCode = hashCode * -1521134295 + ParentId.GetHashCode();
            hashCode = hashCode * -1521134295 + SequenceNumber.GetHashCode();
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Description);
            hashCode = hashCode * -1521134295 + Pieces.GetHashCode();
            hashCode = hashCode * -1521134295 + PriceGroup.GetHashCode();
            hashCode = hashCode * -1521134295 + Price_Obsolte.GetHashCode();
            hashCode = hashCode * -1521134295 + Amount.GetHashCode();
            hashCode = hashCode * -1521134295 + CreditAutomode.GetHashCode();
            hashCode = hashCode * -1521134295 + SubCredit_Obsolete.GetHashCode();
            hashCode = hashCode * -1521134295 + ExtendedSettings.GetHashCode();
            hashCode = hashCode * -1521134295 + _timeEnabled.GetHashCode();
            hashCode = hashCode * -1521134295 + _timeDisabled.GetHashCode();
            hashCode = hashCode * -1521134295 + ColorScheme.GetHashCode();
            hashCode = hashCode * -1521134295 + DebitPermPauseMs.GetHashCode();
            hashCode = hashCode * -1521134295 + DBUtilities.GetHashCodeDBKey(DrinkArticle);
            hashCode = hashCode * -1521134295 + DBUtilities.GetHashCodeDBKey(CanNode);
            hashCode = hashCode * -1521134295 + DBUtilities.GetHashCodeDBKey(Device);
            hashCode = hashCode * -1521134295 + DBUtilities.GetHashCodeDBKey(Scale);
            return hashCode;
        }

        /// <summary>
        /// Copies the values, the parent id and the article, but neither Id nor the CAN node,
        /// device and scale links.
        /// </summary>
        internal void Update(Key other)
        {
            Type = other.Type;
            ParentId = other.ParentId;
            SequenceNumber = other.SequenceNumber;
            Description = other.Description;
            Pieces = other.Pieces;
            PriceGroup = other.PriceGroup;
            Price_Obsolte = other.Price_Obsolte;
            Amount = other.Amount;
            CreditAutomode = other.CreditAutomode;
            SubCredit_Obsolete = other.SubCredit_Obsolete;
            ExtendedSettings = other.ExtendedSettings;
            _timeEnabled = other._timeEnabled;
            _timeDisabled = other._timeDisabled;
            ColorScheme = other.ColorScheme;
            DebitPermPauseMs = other.DebitPermPauseMs;
            DrinkArticle = other.DrinkArticle;
        }

        internal override string GetTechnicalDescription()
        {
            return "Module " + ModuleNr.ToString() + " Key " + GetKeyNumberString() + " " + Type.ToString() + " Id:" + Id.ToString();
        }

        internal override string GetTopInfo()
        {
            return GetKeyNumberString();
        }

        internal override string GetMiddleInfo()
        {
            return string.IsNullOrEmpty(Description) ? DrinkArticle?.Name : Description;
        }

        internal override DBKey GetSortKey()
        {
            return new DBKey(ModuleNr, GetBusId(), SequenceNumber);
        }
    }
}

/*
 * Describes a scanner by its type, description, device interface and a ScannerParameter holding
 * PIN length, prefix handling and product preselection. The Id setter mirrors into Key1 of the
 * inherited database key, and the constructors start the parameters from an empty string, which
 * LoadParameter turns into defaults. ScannerParameter is kept as JSON: ToJson writes only values
 * that differ from the defaults and returns null when none do, and LoadParameter reads such text
 * back, filling in defaults for blank or "null" input. Scanner.Update copies another scanner's
 * values and then round-trips the parameters through that JSON, and Clone relies on Update for
 * everything except Id.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace ObsaTra.Model.Data
{
    [Serializable]
    public class Scanner : SmartProduct, IEquatable<Scanner>
    {
        private int _id;
        public int Id
        {
            get { return _id; }
            set { _id = value; _dBKey.Key1.KeyInt32 = value; }
        }
        public ScannerTypeEnum Type { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// JsonProperty lets the serializer set Interface despite its private setter; it starts as
        /// DeviceInterface.None() rather than null.
        /// </summary>
        [JsonProperty]
        public DeviceInterface Interface { get; private set; } = DeviceInterface.None();
        public ScannerParameter ScannerParameter;


        [JsonIgnore]
        public string DisplayMember => Description;

        /// <summary>
        /// Serial interfaces show "&lt;serial display&gt; - &lt;translated type&gt;"; every other
        /// interface shows the translated type alone.
        /// </summary>
        [JsonIgnore]
        public string DisplayMemberType => Interface.IsSerial ? $"{Interface.Serial.DisplayMember} - {Util.EnumTranslate(Type)}" : Util.EnumTranslate(Type);


        [Obsolete("Der parameterlose Konstruktor darf nicht verwendet werden. Nur für json")]
        public Scanner()
        {
            ModuleNr = short.MinValue;
            Id = int.MinValue;
            ScannerParameter = new ScannerParameter(string.Empty);
        }

        public Scanner(short moduleNr, int id)
        {
            ModuleNr = moduleNr;
            Id = id;
            ScannerParameter = new ScannerParameter(string.Empty);
        }

        public Scanner(short moduleNr, DBKey dBKey)
        {
            ModuleNr = moduleNr;
            Id = dBKey.Key1.KeyInt32;
            ScannerParameter = new ScannerParameter(string.Empty);
        }

        // clone
        public static Scanner? Clone(Scanner? item)
        {
            if (item == null) { return null; }
            // Update sets every value except the key; Id is assigned afterwards, which also
            // rewrites Key1 of the key.
            Scanner result = new Scanner(item.ModuleNr, item.DBKey);
            result.Update(item);
            result.Id = item.Id;
            return result;
        }


        internal void SetParameters(string parameters)
        {
            ScannerParameter.LoadParameter(parameters);
        }

        internal int GetPinLength()
        {
            // Only MANUAL_INPUT and BUTTON_INPUT scanners have a PIN length, and every other type
            // returns 0. A null parameter object is recreated first, and any exception while
            // reading is logged and yields 0.
            int pinLength;
            if (Type == ScannerTypeEnum.MANUAL_INPUT || Type == ScannerTypeEnum.BUTTON_INPUT)
            {
                try
                {
                    if (ScannerParameter == null) ScannerParameter = new ScannerParameter("0");
                    pinLength = ScannerParameter.PinLength;
                }
                catch (Exception e)
                {
                    LogWriter.Instance.Log(MessageType.ERROR, e.ToString());
                    pinLength = 0;
                }
            }
            else
            {
                return 0;
            }
            return pinLength;
        }

        public override bool Equals(object? obj) => Equals(obj as Scanner);

        /// <summary>
        /// Parameters and interface are compared by value through their own Equals; the same five
        /// values feed GetHashCode.
        /// </summary>
        public bool Equals(Scanner? other)
        {
            return other != null &&
                   Id == other.Id &&
                   Type == other.Type &&
                   Description == other.Description &&
                   ScannerParameter.Equals(other.ScannerParameter) &&
                   Interface.Equals(other.Interface);
        }

        public override int GetHashCode()
        {
            int hashCode = 858127038;
            hashCode = hashCode * -1521134295 + Id.GetHashCode();
            hashCode = hashCode * -1521134295 + Type.GetHashCode();
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Description);
            hashCode = hashCode * -1521134295 + ScannerParameter.GetHashCode();
            hashCode = hashCode * -1521134295 + Interface.GetHashCode();
            return hashCode;
        }

        /// <summary>
        /// After the four parameter values are copied, SetParameters reloads them from their own
        /// JSON, which normalizes them: ScannerTypeEnum returns to BARCODE, a null Prefix becomes
        /// empty, and CutPrefix survives only with a non-empty Prefix, because
        /// ShouldSerializeCutPrefix omits it otherwise. Example: empty Prefix, CutPrefix true and
        /// PinLength 4 give {"PinLength":4,"ProductPreselectionEnabled":true}, which loads back
        /// with CutPrefix false.
        /// </summary>
        internal void Update(Scanner scanner)
        {
            Type = scanner.Type;
            Description = scanner.Description;
            Interface = DeviceInterface.Clone(scanner.Interface);
            ScannerParameter.Update(scanner.ScannerParameter);
            SetParameters(scanner.ScannerParameter.ToJson());
        }

        internal void SetInterface(DeviceInterface deviceInterface)
        {
            // A null interface becomes DeviceInterface.None(); an Id still at int.MinValue marks a
            // scanner that has no stored Id yet.
            Interface = deviceInterface ?? DeviceInterface.None();
            if (Id == int.MinValue && Interface.Type == InterfaceBaseTypeEnum.USB)
            {
                ScannerParameter.CutPrefix = true; // Default für neue USB-Scanner
            }
        }

        internal override string GetTechnicalDescription()
        {
            return $"Scanner {Id} {Description}";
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
    }

    /// <summary>
    /// Scanner settings read from and written to JSON with Newtonsoft.Json, whose ShouldSerialize
    /// naming convention decides which members are written.
    /// </summary>
    public class ScannerParameter : IEquatable<ScannerParameter>
    {
        public int PinLength { get; set; }
        public string Prefix { get; set; }
        public bool CutPrefix { get; set; }
        public bool ProductPreselectionEnabled { get; set; } = true;
        public ScannerTypeEnum ScannerTypeEnum { get; set; }

        /// <summary>
        /// Prefix and CutPrefix are written only when a prefix exists, and ScannerTypeEnum is never
        /// written, so LoadParameter sets it itself.
        /// </summary>
        public bool ShouldSerializePrefix()
        {
            return !string.IsNullOrEmpty(Prefix);
        }
        public bool ShouldSerializeCutPrefix()
        {
            return !string.IsNullOrEmpty(Prefix);
        }
        public bool ShouldSerializeScannerTypeEnum()
        {
            return false;
        }

        public ScannerParameter()
        {
        }
        public ScannerParameter(string argParamStr)
        {
            LoadParameter(argParamStr);
        }

        public string ToJson()
        {
            // Returns null instead of JSON when every value is at its default, so default settings
            // produce no text at all.
            if (NoParameter())
            {
                return null;
            }
            return Newtonsoft.Json.JsonConvert.SerializeObject(this);
        }

        public void Update(ScannerParameter scannerParameter)
        {
            PinLength = scannerParameter.PinLength;
            Prefix = scannerParameter.Prefix;
            CutPrefix = scannerParameter.CutPrefix;
            ProductPreselectionEnabled = scannerParameter.ProductPreselectionEnabled;
        }

        public void LoadParameter(string json)
        {
            // ScannerTypeEnum is reset to BARCODE on every load because it never appears in the
            // JSON. Blank text, the literal "null" and a null deserialization result all give the
            // defaults, and malformed JSON throws from the deserializer without being caught here.
            ScannerTypeEnum = ScannerTypeEnum.BARCODE;
            if (string.IsNullOrWhiteSpace(json) || json == "null")
            {
                PinLength = 0;
                Prefix = String.Empty;
                CutPrefix = false;
                ProductPreselectionEnabled = true;
                return;
            }

            ScannerParameter? ScanParam = Newtonsoft.Json.JsonConvert.DeserializeObject<ScannerParameter>(json);
            if (ScanParam == null)
            {
                PinLength = 0;
                Prefix = String.Empty;
                CutPrefix = false;
                ProductPreselectionEnabled = true;
                return;
            }
            PinLength = ScanParam.PinLength;
            Prefix = ScanParam.Prefix;
            CutPrefix = ScanParam.CutPrefix;
            ProductPreselectionEnabled = ScanParam.ProductPreselectionEnabled;

            // A JSON object without Prefix leaves it null; it becomes an empty string, and
            // CutPrefix is cleared with it.
            if (Prefix == null)
            {
                Prefix = String.Empty;
                CutPrefix = false;
            }
        }

        /// <summary>
        /// ScannerTypeEnum takes no part in equality or the hash code.
        /// </summary>
        public bool Equals(ScannerParameter? other)
        {
            if (other == null)
            {
                return false;
            }
            return PinLength == other.PinLength
                && EqualityComparer<string>.Default.Equals(Prefix, other.Prefix)
                && CutPrefix == other.CutPrefix
                && ProductPreselectionEnabled == other.ProductPreselectionEnabled;
        }

        public override int GetHashCode()
        {
            int hashCode = 858127038;
            hashCode = hashCode * -1521134295 + PinLength.GetHashCode();
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Prefix);
            hashCode = hashCode * -1521134295 + CutPrefix.GetHashCode();
            hashCode = hashCode * -1521134295 + ProductPreselectionEnabled.GetHashCode();
            return hashCode;
        }

        private bool NoParameter()
        {
            // True for PinLength 0, no prefix, preselection on and any type other than
            // MANUAL_INPUT; CutPrefix is not checked.
            if (PinLength == 0 && string.IsNullOrEmpty(Prefix) && ProductPreselectionEnabled == true && ScannerTypeEnum != ScannerTypeEnum.MANUAL_INPUT)
            {
                return true;
            }
            return false;
        }

    }
}

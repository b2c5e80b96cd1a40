/*
 * Models a self-service point with its type, a raw JSON parameter string and optional links to a
 * lock display lock, a scanner and a remote point. SelfservicePoint keeps Parameters as text and
 * compares and hashes it through SelfservicePointParameter.LoadParameter, so the parsed content
 * counts, not the exact text. SelfservicePointParameter holds the known settings as nullable
 * values and keeps any other JSON keys in an extension dictionary, so they survive a round trip.
 * Its static helpers read, add or remove the PointType entry inside such a string. Clone copies
 * the point's own values through Update and clones each linked object.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ObsaTra.Model.Tools;
using System;
using System.Collections.Generic;

namespace ObsaTra.Model.Data
{
    [Serializable]
    public class SelfservicePoint : SmartProduct, IEquatable<SelfservicePoint>
    {
        private int _id;
        /// <summary>
        /// Id mirrors into Key1 of the inherited database key; int.MinValue means no Id yet, which
        /// DisplayMember and GetTechnicalDescription check for.
        /// </summary>
        public int Id
        {
            get { return _id; }
            set { _id = value; _dBKey.Key1.KeyInt32 = value; }
        }
        /// <summary>
        /// Raw JSON text that SelfservicePointParameter.LoadParameter parses; null or blank text
        /// parses as an empty parameter set.
        /// </summary>
        public string? Parameters { get; set; }
        public ServicePointType PointType { get; set; }

        // connections
        public LockDisplayLock? LockDisplayLock { get; private set; }
        public Scanner? Scanner { get; private set; }
        public SelfserviceRemotePoint? SelfserviceRemotePoint { get; private set; }

        // display
        [JsonIgnore]
        public string DisplayMember
        {
            // Prefers the remote point's description, then the Id, and falls back to
            // "SelfservicePoint ?" while Id is still int.MinValue.
            get
            {
                if (SelfserviceRemotePoint != null)
                {
                    return SelfserviceRemotePoint.Description; 
                }
                else if (Id != int.MinValue)
                {
                    return $"SelfservicePoint {Id}";
                }
                else
                {
                    return "SelfservicePoint ?";
                }
            }
        }


        [Obsolete("Der parameterlose Konstruktor darf nicht verwendet werden. Nur für json")]
        public SelfservicePoint()
        {
            ModuleNr = short.MinValue;
            Id = int.MinValue;
            PointType = ServicePointType.SCANNER;
        }

        public SelfservicePoint(short moduleNr)
        {
            ModuleNr = moduleNr;
            Id = int.MinValue;
            PointType = ServicePointType.SCANNER;
        }

        public SelfservicePoint(short moduleNr, int id)
        {
            ModuleNr = moduleNr;
            Id = id;
            PointType = ServicePointType.SCANNER;
        }

        // clone
        public static SelfservicePoint? Clone(SelfservicePoint? item)
        {
            if (item == null) { return null; }
            // Update copies Parameters and PointType, and the linked objects are then cloned, so
            // the copy shares none of them with the source.
            SelfservicePoint result = new SelfservicePoint(item.ModuleNr, item.Id);
            result.Update(item);
            result.LockDisplayLock = Data.LockDisplayLock.Clone(item.LockDisplayLock);
            result.Scanner = Data.Scanner.Clone(item.Scanner);
            result.SelfserviceRemotePoint = Data.SelfserviceRemotePoint.Clone(item.SelfserviceRemotePoint);
            result.Parameters = item.Parameters;
            result.PointType = item.PointType;
            return result;
        }

        public override bool Equals(object? obj) => Equals(obj as SelfservicePoint);

        /// <summary>
        /// Parameters are compared after parsing, so the same keys in another order or with other
        /// spacing are equal, and unknown keys do not matter. Linked objects are compared with
        /// their own Equals.
        /// </summary>
        public bool Equals(SelfservicePoint? other)
        {
            return other != null
                && Id == other.Id
                && PointType == other.PointType
                && SelfservicePointParameter.LoadParameter(Parameters).Equals(SelfservicePointParameter.LoadParameter(other.Parameters))
                && EqualityComparer<LockDisplayLock?>.Default.Equals(LockDisplayLock, other.LockDisplayLock)
                && EqualityComparer<Scanner?>.Default.Equals(Scanner, other.Scanner)
                && EqualityComparer<SelfserviceRemotePoint?>.Default.Equals(SelfserviceRemotePoint, other.SelfserviceRemotePoint);
        }

        /// <summary>
        /// Uses only Id, PointType and the parsed parameters, a subset of what Equals compares, so
        /// equal points still hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            int hashCode = 858127038;
            hashCode = hashCode * -1521134295 + Id.GetHashCode();
            hashCode = hashCode * -1521134295 + PointType.GetHashCode();
            hashCode = hashCode * -1521134295 + SelfservicePointParameter.LoadParameter(Parameters).GetHashCode();
            return hashCode;
        }

        internal void Update(SelfservicePoint selfservicePoint)
        {
            Parameters = selfservicePoint.Parameters;
            PointType = selfservicePoint.PointType;
        }

        internal void SetLockDisplayLock(LockDisplayLock? lockDisplayLock)
        {
            LockDisplayLock = lockDisplayLock;
        }

        internal void SetSelfserviceRemotePoint(SelfserviceRemotePoint? remoteSelfservicePoint)
        {
            SelfserviceRemotePoint = remoteSelfservicePoint;
        }

        internal void SetScanner(Scanner? scanner)
        {
            Scanner = scanner;
        }

        internal override string GetTechnicalDescription()
        {
            // Example: ModuleNr 3 and Id 7 give "Module: 03, SelfservicePoint 7", because D2 pads
            // the module number to two digits.
            return Id == int.MinValue? "SelfservicePoint ?" : $"Module: {ModuleNr.ToString("D2")}, SelfservicePoint {Id}";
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
            // Example: lock short text L and scanner description S give "L  (S)", with "?" in
            // place of L when no lock is linked; without a scanner the result is empty even if a
            // lock is linked.
            string display;
            if (LockDisplayLock != null)
            {
                display = LockDisplayLock.GetShortDescription();
            }
            else
            {
                display = $"?";
            }
            if(Scanner != null)
            {
                display = $"{display}  ({Scanner.Description})";
            }
            else
            {
                display = "";
            }
            return display;
        }
    }

    public class SelfservicePointParameter : IEquatable<SelfservicePointParameter>
    {
        /// <summary>
        /// Every setting is nullable, so a missing key stays null and ToJson leaves it out again.
        /// </summary>
        [JsonProperty("PointType")]
        public int? PointType { get; set; }
        [JsonProperty("InitialButtonPage")]
        public int? InitialButtonPage { get; set; }
        [JsonProperty("AgeRestriction")]
        public bool? AgeRestriction { get; set; }
        [JsonProperty("ZvtMinimumAge")]
        public int? ZvtMinimumAge { get; set; }
        [JsonProperty("CategoryA")]
        public bool? CategoryA { get; set; }
        [JsonProperty("CategoryB")]
        public bool? CategoryB { get; set; }
        [JsonProperty("CategoryC")]
        public bool? CategoryC { get; set; }
        [JsonProperty("UniposBranchcode")]
        public string? UniposBranchcode { get; set; }
        [JsonProperty("InactiveTimeoutSeconds")]
        public int? InactiveTimeoutSeconds { get; set; }

        [JsonIgnore]
        public IDictionary<string, JToken> UnknownParameters { get { return unknownParameters; } }

        /// <summary>
        /// JsonExtensionData collects JSON keys that have no matching property when reading and
        /// writes them back when serializing, so settings unknown to this class are kept.
        /// </summary>
        [JsonExtensionData]
        private IDictionary<string, JToken> unknownParameters = new Dictionary<string, JToken>();


        public SelfservicePointParameter()
        {
        }

        internal void TakeUnknownParametersFrom(SelfservicePointParameter source)
        {
            // Copies the source's unknown keys into this object's dictionary through
            // JsonUnknownParameters.CopyTo; a null source passes null as the first argument.
            JsonUnknownParameters.CopyTo(source?.UnknownParameters, unknownParameters);
        }

        public static SelfservicePointParameter LoadParameter(string json)
        {
            // Never returns null: blank text, a JSON null and any JsonException all yield an empty
            // parameter set.
            if (string.IsNullOrWhiteSpace(json))
            {
                return new SelfservicePointParameter();
            }

            try
            {
                return JsonConvert.DeserializeObject<SelfservicePointParameter>(json) ?? new SelfservicePointParameter();
            }
            catch (JsonException)
            {
                return new SelfservicePointParameter();
            }
        }

        public string ToJson()
        {
            // Null settings are left out, so an empty set with no unknown keys serializes as {}.
            JsonSerializerSettings settings = new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Ignore
            };
            return JsonConvert.SerializeObject(this, settings);
        }

        public string? ToJsonOrNull()
        {
            // Gives null instead of "{}" when nothing is set, unknown keys included.
            if (!IsEmpty())
            {
                return ToJson();
            }
            return null;
        }

        public static ServicePointType ReadPointType(string? json)
        {
            // A missing PointType reads as enum value 0.
            return (ServicePointType)(LoadParameter(json).PointType ?? 0);
        }

        public static bool ContainsPointType(string? json)
        {
            return LoadParameter(json).PointType.HasValue;
        }

        public static string? EmbedPointType(string? json, ServicePointType pointType)
        {
            // Always returns JSON, even for blank input: for a type whose value is 2, null input
            // gives {"PointType":2}. Other settings and unknown keys are kept.
            SelfservicePointParameter parameter = LoadParameter(json);
            parameter.PointType = (int)pointType;
            return parameter.ToJson();
        }

        public static string? StripPointType(string? json)
        {
            // Example: {"PointType":1,"InitialButtonPage":3} becomes {"InitialButtonPage":3},
            // while {"PointType":1} alone becomes null.
            SelfservicePointParameter parameter = LoadParameter(json);
            parameter.PointType = null;
            return parameter.ToJsonOrNull();
        }

        public bool IsEmpty()
        {
            // Unlike Equals, this also counts unknown keys, so a set that holds only unknown keys
            // is not empty.
            return unknownParameters.Count == 0
                && AgeRestriction == null
                && CategoryA == null
                && CategoryB == null
                && CategoryC == null
                && InactiveTimeoutSeconds == null
                && InitialButtonPage == null
                && PointType == null
                && ZvtMinimumAge == null
                && UniposBranchcode == null;
        }

        public override bool Equals(object? obj) => Equals(obj as SelfservicePointParameter);

        public bool Equals(SelfservicePointParameter? other)
        {
            // Unknown keys take no part in equality or the hash code.
            return other != null
                && AgeRestriction == other.AgeRestriction
                && CategoryA == other.CategoryA
                && CategoryB == other.CategoryB
                && CategoryC == other.CategoryC
                && InactiveTimeoutSeconds == other.InactiveTimeoutSeconds
                && InitialButtonPage == other.InitialButtonPage
                && PointType == other.PointType
                && ZvtMinimumAge == other.ZvtMinimumAge
                && UniposBranchcode == other.UniposBranchcode;
        }

        public override int GetHashCode()
        {
            int hashCode = -1521134295;
            hashCode = hashCode * -1521134295 + EqualityComparer<bool?>.Default.GetHashCode(AgeRestriction);
            hashCode = hashCode * -1521134295 + EqualityComparer<bool?>.Default.GetHashCode(CategoryA);
            hashCode = hashCode * -1521134295 + EqualityComparer<bool?>.Default.GetHashCode(CategoryB);
            hashCode = hashCode * -1521134295 + EqualityComparer<bool?>.Default.GetHashCode(CategoryC);
            hashCode = hashCode * -1521134295 + EqualityComparer<int?>.Default.GetHashCode(InactiveTimeoutSeconds);
            hashCode = hashCode * -1521134295 + EqualityComparer<int?>.Default.GetHashCode(InitialButtonPage);
            hashCode = hashCode * -1521134295 + EqualityComparer<int?>.Default.GetHashCode(PointType);
            hashCode = hashCode * -1521134295 + EqualityComparer<int?>.Default.GetHashCode(ZvtMinimumAge);
            // A null UniposBranchcode is hashed as an empty string.
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(UniposBranchcode ?? string.Empty);
            return hashCode;
        }

        /// <summary>
        /// Bounds for InitialButtonPage values.
        /// </summary>
        public const int InitialButtonPageMin = 0;
        public const int InitialButtonPageMax = 20;
        public const int ZvtMinimumAgeOff = 0;

        public const int InactiveTimeoutSecondsDefault = 30;
    }
}

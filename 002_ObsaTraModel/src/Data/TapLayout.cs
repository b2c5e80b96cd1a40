using System;
using System.Collections.Generic;

using Newtonsoft.Json;

#nullable enable

namespace ObsaTra.Model.Data
{
    /// <summary>
    /// Configuration of one tap position in a dispense module. Module number and Id are mirrored
    /// into the inherited database key, so both setters must stay the only way to change them.
    /// Unset numeric fields hold int.MinValue rather than zero.
    /// </summary>
    [Serializable]
    public class TapLayout : SmartProduct, IEquatable<TapLayout>
    {
        #region fields
        /// <summary>
        /// Kept separately from the base module number; the setter writes both so that reads
        /// through either type agree.
        /// </summary>
        private short _module;
        private int _id;
        #endregion

        #region properties
        /// <summary>
        /// Gets or sets the dispensemodule number.
        /// </summary>
        public new short ModuleNr
        {
            // Returns the local copy, not the base value, so the two stay equal only while every
            // write goes through this setter.
            get => _module;
            set
            {
                // All three writes are needed: the local field, the database key and the base
                // property. Skipping the key write would make equality and lookups by key use a
                // stale module number.
                _module = value;
                _dBKey.ModuleNr = value;
                base.ModuleNr = value;
            }
        }
        /// <summary>
        /// Gets or sets the Kielachsen id.
        /// </summary>
        public int Id
        {
            // The Id is the first key part of the database key; setting it here keeps the key and
            // the property in step.
            get => _id;
            set
            {
                _id = value;
                _dBKey.Key1.KeyInt32 = value;
            }
        }
        /// <summary>
        /// Gets or sets the layout type.
        /// </summary>
        public TapLayoutTypeEnum Type { get; set; }
        /// <summary>
        /// Gets or sets the Empty Correction in ml.
        /// </summary>
        public int EmptyCorrectionMl { get; set; }
        /// <summary>
        /// Gets or sets the valve group id.
        /// </summary>
        public int MixValveGroupId { get; set; }
        /// <summary>
        /// Gets the DrinkArticle in case of a mix.
        /// </summary>
        public DrinkArticle? MixArticle { get; private set; }
        /// <summary>
        /// Gets the flow counter of this tap layout position in case of a flow counter
        /// controlled tap position.
        /// </summary>
        public FlowCounter? FlowCounter { get; private set; }
        /// <summary>
        /// Gets the empty indicator of this tap layout position in case of an empty indicator
        /// controlled tap position.
        /// </summary>
        public EmptyIndicator? EmptyIndicator { get; private set; }
        /// <summary>
        /// Gets the valve for this tap layout position.
        /// </summary>
        public Valve? Valve { get; private set; }
        /// <summary>
        /// Gets the tap pool of this tap layout position.
        /// </summary>
        public TapPool? TapPool { get; private set; }
        /// <summary>
        /// Gets or sets the line length in mm.
        /// </summary>
        public int LineLengthMm { get; set; }
        /// <summary>
        /// Gets or sets the line diameter in 10 * mm.
        /// </summary>
        public int LineDiameterMm10 { get; set; }
        /// <summary>
        /// Gets the line volume in litres.
        /// </summary>
        public double VolumeLiter
        {
            get
            {
                // int.MinValue marks a line length or diameter that was never set. The volume is
                // then reported as zero instead of a huge negative number.
                if (LineLengthMm == int.MinValue || LineDiameterMm10 == int.MinValue)
                    return 0.0d;
                // The diameter is stored in tenths of a millimetre, so it is divided by 10 and
                // then halved for the radius. For example, 95 gives 9.5 mm, so r = 4.75 mm.
                var r = (LineDiameterMm10 / 10.0d) / 2.0d;

                // The result is in mm³ divided by 10^6, which is litres. For example, r = 4.75 mm
                // and length 10000 mm give π·22.5625·10000/1e6 ≈ 0.709 l.
                return Math.PI * r * r * LineLengthMm / 1e6d;
            }
        }
        /// <summary>
        /// Gets the display text of the valve including its control type.
        /// </summary>
        public string DisplayMemberValve
        {
            get
            {
                // Without a valve it falls back to the general display name. With a valve, the
                // suffix shows whether the position is flow counter controlled or time controlled.
                if (Valve != null)
                {
                    string text = Valve.DisplayMember;
                    if (FlowCounter != null)
                        text = text + "    (DFZ) " + FlowCounter.Name;
                    else
                        text = text + "    " + Ausgabetexte.ZeitsteuerungAktiv;
                    return text;
                }
                return DisplayMember;
            }
        }
        /// <summary>
        /// Gets the valve group id as text, empty if not set.
        /// </summary>
        public string DisplayMixValveGroupId
        {
            get
            {
                // int.MinValue means no valve group is set; the UI shows an empty field instead of
                // the sentinel number.
                if (MixValveGroupId == int.MinValue)
                    return "";
                return MixValveGroupId.ToString();
            }
        }
        /// <summary>
        /// Gets the display name.
        /// </summary>
        public string DisplayMember
        {
            get => GetDisplayName();
        }
        #endregion

        #region constructors
        [Obsolete("Der parameterlose Konstruktor darf nicht verwendet werden. Nur für json")]
        public TapLayout() { }

        /// <summary>
        /// Newtonsoft.Json uses this constructor so that the references with private setters can be
        /// filled during deserialization. Scalar properties are set afterwards through their
        /// setters.
        /// </summary>
        [JsonConstructor]
        private TapLayout(Valve? valve, FlowCounter? flowCounter,
                          EmptyIndicator? emptyIndicator, TapPool? tapPool)
        {
            Valve = valve;
            FlowCounter = flowCounter;
            EmptyIndicator = emptyIndicator;
            TapPool = tapPool;
        }

        public TapLayout(short moduleNr)
        {
            // All numeric settings start as int.MinValue, meaning not set. The volume, the texts
            // and the group display all test for this sentinel.
            ModuleNr = moduleNr;
            Id = int.MinValue;
            EmptyCorrectionMl = int.MinValue;
            MixValveGroupId = int.MinValue;
            MixArticle = null;
            LineLengthMm = int.MinValue;
            LineDiameterMm10 = int.MinValue;
        }

        public TapLayout(short moduleNr, int id)
        {
            // The order of Id and ModuleNr does not matter here, because each setter writes its
            // own part of the key.
            Id = id;
            ModuleNr = moduleNr;
            EmptyCorrectionMl = int.MinValue;
            MixValveGroupId = int.MinValue;
            MixArticle = null;
            LineLengthMm = int.MinValue;
            LineDiameterMm10 = int.MinValue;
        }

        public TapLayout(DBKey dBKey)
        {
            // The module number and Id are taken from the key and written back through the
            // setters, so the key of this instance is rebuilt from them.
            ModuleNr = dBKey.ModuleNr;
            Id = dBKey.Key1.KeyInt32;
            EmptyCorrectionMl = int.MinValue;
            MixValveGroupId = int.MinValue;
            MixArticle = null;
            LineLengthMm = int.MinValue;
            LineDiameterMm10 = int.MinValue;
        }

        /// <summary>
        /// Erzeugt einen TapLayout-Platzhalter für eine Pause.
        /// Zum Erkennen einer Pause reicht es, die folgende Bedingung zu
        /// prüfen: TapLayout.Type == TapLayoutTypeEnum.INVALD.
        /// </summary>
        /// <param name="moduleNr">The module number.</param>
        internal static TapLayout CreatePausePlaceholder(short moduleNr)
        {
            // Id -1 together with type INVALD marks a pause. The doc comment names Type as the
            // sufficient check, so other code must not rely on the Id alone.
            return new TapLayout(moduleNr, -1)
            { Type = TapLayoutTypeEnum.INVALD };
        }
        #endregion

        #region methods

        /// <summary>
        /// Gets the line length in meters as string for the UI.
        /// Returns empty string if no line length is available.
        /// </summary>
        internal string GetLineLengthText()
        {
            // The sentinel gives an empty string. Otherwise millimetres become metres with one
            // decimal; for example, 12345 gives "12.3" (the separator depends on the current
            // culture).
            if (LineLengthMm != int.MinValue)
                return (LineLengthMm / 1000.0d).ToString("0.0");
            else
                return "";
        }

        /// <summary>
        /// Gets the line diameter in mm as string for the UI.
        /// Returns empty string if no line diameter is available.
        /// </summary>
        internal string GetLineDiameterText()
        {
            // Tenths of a millimetre become millimetres with up to two decimals; for example, 95
            // gives "9.5" and 100 gives "10".
            if (LineDiameterMm10 != int.MinValue)
                return (LineDiameterMm10 / 10.0d).ToString("0.##");
            else
                return "";
        }
        /// <summary>
        /// Parses a numeric UI input for geometry.
        /// </summary>
        internal static bool TryParseGeometryInput(string text, out double value)
        {
            return Util.TryParseInput(text, out value);
        }
        /// <summary>
        /// Converts metres (UI) to mm (DB).
        /// </summary>
        internal static int LineLengthMetersToMm(double lineLengthM)
        {
            // This is the inverse of GetLineLengthText. Rounding to the nearest millimetre means
            // 1.2345 m becomes 1235 (Math.Round uses banker's rounding on exact .5). A very large
            // input overflows the int cast.
            return (int)Math.Round(lineLengthM * 1000.0d);
        }
        /// <summary>
        /// Converts mm diameter (UI) to 10*mm (DB).
        /// </summary>
        internal static int LineDiameterMmToMm10(double diameterMm)
        {
            // For example, 9.46 mm gives 94.6, which rounds to 95 tenths.
            return (int)Math.Round(diameterMm * 10.0d);
        }
        /// <summary>
        /// Clones a TapLayout.
        /// </summary>
        /// <param name="item">The object to clone</param>
        /// <returns>A new object with the same value.</returns>
        public static TapLayout Clone(TapLayout item)
        {
            // Null input gives null even though the return type is not nullable.
            if (item == null)
                return null;

            // Scalars are copied through Update. The linked objects are shared references, not
            // copies, so changing them through the clone also changes the original.
            TapLayout tapLayout = new TapLayout(item.ModuleNr, item.Id);
            tapLayout.Update(item);
            tapLayout.FlowCounter = item.FlowCounter;
            tapLayout.Valve = item.Valve;
            tapLayout.EmptyIndicator = item.EmptyIndicator;
            tapLayout.TapPool = item.TapPool;
            tapLayout.MixArticle = item.MixArticle;
            
            return tapLayout;
        }
        #endregion

        #region IEquatable

        /// <summary>
        /// object.Equals override using IEquatable implementation.
        /// </summary>
        /// <param name="obj">The other object.</param>
        /// <returns>true if the objects are equal, otherwise false.</returns>
        public override bool Equals(object obj)
        {
            return Equals(obj as TapLayout);
        }

        /// <summary>
        /// IEquatable implementation.
        /// </summary>
        /// <param name="other">The other object.</param>
        /// <returns>true if the objects are equal, otherwise false.</returns>
        public bool Equals(TapLayout other)
        {
            // References are compared by database key only, so two layouts pointing to different
            // versions of the same valve still count as equal. EqualsDeep compares the objects
            // fully.
            return other != null &&
                   ModuleNr == other.ModuleNr &&
                   Id == other.Id &&
                   Type == other.Type &&
                   DBUtilities.DBKeyEquals(FlowCounter, other.FlowCounter) &&
                   DBUtilities.DBKeyEquals(EmptyIndicator, other.EmptyIndicator) &&
                   DBUtilities.DBKeyEquals(Valve, other.Valve) &&
                   DBUtilities.DBKeyEquals(TapPool, other.TapPool) &&
                   DBUtilities.DBKeyEquals(MixArticle, other.MixArticle) &&
                   MixValveGroupId == other.MixValveGroupId &&
                   EmptyCorrectionMl == other.EmptyCorrectionMl &&
                   LineLengthMm == other.LineLengthMm &&
                   LineDiameterMm10 == other.LineDiameterMm10;
        }

        /// <summary>
        /// Deep equality comparison.
        /// </summary>
        /// <param name="other">The other object.</param>
        /// <returns>true if the objects are equal, otherwise false.</returns>
        public bool EqualsDeep(TapLayout other)
        {
            // Uses each referenced type's own Equals. This can differ from Equals in the key-only
            // check, and GetHashCode follows the key-based Equals only.
            return other != null &&
                   ModuleNr == other.ModuleNr &&
                   Id == other.Id &&
                   Type == other.Type &&
                   EqualityComparer<FlowCounter>.Default.Equals(FlowCounter, other.FlowCounter) &&
                   EqualityComparer<EmptyIndicator>.Default.Equals(EmptyIndicator, other.EmptyIndicator) &&
                   EqualityComparer<Valve>.Default.Equals(Valve, other.Valve) &&
                   EqualityComparer<TapPool>.Default.Equals(TapPool, other.TapPool) &&
                   EqualityComparer<DrinkArticle>.Default.Equals(MixArticle, other.MixArticle) &&
                   MixValveGroupId == other.MixValveGroupId &&
                   EmptyCorrectionMl == other.EmptyCorrectionMl &&
                   LineLengthMm == other.LineLengthMm &&
                   LineDiameterMm10 == other.LineDiameterMm10;
        }

        /// <summary>
        /// object.GetHashCode override.
        /// </summary>
        /// <returns>Returns the hash code value for this object.</returns>
        public override int GetHashCode()
        {
            // The hash combines the same fields that Equals compares, with references hashed by
            // key. This keeps equal objects with equal hashes; a field added to Equals must be
            // added here too.
            int hashCode = -1674113703;
            hashCode = hashCode * -1521134295 + ModuleNr.GetHashCode();
            hashCode = hashCode * -1521134295 + Id.GetHashCode();
            hashCode = hashCode * -1521134295 + Type.GetHashCode();
            hashCode = hashCode * -1521134295 + DBUtilities.GetHashCodeDBKey(FlowCounter);
            hashCode = hashCode * -1521134295 + DBUtilities.GetHashCodeDBKey(EmptyIndicator);
            hashCode = hashCode * -1521134295 + DBUtilities.GetHashCodeDBKey(Valve);
            hashCode = hashCode * -1521134295 + DBUtilities.GetHashCodeDBKey(TapPool);
            hashCode = hashCode * -1521134295 + DBUtilities.GetHashCodeDBKey(MixArticle);
            hashCode = hashCode * -1521134295 + MixValveGroupId.GetHashCode();
            hashCode = hashCode * -1521134295 + EmptyCorrectionMl.GetHashCode();
            hashCode = hashCode * -1521134295 + LineLengthMm.GetHashCode();
            hashCode = hashCode * -1521134295 + LineDiameterMm10.GetHashCode();
            return hashCode;
        }
        #endregion

        #region IDBMember

        /// <summary>
        /// Converts the TapLayout member into its display name.
        /// </summary>
        /// <returns>The display name.</returns>
        public string GetDisplayName()
        {
            // Order of preference: the flow counter name (only for TAP_POOL), then the valve name,
            // then the SPECIAL marker, then the Id.
            if (Type == TapLayoutTypeEnum.TAP_POOL && FlowCounter != null)
                return FlowCounter.Name;
            else if (Valve != null)
                return Valve.Name;
            else if(Type == TapLayoutTypeEnum.SPECIAL)
                return "SPECIAL";

            else
                return "TapLayout " + _id;
        }
        #endregion

        internal void Update(TapLayout tapLayout)
        {
            // Copies scalar settings and the mix article only. Module number, Id and the valve,
            // counter, indicator and pool links stay unchanged.
            Type = tapLayout.Type;
            MixValveGroupId = tapLayout.MixValveGroupId;
            MixArticle = tapLayout.MixArticle;
            EmptyCorrectionMl = tapLayout.EmptyCorrectionMl;
            LineLengthMm = tapLayout.LineLengthMm;
            LineDiameterMm10 = tapLayout.LineDiameterMm10;
        }

        /// <summary>
        /// Lists the names of settings in which a duplicate of this position differs. The flow
        /// counter and empty indicator are compared by CAN address, not by key.
        /// </summary>
        internal List<string> GetDomainDuplicateDifferences(TapLayout duplicate)
        {
            List<string> differences = new List<string>();

            if (!EqualCanAddressOrBothNull(FlowCounter, duplicate.FlowCounter))
                differences.Add(Ausgabetexte.FlowCounter);

            // If both sides have an empty indicator and either one is a subscriber, the indicator
            // is not reported as different. Otherwise they must match by CAN address or both be
            // null.
            if (!(EmptyIndicator != null &&
                  duplicate.EmptyIndicator != null &&
                  (EmptyIndicator.IsSubscriber ||
                   duplicate.EmptyIndicator.IsSubscriber)) &&
                   !EqualCanAddressOrBothNull(EmptyIndicator, duplicate.EmptyIndicator))
            {
                differences.Add(Ausgabetexte.EmptyIndicator);
            }

            if (MixValveGroupId != duplicate.MixValveGroupId)
                differences.Add(Ausgabetexte.ValveGroup);

            if (LineLengthMm != duplicate.LineLengthMm)
                differences.Add(Ausgabetexte.LineLengthMm);

            if (LineDiameterMm10 != duplicate.LineDiameterMm10)
                differences.Add(Ausgabetexte.LineDiameterMm10);

            return differences;
        }

        private static bool EqualCanAddressOrBothNull(SmartCanAddress smartCanAddress,
                                                      SmartCanAddress other)
        {
            // One null and one not null counts as different; two nulls count as equal.
            if (smartCanAddress is null || other is null)
                return smartCanAddress is null && other is null;

            return smartCanAddress.EqaulCanAddress(other);
        }

        internal void SetFlowCounter(FlowCounter flowCounter)
        {
            FlowCounter = flowCounter;
        }

        internal void SetEmptyIndicator(EmptyIndicator emptyIndicator)
        {
            EmptyIndicator = emptyIndicator;
        }

        internal void SetValve(Valve valve)
        {
            Valve = valve;
        }

        internal void SetTapPool(TapPool tapPool)
        {
            TapPool = tapPool;
        }

        internal void SetMixArticle(DrinkArticle drinkArticle)
        {
            MixArticle = drinkArticle;
        }

        internal override string GetTechnicalDescription()
        {
            return "TapLayout " + Id;
        }
    }
}

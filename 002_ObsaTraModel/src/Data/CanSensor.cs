/*
 * Holds the configuration of one CAN-bus sensor: its identity and database key, display settings,
 * four calibration points, warning and error limits with delays and hysteresis, and the valves to
 * signal on a breach. CalcDigitsFrom, DigitsToBar and BarToDigits convert between physical values
 * and raw digits by piecewise linear interpolation. Each picks the first calibration segment whose
 * upper point covers the input. Clone builds a fresh instance, deep-copies the CAN node and domain
 * state, lets Update copy the settings, and then swaps in cloned valves. Equals and GetHashCode
 * cover identity and settings, and GetPayloadDifferences turns differing settings into display
 * labels.
 */
using System;
using System.Collections.Generic;

namespace ObsaTra.Model.Data;

/// <summary>
/// Represents a generic sensor device connected via CAN bus.
/// <para>
/// Combines all data for a sensor regardless of its type.
/// Handles physical calibration, alarm thresholds, reporting configuration, and signal triggering.
/// </para>
/// </summary>
[System.Serializable]
public class CanSensor : SmartCanAddress, IEquatable<CanSensor>
{
    /// <summary>
    /// Backing field for Id, read directly by GetHashCode.
    /// </summary>
    private int _id;

    public int Id
    {
        get { return _id; }
        // Every write also stores the value in Key1 of the inherited _dBKey, so the database key
        // follows Id; the node constructor uses int.MinValue here for a sensor with no assigned
        // Id.
        set
        {
            _id = value;
            _dBKey.Key1.KeyInt32 = value;
        }
    }

    public string Text { get; set; }

    /// <summary>
    /// Encoded display selection: GetDisplayIdSet parses it and SetDisplayIdSet re-encodes it, and
    /// both working constructors start it at "0".
    /// </summary>
    public string DisplayIds { get; set; }

    /// <summary>
    /// Gets the parsed <see cref="DisplayIdSet"/> from the <see cref="DisplayIds"/> string.
    /// </summary>
    public DisplayIdSet GetDisplayIdSet() => DisplayIdSet.Parse(DisplayIds);

    /// <summary>
    /// Sets the <see cref="DisplayIds"/> from a <see cref="DisplayIdSet"/> (encodes to the string format).
    /// </summary>
    public void SetDisplayIdSet(DisplayIdSet displayIdSet) => DisplayIds = displayIdSet.Encode();

    public int RepeatIntervalSeconds { get; set; }

    public SensorTypeEnum SensorTypeEnum { get; set; }

    /// <summary>
    /// Encoded display format.
    /// </summary>
    public int Format { get; set; }

    /// <summary>
    /// Display unit (e.g., "mbar").
    /// </summary>
    public string Unit { get; set; }

    public string Info { get; set; }

    // Calibration Points (Linear Interpolation)
    public int CalPoint1Raw { get; set; }
    /// <summary>
    /// Each calibration point pairs a raw reading with its physical value. The conversions below
    /// skip a segment unless its physical end is greater than its start (CalcDigitsFrom,
    /// BarToDigits) or its raw ends differ (DigitsToBar).
    /// </summary>
    public double CalPoint1Phys { get; set; }

    public int CalPoint2Raw { get; set; }
    public double CalPoint2Phys { get; set; }

    public int CalPoint3Raw { get; set; }
    public double CalPoint3Phys { get; set; }

    public int CalPoint4Raw { get; set; }
    public double CalPoint4Phys { get; set; }

    /// <summary>
    /// OffsetUnits and Factor take no part in the conversions in this class; they are only copied,
    /// compared and hashed here.
    /// </summary>
    public double OffsetUnits { get; set; }
    public double Factor { get; set; }


    #region Limits and Hysteresis

    public double LimitWarnLower { get; set; }
    public double LimitWarnHigher { get; set; }

    public double LimitErrorLower { get; set; }
    public double LimitErrorHigher { get; set; }

    /// <summary>
    /// Delays are in whole seconds, one for each limit level.
    /// </summary>
    public int LimitWarnDelaySeconds { get; set; }
    public int LimitErrorDelaySeconds { get; set; }

    /// <summary>
    /// Starts at 1.0 in the module/Id constructor but stays 0 in the CAN-node constructor.
    /// </summary>
    public double Hysteresis { get; set; }

    #endregion

    #region Signaling

    /// <summary>
    /// Valve to trigger on WARN level breach.
    /// </summary>
    public Valve WarnSignValve
    {
        get { return _warnSignValve; }
        private set
        {
            // A null valve is stored as the NoSignalOutput placeholder, so Clone can detect "no
            // output" by reference instead of by null.
            if (value is null)
            {
                _warnSignValve = SysPlaceholder.NoSignalOutput;
                return;
            }
            _warnSignValve = value;
        }
    }

    /// <summary>
    /// Valve to trigger on ERROR level breach.
    /// </summary>
    public Valve ErrorSignValve
    {
        get { return _errorSignValve; }
        private set
        {
            // Same null-to-placeholder rule as WarnSignValve.
            if (value is null)
            {
                _errorSignValve = SysPlaceholder.NoSignalOutput;
                return;
            }
            _errorSignValve = value;
        }
    }

    /// <summary>
    /// Checked by GetButtonInfo, which appends the disabled label, and by GetPayloadDifferences.
    /// </summary>
    public bool Disabled { get; set; }

    #endregion

    [Newtonsoft.Json.JsonIgnore]
    public string DisplayMember
    {
        get
        {
            // Example: BusId 3, Number 7, Text "Oil" gives "(3.7) Oil"; with no bus address and
            // Number int.MinValue the result is "(?._) Oil".
            string txt = "(";
            if (HasBusAddress)
            {
                txt += BusId.ToString();
            }
            else
            {
                txt += "?";
            }
            // int.MinValue marks a number that was never set and is shown as "_".
            if (Number == int.MinValue)
            {
                txt += "._) " + Text;
            }
            else
            {
                txt += "." + Number.ToString() + ") " + Text;
            }
            return txt;
        }
    }

    /// <summary>
    /// These initializers run before any constructor body, so the valves hold the placeholder even
    /// while an instance is being deserialized.
    /// </summary>
    private Valve _warnSignValve = SysPlaceholder.NoSignalOutput;
    private Valve _errorSignValve = SysPlaceholder.NoSignalOutput;

    [Obsolete("Der parameterlose Konstruktor darf nicht verwendet werden. Nur für json")]
    public CanSensor()
    {
        WarnSignValve = SysPlaceholder.NoSignalOutput;
        ErrorSignValve = SysPlaceholder.NoSignalOutput;
    }

    /// <summary>
    /// Defaults: a KTY-81 temperature type, the default sensor text, Hysteresis and Factor of 1.0,
    /// and no signal valves. Clone calls this constructor and then overwrites these defaults
    /// through Update.
    /// </summary>
    public CanSensor(short moduleNr, int id)
    {
        ModuleNr = moduleNr;
        Id = id;

        DisplayIds = "0";
        Text = Ausgabetexte.TempSenDefaultTxt;
        SensorTypeEnum = SensorTypeEnum.TEMPERATURE_KTY_81;
        Hysteresis = 1.0;
        Factor = 1.0;
        WarnSignValve = SysPlaceholder.NoSignalOutput;
        ErrorSignValve = SysPlaceholder.NoSignalOutput;

        // Each sensor gets its own domain state for its module, and SetUsabilityMulti is called on
        // it right away.
        SetModuleDomainState(new Model.Domain.ModuleDomainState(ModuleNr));
        GetModuleDomainState().SetUsabilityMulti();
    }

    /// <summary>
    /// Creates a sensor attached to a CAN node. Id stays int.MinValue, Text stays null and
    /// Hysteresis stays 0.
    /// </summary>
    public CanSensor(CanNode canNode, int number, SensorTypeEnum sensorTypeEnum)
    {
        ModuleNr = canNode.ModuleNr;
        // Going through the Id setter also writes int.MinValue into the database key.
        Id = int.MinValue;
        SetCanNode(canNode);
        SensorTypeEnum = sensorTypeEnum;
        Number = number;
        DisplayIds = "0";
        Factor = 1.0;
        WarnSignValve = SysPlaceholder.NoSignalOutput;
        ErrorSignValve = SysPlaceholder.NoSignalOutput;
        Disabled = false;

        SetModuleDomainState(new Model.Domain.ModuleDomainState(ModuleNr));
        GetModuleDomainState().SetUsabilityMulti();
    }

    /// <summary>
    /// Example with a "bar" unit and points (0 raw, 0), (1000, 1), (2000, 2), (3000, 3): an input
    /// of 1500 becomes 1.5, fails the first test (1.5 &gt; 1), passes the second, and gives 1000 +
    /// 1000 * 0.5 / 1 = 1500 digits.
    /// </summary>
    public int CalcDigitsFrom(double setValueMbar)
    {
        // Any unit other than "mbar" (case-insensitive), including a null Unit, divides the input
        // by 1000 before interpolating.
        if (!string.Equals(this.Unit, "mbar", StringComparison.OrdinalIgnoreCase))
        {
            setValueMbar /= 1000.0;
        }

        int digitsSetValue = 0;


        // There is no lower bound, so inputs below CalPoint1Phys extrapolate along the first
        // segment. Inputs above CalPoint4Phys extrapolate along the last.
        if (setValueMbar <= CalPoint2Phys && CalPoint2Phys > CalPoint1Phys)
        {
            // The (int) cast truncates toward zero, so fractional digits are dropped rather than
            // rounded.
            digitsSetValue = CalPoint1Raw + (int)((CalPoint2Raw - CalPoint1Raw) * (setValueMbar - CalPoint1Phys) / (CalPoint2Phys - CalPoint1Phys));
        }
        else if (setValueMbar <= CalPoint3Phys && CalPoint3Phys > CalPoint2Phys)
        {
            digitsSetValue = CalPoint2Raw + (int)((CalPoint3Raw - CalPoint2Raw) * (setValueMbar - CalPoint2Phys) / (CalPoint3Phys - CalPoint2Phys));
        }
        else if (CalPoint4Phys > CalPoint3Phys)
        {
            digitsSetValue = CalPoint3Raw + (int)((CalPoint4Raw - CalPoint3Raw) * (setValueMbar - CalPoint3Phys) / (CalPoint4Phys - CalPoint3Phys));
        }

        // Stays 0 when no segment has a rising physical value, for example when all four points
        // are zero.
        return digitsSetValue;
    }

    /// <summary>
    /// Inverse of BarToDigits on the same points. With points (0, 0), (1000, 1), (2000, 2), (3000,
    /// 3), digits 2500 fail the first two raw tests and give 2 + 1 * 500 / 1000 = 2.5.
    /// </summary>
    public double DigitsToBar(int digits)
    {
        // Linear interpolation: Convert raw digits back to physical bar
        if (digits <= CalPoint2Raw && CalPoint2Raw != CalPoint1Raw)
        {
            return CalPoint1Phys + (CalPoint2Phys - CalPoint1Phys) * (digits - CalPoint1Raw) / (CalPoint2Raw - CalPoint1Raw);
        }
        else if (digits <= CalPoint3Raw && CalPoint3Raw != CalPoint2Raw)
        {
            return CalPoint2Phys + (CalPoint3Phys - CalPoint2Phys) * (digits - CalPoint2Raw) / (CalPoint3Raw - CalPoint2Raw);
        }
        else if (CalPoint4Raw != CalPoint3Raw)
        {
            return CalPoint3Phys + (CalPoint4Phys - CalPoint3Phys) * (digits - CalPoint3Raw) / (CalPoint4Raw - CalPoint3Raw);
        }
        // Returned when all four raw values are equal, so no segment can be used.
        return 0.0;
    }

    /// <summary>
    /// Same segment choice and truncation as CalcDigitsFrom, but with no unit scaling: the input is
    /// used as it stands.
    /// </summary>
    public int BarToDigits(double bar)
    {
        // Reverse interpolation: Convert bar back to raw digits
        if (bar <= CalPoint2Phys && CalPoint2Phys > CalPoint1Phys)
        {
            return CalPoint1Raw + (int)((CalPoint2Raw - CalPoint1Raw) * (bar - CalPoint1Phys) / (CalPoint2Phys - CalPoint1Phys));
        }
        else if (bar <= CalPoint3Phys && CalPoint3Phys > CalPoint2Phys)
        {
            return CalPoint2Raw + (int)((CalPoint3Raw - CalPoint2Raw) * (bar - CalPoint2Phys) / (CalPoint3Phys - CalPoint2Phys));
        }
        else if (CalPoint4Phys > CalPoint3Phys)
        {
            return CalPoint3Raw + (int)((CalPoint4Raw - CalPoint3Raw) * (bar - CalPoint3Phys) / (CalPoint4Phys - CalPoint3Phys));
        }
        return 0;
    }

    /// <summary>
    /// Returns null for null input. Otherwise the result shares no CAN node, domain state or valve
    /// object with item, except the NoSignalOutput placeholder.
    /// </summary>
    public static CanSensor Clone(CanSensor item)
    {
        if (item is null)
        {
            return null;
        }

        // The constructor defaults (text, type, hysteresis) are overwritten a few lines further
        // down by Update.
        CanSensor result = new CanSensor(item.ModuleNr, item.Id);
        if (item.CanNode != null)
        {
            result.SetCanNode(CanNode.Clone(item.CanNode));
        }
        result.SetModuleDomainState(Model.Domain.ModuleDomainState.Clone(item.GetModuleDomainState()));
        result.Number = item.Number;

        // Update copies everything else but keeps the cloned CAN node; the share data is copied
        // on its own. Update takes over item's valve references, so the valve clones are set
        // after it.
        result.CopyShare(item);
        result.Update(item, false);
        // The placeholder is kept by identity rather than cloned, so reference checks against
        // NoSignalOutput still work on the copy.
        result.WarnSignValve = ReferenceEquals(item.WarnSignValve, SysPlaceholder.NoSignalOutput) ? SysPlaceholder.NoSignalOutput : Valve.Clone(item.WarnSignValve);
        result.ErrorSignValve = ReferenceEquals(item.ErrorSignValve, SysPlaceholder.NoSignalOutput) ? SysPlaceholder.NoSignalOutput : Valve.Clone(item.ErrorSignValve);

        return result;
    }

    public override bool Equals(object obj) => Equals(obj as CanSensor);

    /// <summary>
    /// With incCanNode false, only the settings are copied, and the node, Number and share data
    /// stay as they are. Id and ModuleNr are never copied. The valve references are taken over as
    /// they stand, not cloned.
    /// </summary>
    internal void Update(CanSensor canSensor, bool incCanNode)
    {
        if (incCanNode)
        {
            this.CopyCanNode(canSensor);
            this.Number = canSensor.Number;
            this.CopyShare(canSensor);
        }
        this.SensorTypeEnum = canSensor.SensorTypeEnum;
        this.Text = canSensor.Text;
        this.DisplayIds = canSensor.DisplayIds;
        this.RepeatIntervalSeconds = canSensor.RepeatIntervalSeconds;
        this.Format = canSensor.Format;
        this.Unit = canSensor.Unit;
        this.Info = canSensor.Info;

        this.CalPoint1Phys = canSensor.CalPoint1Phys;
        this.CalPoint1Raw = canSensor.CalPoint1Raw;

        this.CalPoint2Phys = canSensor.CalPoint2Phys;
        this.CalPoint2Raw = canSensor.CalPoint2Raw;

        this.CalPoint3Phys = canSensor.CalPoint3Phys;
        this.CalPoint3Raw = canSensor.CalPoint3Raw;

        this.CalPoint4Phys = canSensor.CalPoint4Phys;
        this.CalPoint4Raw = canSensor.CalPoint4Raw;

        this.OffsetUnits = canSensor.OffsetUnits;
        this.Factor = canSensor.Factor;
        this.LimitWarnLower = canSensor.LimitWarnLower;
        this.LimitWarnHigher = canSensor.LimitWarnHigher;
        this.LimitWarnDelaySeconds = canSensor.LimitWarnDelaySeconds;

        this.LimitErrorLower = canSensor.LimitErrorLower;
        this.LimitErrorHigher = canSensor.LimitErrorHigher;

        this.LimitErrorDelaySeconds = canSensor.LimitErrorDelaySeconds;
        this.Hysteresis = canSensor.Hysteresis;
        // These go through the private setters, so a null source valve becomes the placeholder.
        this.WarnSignValve = canSensor.WarnSignValve;
        this.ErrorSignValve = canSensor.ErrorSignValve;
        this.Disabled = canSensor.Disabled;
    }

    /// <summary>
    /// Returns one display label for each payload setting that differs from source, in a fixed
    /// order, and an empty list when none differ. Id, CAN node, Number and the valves are not
    /// compared.
    /// </summary>
    internal List<string> GetPayloadDifferences(CanSensor source)
    {
        List<string> result = new List<string>();
        if (SensorTypeEnum != source.SensorTypeEnum)
        {
            result.Add(Ausgabetexte.Typ);
        }
        if (Text != source.Text)
        {
            result.Add(Ausgabetexte.Description);
        }
        if (Info != source.Info)
        {
            result.Add(Ausgabetexte.Info);
        }
        if (DisplayIds != source.DisplayIds)
        {
            result.Add(Ausgabetexte.EmptyMessageDisplays);
        }
        if (RepeatIntervalSeconds != source.RepeatIntervalSeconds)
        {
            result.Add(Ausgabetexte.Repeat);
        }
        if (Format != source.Format)
        {
            result.Add(Ausgabetexte.Format);
        }
        if (Unit != source.Unit) 
        {
            result.Add(Ausgabetexte.Unit); 
        }
        // Any change among the eight calibration values adds the single Calibration label only
        // once.
        if (CalPoint1Raw != source.CalPoint1Raw || CalPoint1Phys != source.CalPoint1Phys ||
            CalPoint2Raw != source.CalPoint2Raw || CalPoint2Phys != source.CalPoint2Phys ||
            CalPoint3Raw != source.CalPoint3Raw || CalPoint3Phys != source.CalPoint3Phys ||
            CalPoint4Raw != source.CalPoint4Raw || CalPoint4Phys != source.CalPoint4Phys)
        {
            result.Add(Ausgabetexte.Calibration); 
        }
        if (OffsetUnits != source.OffsetUnits)
        {
            result.Add(Ausgabetexte.OffsetDegrees);
        }
        if (Hysteresis != source.Hysteresis)
        {
            result.Add(Ausgabetexte.Hysteresis);
        }
        if (LimitWarnHigher != source.LimitWarnHigher)
        {
            result.Add(Ausgabetexte.LimitWarnDegreesHigher);
        }
        if (LimitErrorHigher != source.LimitErrorHigher)
        {
            result.Add(Ausgabetexte.LimitErrorDegreesHigher);
        }
        if (LimitWarnLower != source.LimitWarnLower)
        {
            result.Add(Ausgabetexte.LimitWarnDegreesLower);
        }
        if (LimitErrorLower != source.LimitErrorLower)
        {
            result.Add(Ausgabetexte.LimitErrorDegreesLower);
        }
        if (LimitWarnDelaySeconds != source.LimitWarnDelaySeconds)
        {
            // The delay labels are built by joining the Delay text and the limit text with a
            // space.
            result.Add(Ausgabetexte.Delay + " " + Ausgabetexte.LimitWarnDegrees);
        }
        if (LimitErrorDelaySeconds != source.LimitErrorDelaySeconds)
        {
            result.Add(Ausgabetexte.Delay + " " + Ausgabetexte.LimitErrorDegrees);
        }
        if (Disabled != source.Disabled)
        {
            result.Add(Ausgabetexte.SensorDisplayMessageDisabled);
        }
        return result;
    }

    /// <summary>
    /// Goes through the private setter, so passing null stores NoSignalOutput.
    /// </summary>
    internal void SetWarnSignValve(Valve valve)
    {
        WarnSignValve = valve;
    }

    internal void SetErrorSignValve(Valve valve)
    {
        ErrorSignValve = valve;
    }

    /// <summary>
    /// Subscriber status is checked first, so a subscriber with a bus address is still described by
    /// its source.
    /// </summary>
    internal override string GetTechnicalDescription()
    {
        if (IsSubscriber)
        {
            return "CanSensor Subscripe: " + GetSourceDescription();
        }
        if (HasBusAddress)
        {
            return "CanSensor " + BusId.ToString() + "." + Number.ToString();
        }
        return "CanSensor with missing CanNode";
    }

    internal override string GetTopInfo()
    {
        if (HasBusAddress)
        {
            return Text;
        }
        return "no Name";
    }

    /// <summary>
    /// Example: BusId 3, Number 7, disabled gives "3.7 (" + the Disabled text + ")"; without a bus
    /// address it gives "? " + the Number label + " 7".
    /// </summary>
    internal override string GetButtonInfo()
    {
        if (IsSubscriber)
        {
            return GetSourceDescription();
        }
        if (HasBusAddress)
        {
            string suffixDisabled = BusId.ToString() + "." + Number.ToString();
            return Disabled ? suffixDisabled + " (" + Ausgabetexte.Disabled + ")" : suffixDisabled;
        }
        return "? " + Ausgabetexte.Number + " " + Number.ToString();
    }

    /// <summary>
    /// A sensor without a bus address gets an empty key with neither part set; otherwise the key
    /// sorts by BusId, then Number.
    /// </summary>
    internal override DBKey GetSortKey()
    {
        DBKey dBKey = new DBKey();
        if (this.HasBusAddress == true)
        {
            dBKey.SetKey1(new KeyElement(this.BusId));
            dBKey.SetKey2(new KeyElement(this.Number));
        }
        return dBKey;
    }

    /// <summary>
    /// The CAN node and both valves are compared by database key, not by value, and share data is
    /// compared through ShareEquals. ModuleNr is not part of the comparison.
    /// </summary>
    public bool Equals(CanSensor other)
    {
        return other != null &&
               this.Id == other.Id &&
               DBUtilities.DBKeyEquals(this.CanNode, other.CanNode) &&
               this.SensorTypeEnum == other.SensorTypeEnum &&
               this.Number == other.Number &&
               this.Text == other.Text &&
               this.DisplayIds == other.DisplayIds &&
               this.RepeatIntervalSeconds == other.RepeatIntervalSeconds &&
               this.ShareEquals(other) &&
               this.Format == other.Format &&
               this.Unit == other.Unit &&
               this.Info == other.Info &&
               this.CalPoint1Raw == other.CalPoint1Raw &&
               this.CalPoint1Phys == other.CalPoint1Phys &&
               this.CalPoint2Raw == other.CalPoint2Raw &&
               this.CalPoint2Phys == other.CalPoint2Phys &&
               this.CalPoint3Raw == other.CalPoint3Raw &&
               this.CalPoint3Phys == other.CalPoint3Phys &&
               this.CalPoint4Raw == other.CalPoint4Raw &&
               this.CalPoint4Phys == other.CalPoint4Phys &&
               this.OffsetUnits == other.OffsetUnits &&
               this.Factor == other.Factor &&
               this.LimitWarnLower == other.LimitWarnLower &&
               this.LimitWarnHigher == other.LimitWarnHigher &&
               this.LimitErrorLower == other.LimitErrorLower &&
               this.LimitErrorHigher == other.LimitErrorHigher &&
               this.LimitWarnDelaySeconds == other.LimitWarnDelaySeconds &&
               this.LimitErrorDelaySeconds == other.LimitErrorDelaySeconds &&
               this.Hysteresis == other.Hysteresis &&
               DBUtilities.DBKeyEquals(this.WarnSignValve, other.WarnSignValve) &&
               DBUtilities.DBKeyEquals(this.ErrorSignValve, other.ErrorSignValve) &&
               this.Disabled == other.Disabled;
    }

    /// <summary>
    /// Mixes each field in turn with a multiply-and-add step, relying on int overflow wrapping in
    /// an unchecked context.
    /// </summary>
    public override int GetHashCode()
    {
        int hashCode = 666603675;
        hashCode = hashCode * -1521134295 + _id.GetHashCode();
        hashCode = hashCode * -1521134295 + Id.GetHashCode();
        hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Text);
        hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(DisplayIds);
        hashCode = hashCode * -1521134295 + RepeatIntervalSeconds.GetHashCode();
        hashCode = hashCode * -1521134295 + GetShareHashCode();
        hashCode = hashCode * -1521134295 + SensorTypeEnum.GetHashCode();
        hashCode = hashCode * -1521134295 + Format.GetHashCode();
        hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Unit);
        hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Info);
        hashCode = hashCode * -1521134295 + CalPoint1Raw.GetHashCode();
        hashCode = hashCode * -1521134295 + CalPoint1Phys.GetHashCode();
        hashCode = hashCode * -1521134295 + CalPoint2Raw.GetHashCode();
        hashCode = hashCode * -1521134295 + CalPoint2Phys.GetHashCode();
        hashCode = hashCode * -1521134295 + CalPoint3Raw.GetHashCode();
        hashCode = hashCode * -1521134295 + CalPoint3Phys.GetHashCode();
        hashCode = hashCode * -1521134295 + CalPoint4Raw.GetHashCode();
        hashCode = hashCode * -1521134295 + CalPoint4Phys.GetHashCode();
        hashCode = hashCode * -1521134295 + OffsetUnits.GetHashCode();
        hashCode = hashCode * -1521134295 + Factor.GetHashCode();
        hashCode = hashCode * -1521134295 + LimitWarnLower.GetHashCode();
        hashCode = hashCode * -1521134295 + LimitWarnHigher.GetHashCode();
        hashCode = hashCode * -1521134295 + LimitErrorLower.GetHashCode();
        hashCode = hashCode * -1521134295 + LimitErrorHigher.GetHashCode();
        hashCode = hashCode * -1521134295 + LimitWarnDelaySeconds.GetHashCode();
        hashCode = hashCode * -1521134295 + LimitErrorDelaySeconds.GetHashCode();
        hashCode = hashCode * -1521134295 + Hysteresis.GetHashCode();
        // A null valve adds 0, although the setters normally store the placeholder instead of
        // null.
        hashCode = hashCode * -1521134295 + (WarnSignValve?.GetHashCode() ?? 0);
        hashCode = hashCode * -1521134295 + (ErrorSignValve?.GetHashCode() ?? 0);
        hashCode = hashCode * -1521134295 + Disabled.GetHashCode();

        return hashCode;
    }
}

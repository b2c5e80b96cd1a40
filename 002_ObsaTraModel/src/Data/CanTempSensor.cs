/*
 * Models a temperature sensor on a CAN node with offset, factor, a single warning limit and a
 * single error limit; the type is marked obsolete. The two working constructors set the defaults
 * and a per-module domain state. Clone deep-copies the node and state and then uses Update to copy
 * the settings. Equals and GetHashCode cover the same fields, and the description and sort-key
 * methods check whether a CAN node is present before they read BusId.
 */
using System;
using System.Collections.Generic;

namespace ObsaTra.Model.Data;

/// <summary>
/// Repräsentiert einen Temperatursensor am CAN-Bus.
/// </summary>
[System.Serializable]
[Obsolete("Veraltet: CanTempSensor wird nur bis DB-Version 62.0.0 unterstützt und ist ab 63.0.0 durch CanSensor ersetzt. Ab DB 63 liefern GetCanTempSensorCtl() und CrtCanTempSensorFactory() null. Für neue Funktionen CanSensor / CanSensorCtl verwenden.")]
public class CanTempSensor : SmartCanAddress, IEquatable<CanTempSensor>
{
    /// <summary>
    /// Backing field for Id; the setter also stores the value in the database key.
    /// </summary>
    private int _id;

    public int Id
    {
        get { return _id; }
        set
        {
            _id = value;

            // Keeps Key1 of the database key equal to Id on every assignment.
            _dBKey.Key1.KeyInt32 = value;
        }
    }

    public string Text { get; set; }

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

    public double OffsetDegrees { set; get; }

    public double Factor { set; get; }

    public double LimitWarnDegrees { get; set; }

    public double LimitErrorDegrees { get; set; }

    [System.Obsolete("Der parameterlose Konstruktor darf nicht verwendet werden. Nur für json")]
    public CanTempSensor() { }

    public CanTempSensor(short moduleNr, int id)
    {
        ModuleNr = moduleNr;
        Id = id;

        // Unlike CanSensor, the default display selection here is "-1".
        DisplayIds = "-1";
        Text = Ausgabetexte.TempSenDefaultTxt;
        Factor = 1.0;

        SetModuleDomainState(new Model.Domain.ModuleDomainState(ModuleNr));
        GetModuleDomainState().SetUsabilityMulti();
    }

    /// <summary>
    /// The node constructor also sets defaults for the repeat interval and the limits, which the
    /// module/Id constructor leaves at 0.
    /// </summary>
    public CanTempSensor(CanNode canNode, int number)
    {
        ModuleNr = canNode.ModuleNr;
        Id = int.MinValue;
        SetCanNode(canNode);
        Number = number;
        Text = Ausgabetexte.TempSenDefaultTxt;
        DisplayIds = "-1";
        // Defaults: report every 300 seconds, warn at 5.0 and signal an error at 8.0.
        RepeatIntervalSeconds = 300;
        Factor = 1.0;
        LimitWarnDegrees = 5.0;
        LimitErrorDegrees = 8.0;

        SetModuleDomainState(new Model.Domain.ModuleDomainState(ModuleNr));
        GetModuleDomainState().SetUsabilityMulti();
    }

    /// <summary>
    /// Deep copy of node and domain state; Update then copies only the settings and keeps the
    /// cloned node, because incCanNode is false.
    /// </summary>
    public static CanTempSensor Clone(CanTempSensor item)
    {
        if (item is null)
        {
            return null;
        }

        // The constructor resets Text, DisplayIds and Factor, but Update overwrites them with
        // item's values.
        CanTempSensor result = new CanTempSensor(item.ModuleNr, item.Id);
        result.SetCanNode(CanNode.Clone(item.CanNode));
        result.SetModuleDomainState(Model.Domain.ModuleDomainState.Clone(item.GetModuleDomainState()));
        result.Number = item.Number;

        result.Update(item, false);

        return result;
    }

    public override bool Equals(object obj) => Equals(obj as CanTempSensor);

    /// <summary>
    /// Unlike CanSensor.Equals, this also compares ModuleNr; the CAN node is compared by database
    /// key only.
    /// </summary>
    public bool Equals(CanTempSensor other)
    {
        return other != null &&
               this.ModuleNr == other.ModuleNr &&
               this.Id == other.Id &&
               DBUtilities.DBKeyEquals(this.CanNode, other.CanNode) &&
               this.Number == other.Number &&
               this.Text == other.Text &&
               this.DisplayIds == other.DisplayIds &&
               this.RepeatIntervalSeconds == other.RepeatIntervalSeconds &&
               this.OffsetDegrees == other.OffsetDegrees &&
               this.Factor == other.Factor &&
               this.LimitWarnDegrees == other.LimitWarnDegrees &&
               this.LimitErrorDegrees == other.LimitErrorDegrees;
    }

    /// <summary>
    /// Hashes the CAN node by its database key to match the key comparison in Equals.
    /// </summary>
    public override int GetHashCode()
    {
        int hashCode = -421938205;
        hashCode = hashCode * -1521134295 + ModuleNr.GetHashCode();
        hashCode = hashCode * -1521134295 + Id.GetHashCode();
        hashCode = hashCode * -1521134295 + DBUtilities.GetHashCodeDBKey(this.CanNode);
        hashCode = hashCode * -1521134295 + Number.GetHashCode();
        hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Text);
        hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(DisplayIds);
        hashCode = hashCode * -1521134295 + RepeatIntervalSeconds.GetHashCode();
        hashCode = hashCode * -1521134295 + OffsetDegrees.GetHashCode();
        hashCode = hashCode * -1521134295 + Factor.GetHashCode();
        hashCode = hashCode * -1521134295 + LimitWarnDegrees.GetHashCode();
        hashCode = hashCode * -1521134295 + LimitErrorDegrees.GetHashCode();
        return hashCode;
    }

    /// <summary>
    /// With incCanNode true, the source's CanNode object is attached by reference, not cloned. Id
    /// and ModuleNr are never copied.
    /// </summary>
    internal void Update(CanTempSensor canTempSensors, bool incCanNode)
    {
        if (incCanNode)
        {
            this.SetCanNode(canTempSensors.CanNode);
            this.Number = canTempSensors.Number;
        }
        this.Text = canTempSensors.Text;
        this.DisplayIds = canTempSensors.DisplayIds;
        this.RepeatIntervalSeconds = canTempSensors.RepeatIntervalSeconds;
        this.OffsetDegrees = canTempSensors.OffsetDegrees;
        this.Factor = canTempSensors.Factor;
        this.LimitWarnDegrees = canTempSensors.LimitWarnDegrees;
        this.LimitErrorDegrees = canTempSensors.LimitErrorDegrees;
    }

    internal override string GetTechnicalDescription()
    {
        if (this.CanNode != null)
        {
            return "CanTempSensor " + this.BusId.ToString() + "." + this.Number.ToString();
        }
        return "CanTempSensor with missing CanNode";
    }

    internal override string GetTopInfo()
    {
        if (this.CanNode != null)
        {
            return Text;
        }
        return "no Name";
    }

    /// <summary>
    /// Example: BusId 3 and Number 7 give "(3 T 7) " followed by the node's Description.
    /// </summary>
    internal override string GetButtonInfo()
    {
        if (this.CanNode != null)
        {
            return "(" + this.BusId.ToString() + " T " + this.Number.ToString() + ") " + CanNode.Description;
        }
        return "? " + Ausgabetexte.Number + " " + this.Number.ToString();
    }

    /// <summary>
    /// Without a CAN node the key stays empty; otherwise it sorts by BusId, then Number.
    /// </summary>
    internal override DBKey GetSortKey()
    {
        DBKey dBKey = new DBKey();
        if (this.CanNode != null)
        {
            dBKey.SetKey1(new KeyElement(this.BusId));
            dBKey.SetKey2(new KeyElement(this.Number));
        }
        return dBKey;
    }

}

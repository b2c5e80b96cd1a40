/*
 * Describes one cash register connection: network and serial interfaces, protocol, flags, timeout,
 * transfer mode, the receipt-parser list and the InforCash settings. The Id setter keeps the
 * database key in step with Id. Clone first uses Update to copy the scalar settings, then replaces
 * the references Update copied with deep clones. Equals compares nested objects and the parser
 * list by value, while GetHashCode reduces them to key hashes and a count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace ObsaTra.Model.Data;

[System.Serializable]
public class Cash : SmartProduct, IEquatable<Cash>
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

    public NetworkInterface NetworkInterface { get; set; }

    public SerialInterface SerialInterface { get; set; }

    public string Description { get; set; }

    public CashEntryProtocolEnum Protocol { get; set; }

    public int Flags { get; set; }

    public int TimeoutMs { get; set; }

    /// <summary>
    /// 0: keine Übermittlung 1: unidirektionale Übermittlung 2: bidirektionle Übermittlung
    /// </summary>
    public int Mode { get; set; }

    public bool ForwardBon { get; set; }

    public bool PrintTicket { get; set; }

    /// <summary>
    /// Excluded from JSON, so an instance built by the parameterless constructor keeps InforCash
    /// null.
    /// </summary>
    [JsonIgnore]
    public InforCash InforCash { get; set; }

    /// <summary>
    /// Excluded from JSON as well; every constructor starts it as an empty list, never null.
    /// </summary>
    [JsonIgnore]
    public List<BonParserCash> BonParser { get; set; }

    [System.Obsolete("Der parameterlose Konstruktor darf nicht verwendet werden. Nur für json")]
    public Cash()
    {
        this.BonParser = new List<BonParserCash>();
        // Both ModuleNr and Id start at their type's minimum value until JSON fills them.
        this.ModuleNr = short.MinValue;
        this.Id = int.MinValue;

    }

    public Cash(short moduleNr)
    {
        this.BonParser = new List<BonParserCash>();
        this.ModuleNr = moduleNr;
        this.Id = int.MinValue;
    }

    public Cash(short moduleNr, int id)
    {
        this.BonParser = new List<BonParserCash>();
        this.ModuleNr = moduleNr;
        this.Id = id;
    }

    public static Cash Clone(Cash item)
    {
        if (item is null)
        {
            return null;
        }
        Cash result = new Cash(item.ModuleNr);
        // Update also assigns item's BonParser list and InforCash by reference; both are replaced
        // by clones further down, so the copy shares neither with item.
        result.Update(item);
        result.Id = item.Id;
        result.NetworkInterface = Data.NetworkInterface.Clone(item.NetworkInterface);
        result.SerialInterface = Data.SerialInterface.Clone(item.SerialInterface);
        result.InforCash = Data.InforCash.Clone(item.InforCash);
        // Each parser is cloned on its own into a new list, in the original order.
        result.BonParser = new List<BonParserCash>();
        foreach (BonParserCash b in item.BonParser)
        {
            result.BonParser.Add(BonParserCash.Clone(b));
        }

        return result;
    }

    public override bool Equals(object obj) => Equals(obj as Cash);

    public bool Equals(Cash other)
    {
        // The parser lists are equal when both are null, or when both have equal elements in the
        // same order, compared with each parser's own Equals.
        return other != null &&
            this.Id == other.Id &&
            this.Description == other.Description &&
            this.Protocol == other.Protocol &&
            this.Flags == other.Flags &&
            this.TimeoutMs == other.TimeoutMs &&
            this.Mode == other.Mode &&
            this.ForwardBon == other.ForwardBon &&
            this.PrintTicket == other.PrintTicket &&
            EqualityComparer<InforCash>.Default.Equals(this.InforCash, other.InforCash) &&
            EqualityComparer<NetworkInterface>.Default.Equals(this.NetworkInterface, other.NetworkInterface) &&
            EqualityComparer<SerialInterface>.Default.Equals(this.SerialInterface, other.SerialInterface) &&
            ((this.BonParser == null && other.BonParser == null) || (this.BonParser != null && other.BonParser != null && this.BonParser.SequenceEqual(other.BonParser)));
    }

    /// <summary>
    /// Nested objects are hashed by database key and the parser list by its element count, while
    /// Equals compares them by value.
    /// </summary>
    public override int GetHashCode()
    {
        int hashCode = -629081366;
        hashCode = hashCode * -1521134295 + Id.GetHashCode();
        hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Description);
        hashCode = hashCode * -1521134295 + Protocol.GetHashCode();
        hashCode = hashCode * -1521134295 + Flags.GetHashCode();
        hashCode = hashCode * -1521134295 + TimeoutMs.GetHashCode();
        hashCode = hashCode * -1521134295 + Mode.GetHashCode();
        hashCode = hashCode * -1521134295 + ForwardBon.GetHashCode();
        hashCode = hashCode * -1521134295 + PrintTicket.GetHashCode();
        hashCode = hashCode * -1521134295 + DBUtilities.GetHashCodeDBKey(InforCash);
        hashCode = hashCode * -1521134295 + DBUtilities.GetHashCodeDBKey(NetworkInterface);
        hashCode = hashCode * -1521134295 + DBUtilities.GetHashCodeDBKey(SerialInterface);
        hashCode = hashCode * -1521134295 + (BonParser?.Count ?? 0).GetHashCode();
        return hashCode;
    }

    /// <summary>
    /// Copies the settings but not Id or the two interfaces, which are set through
    /// SetNetworkInterface and SetSerialInterface. Called on its own, it leaves both objects
    /// sharing one parser list and one InforCash.
    /// </summary>
    internal void Update(Cash cashes)
    {
        this.Description = cashes.Description;
        this.Protocol = cashes.Protocol;
        this.Flags = cashes.Flags;
        this.TimeoutMs = cashes.TimeoutMs;
        this.Mode = cashes.Mode;
        this.ForwardBon = cashes.ForwardBon;
        this.PrintTicket = cashes.PrintTicket;
        this.BonParser = cashes.BonParser;
        this.InforCash = cashes.InforCash;
    }

    internal void SetNetworkInterface(NetworkInterface networkInterface)
    {
        this.NetworkInterface = networkInterface;
    }

    internal void SetSerialInterface(SerialInterface serialInterface)
    {
        this.SerialInterface = serialInterface;
    }

    internal override string GetTechnicalDescription()
    {
        return "Cash " + this.Description;
    }

    internal override string GetTopInfo()
    {
        return Description;
    }

}

/*
 * Links one cash system, the IP address it currently uses and a printer into a single record. Its
 * database key is made from three parts: Key1 from the cash system's Id, Key2 from CashIp and Key3
 * from the printer's Id, each refreshed by its setter. Equals compares the linked objects by
 * database key and EqualsDeep compares them by value.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace ObsaTra.Model.Data;

[Serializable]
public class CashTicketPrinter : SmartProduct, IEquatable<CashTicketPrinter>
{
    private Cash _cash;
    /// <summary>
    /// Aktuell mit IP-Adresse belegtes Cash-System
    /// </summary>
    private string _cashIp;
    private Printer _printer;

    public Cash Cash
    {
        get
        {
            return _cash;
        }
        // Assigning null leaves Key1 at its previous value.
        private set
        {
            _cash = value;
            if (value != null)
            {
                _dBKey.Key1.KeyInt32 = value.Id;
            }
        }
    }

    /// <summary>
    /// aktuell mit IP-Adresse belegtes Cash-System
    /// </summary>
    public string CashIp
    {
        get { return _cashIp; }
        set
        {
            _cashIp = value;
            _dBKey.Key2.KeyString = value;
        }
    }

    public Printer Printer
    {
        get
        {
            return _printer;
        }
        private set
        {
            // A null printer is logged as a serious error with the current stack trace and then
            // stored anyway; Key3 keeps its previous value.
            if (value == null)
            {
                LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, " In CashTicketPrinter wird für Printer der Wert null gesetzt!" + new StackTrace().ToString());
            }
            _printer = value;
            if (value != null)
            {
                _dBKey.Key3.KeyInt32 = value.Id;
            }
        }
    }

    [System.Obsolete("Der parameterlose Konstruktor darf nicht verwendet werden. Nur für json")]
    public CashTicketPrinter()
    {
        this.ModuleNr = short.MinValue;
        Cash = null;
        Printer = null;
        CashIp = String.Empty;
    }

    public CashTicketPrinter(short moduleNr)
    {
        ModuleNr = moduleNr;
        Cash = null;
        Printer = null;
        CashIp = String.Empty;
    }

    public static CashTicketPrinter Clone(CashTicketPrinter item)
    {
        if (item is null)
        {
            return null;
        }
        CashTicketPrinter result = new CashTicketPrinter(item.ModuleNr);
        // Update copies only CashIp. The printer and cash system are then replaced by clones,
        // which refreshes Key3 and Key1.
        result.Update(item);
        result.Printer = Data.Printer.Clone(item.Printer);
        result.Cash = Data.Cash.Clone(item.Cash);
        return result;
    }

    internal void Update(CashTicketPrinter cashTicketPrinters)
    {
        this.CashIp = cashTicketPrinters.CashIp;
    }

    internal void SetCash(Cash cash)
    {
        this.Cash = cash;
    }

    internal void SetPrinter(Printer printer)
    {
        this.Printer = printer;
    }

    public override bool Equals(object obj) => Equals(obj as CashTicketPrinter);

    /// <summary>
    /// Printer and cash system count as equal when their database keys match, even if their
    /// settings differ.
    /// </summary>
    public bool Equals(CashTicketPrinter other)
    {
        return other != null &&
               CashIp == other.CashIp &&
               DBUtilities.DBKeyEquals(this.Cash, other.Cash) &&
               DBUtilities.DBKeyEquals(this.Printer, other.Printer);
    }

    /// <summary>
    /// Compares the cash system and the printer by value through their own Equals implementations.
    /// </summary>
    public bool EqualsDeep(CashTicketPrinter other)
    {
        return other != null &&
               this.CashIp == other.CashIp &&
               EqualityComparer<Cash>.Default.Equals(Cash, other.Cash) &&
               EqualityComparer<Printer>.Default.Equals(this.Printer, other.Printer);
    }

    /// <summary>
    /// Hashes the linked objects by database key, the same basis Equals uses.
    /// </summary>
    public override int GetHashCode()
    {
        int hashCode = 303463879;
        hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(CashIp);
        hashCode = hashCode * -1521134295 + DBUtilities.GetHashCodeDBKey(Cash);
        hashCode = hashCode * -1521134295 + DBUtilities.GetHashCodeDBKey(Printer);
        return hashCode;
    }

    internal override string GetTechnicalDescription()
    {
        return "CashTicketPrinter " + "";
    }
}

/*
 * Edits one printer record through bindable properties, working on a cloned printer rather than
 * the stored record. LoadData picks or creates that clone and records the start values that the
 * FeldVerfolgen change predicates compare against. DisplayData copies the clone into the
 * properties while the anzeigen flag is set, and UpdateData writes the properties back into the
 * clone. DataChanged and SaveData both call UpdateData first, then compare with or save to
 * printerCtl. Choosing another interface swaps the clone's interface object and switches between
 * the network and serial panels.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using ObsaTra.DataManager;
using ObsaTra.Model;
using ObsaTra.Model.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ObsaTra.Desktop.Masken.GeraeteUndKassen;

public partial class UcPrinterViewModel : MaskeViewModel
{
    /// <summary>
    /// Provides the reservoir of stored printers, save, delete and the lookup of the connected
    /// printer for a module.
    /// </summary>
    private readonly ObsaTra.Model.DataCtl.PrinterCtl printerCtl;
    private readonly ObsaTra.Model.DataCtl.SerialInterfaceCtl serialInterfaceCtl;
    /// <summary>
    /// Working copy edited by the mask; null when no record is selected, after a delete or after a
    /// new entry is saved, and most methods return early in that case.
    /// </summary>
    private Printer? clonePrinter;
    /// <summary>
    /// Raised while properties are filled from code, so OnDrpInterfaceChanged and
    /// OnDrpTransportProtocolChanged ignore those assignments.
    /// </summary>
    private bool anzeigen = false;
    /// <summary>
    /// Set by UpdateData when the IP text cannot be parsed; DataValid refuses while it is true.
    /// </summary>
    private bool ipUngueltig = false;

    /// <summary>
    /// Snapshot taken in LoadData; -1 and an empty string are recorded when the clone has no serial
    /// or network interface, matching the fallbacks used in the tracker predicates.
    /// </summary>
    private string? startDescription;
    private string? startIp;
    private string? startPort;
    private string? startParity;
    private int startType;
    private int startBits;
    private int startStop;
    private int startBaud;

    [ObservableProperty] private string _edtDescription;
    [ObservableProperty] private SelectorItem? _drpInterface;
    [ObservableProperty] private SelectorItem? _drpTransportProtocol;
    [ObservableProperty] private string _edtIPAdress;
    [ObservableProperty] private string _edtPort;
    [ObservableProperty] private SelectorItem? _drpBaudrate;
    [ObservableProperty] private SelectorItem? _drpDatenbits;
    [ObservableProperty] private SelectorItem? _drpParity;
    [ObservableProperty] private SelectorItem? _drpStopbits;

    [ObservableProperty] private bool _pnlNetworkVisible;
    [ObservableProperty] private bool _pnlSerialVisible;

    public override FussArt Fuss => FussArt.SpeichernAbbrechenLoeschen;

    public int EdtDescriptionMaxLength => DataLoaderFactory.Instance.TaltanorBasicSettings.MaxDescriptionTxtLength;

    public string LblDescription => Ausgabetexte.Description;
    public string LblInterface => Ausgabetexte.Interface;
    public string LblTransportProtocol => Ausgabetexte.Transportprotokoll;
    public string LblIPAdress => Ausgabetexte.IpAdresse;
    public string LblPort => Ausgabetexte.Port;
    public string LblBaudrate => Ausgabetexte.Baudrate;
    public string LblParity => Ausgabetexte.Parität;
    public string LblDatabits => Ausgabetexte.Databits;
    public string LblStopbits => Ausgabetexte.Stoppbits;
    public string GrbParam => Ausgabetexte.Params;

    /// <summary>
    /// Observable, unlike the fixed lists below, because DisplayData rebuilds it from the interface
    /// types valid for the loaded printer.
    /// </summary>
    [ObservableProperty] private List<SelectorItem> _interfaceItems = new();
    public List<SelectorItem> BaudItems { get; } = new SelectorBaudrate().GetSelectors().ToList();
    public List<SelectorItem> DatabitsItems { get; } = new SelectorDatabits().GetSelectors().ToList();
    public List<SelectorItem> ParityItems { get; } = new SelectorParity().GetSelectors().ToList();
    public List<SelectorItem> StopbitsItems { get; } = new SelectorStopBits().GetSelectors().ToList();
    /// <summary>
    /// Only TCP is offered; DisplayData falls back to this first item when no protocol matches.
    /// </summary>
    public List<SelectorItem> ProtocolItems { get; } = new()
    {
        new SelectorItem(NetworkProtocolEnum.TCP.ToString(), (int)NetworkProtocolEnum.TCP),
    };

    [ObservableProperty] private bool _pnlGlobalVisible = true;

    public UcPrinterViewModel()
    {
        printerCtl = GetDataLoader().GetPrinterCtl();
        serialInterfaceCtl = GetDataLoader().GetSerialInterfaceCtl();

        // Each call pairs a label and a control name with a predicate that reports a difference
        // from the start value; the predicates dereference clonePrinter with !, so they assume a
        // clone is loaded.
        FeldVerfolgen("lblDescription", "edtDescription",
            () => (clonePrinter!.Description ?? "") != startDescription);
        FeldVerfolgen("lblIPAdress", "edtIPAdress",
            () => GetIpAddress(clonePrinter!.Interface.Network) != startIp);
        FeldVerfolgen("lblPort", "edtPort",
            () => GetPort(clonePrinter!.Interface.Network) != startPort);
        FeldVerfolgen("lblInterface", "drpInterface",
            () => (int)clonePrinter!.Interface.Type != startType);
        FeldVerfolgen("lblDatabits", "drpDatenbits",
            () => (clonePrinter!.Interface.Serial?.Bits ?? -1) != startBits);
        FeldVerfolgen("lblStopbits", "drpStopbits",
            () => (clonePrinter!.Interface.Serial?.Stop ?? -1) != startStop);
        FeldVerfolgen("lblParity", "drpParity",
            () => (clonePrinter!.Interface.Serial?.Parity ?? "") != startParity);
        FeldVerfolgen("lblBaudrate", "drpBaudrate",
            () => (clonePrinter!.Interface.Serial?.Baud ?? -1) != startBaud);
    }

    public override void SetNewEditMode(bool newEntryMode)
    {
        base.SetNewEditMode(newEntryMode);
        // The footer depends on whether a clone exists as well as on the mode.
        SetButtonFooter(clonePrinter != null, newEntryMode);
    }

    protected override Task AddNewEntryAsync()
    {
        // The mode must switch first so LoadData creates a fresh Printer instead of reading the
        // selected record.
        SetNewEditMode(true);
        SetEditable(LoadData());
        DisplayData();
        return Task.CompletedTask;
    }

    protected override SmartProduct? LoadData()
    {
        // Three cases: new entry, nothing selected (form hidden), or a clone of the stored record
        // for the current key.
        if (NeuAnlageModus)
        {
            clonePrinter = new Printer(GetActModuleNr());
            // A new printer belongs to the active module and is filled with initial defaults
            // before display.
            ObsaTra.Model.InitData.InitDataManager.Instance.InitSmartProduct(clonePrinter);
        }
        else if (FormConnector.DBKeyIsEmpty())
        {
            clonePrinter = null;
            SichtbarSetzen(false);
            return null;
        }
        else
        {
            clonePrinter = Printer.Clone(printerCtl.GetReservoir().GetSmartProduct(FormConnector.DBKey, true));
        }

        // A failed clone returns null before any start values are recorded.
        if (clonePrinter == null)
        {
            return null;
        }

        SetHeaderInfos(clonePrinter);
        HighlightInvalidControls(TaltanorMessageContainer);

        // Start values are taken with the same fallbacks as the tracker predicates, so an
        // unchanged field compares equal.
        startDescription = clonePrinter.Description ?? "";
        startIp = GetIpAddress(clonePrinter.Interface.Network);
        startPort = GetPort(clonePrinter.Interface.Network);
        startType = (int)clonePrinter.Interface.Type;
        startBits = clonePrinter.Interface.Serial?.Bits ?? -1;
        startStop = clonePrinter.Interface.Serial?.Stop ?? -1;
        startParity = clonePrinter.Interface.Serial?.Parity ?? "";
        startBaud = clonePrinter.Interface.Serial?.Baud ?? -1;

        return clonePrinter;
    }

    protected override void DisplayData()
    {
        if (clonePrinter == null)
        {
            return;
        }
        // The finally block clears the flag even if filling throws, so later user changes are not
        // ignored.
        anzeigen = true;
        try
        {
            EdtDescription = clonePrinter.Description;
            EdtIPAdress = GetIpAddress(clonePrinter.Interface.Network);
            EdtPort = GetPort(clonePrinter.Interface.Network);

            SetSerialInterfaceFields(clonePrinter.Interface.Serial);

            // Which interface types may be chosen depends on this printer and on the printer
            // already connected for its module.
            var connectedPrinter = printerCtl.GetConnectedPrinter(clonePrinter.ModuleNr);
            InterfaceItems = ObsaTra.Model.Mux.MuxPrinter.GetValidInterfaceBaseTypes(clonePrinter, connectedPrinter)
                .Select(t => new SelectorItem(t.EnumTranslate(), (int)t))
                .ToList();
            // Null when the current type is not among the valid items. This assignment fires
            // OnDrpInterfaceChanged, which returns at once because anzeigen is set.
            DrpInterface = InterfaceItems.FirstOrDefault(x => x.Id == (int)clonePrinter.Interface.Type);
            DrpTransportProtocol = (clonePrinter.Interface.Network != null
                ? ProtocolItems.FirstOrDefault(x => x.Id == (int)clonePrinter.Interface.Network.Protocol)
                : null) ?? ProtocolItems[0];
        }
        finally
        {
            anzeigen = false;
        }
        // Panels and visibility are set after the flag is cleared.
        PanelsSetzen();
        SichtbarSetzen(true);
    }

    private void SichtbarSetzen(bool sichtbar)
    {
        PnlGlobalVisible = sichtbar;
        SetButtonFooter(clonePrinter != null, NeuAnlageModus);
    }

    private void PanelsSetzen()
    {
        PnlNetworkVisible = clonePrinter?.Interface.IsNetwork ?? false;
        PnlSerialVisible = clonePrinter?.Interface.IsSerial ?? false;
    }

    /// <summary>
    /// Without a default port for the protocol the port is cleared. Otherwise it is overwritten
    /// only in new-entry mode or when empty or "0": in edit mode "0" is replaced, while "1234" is
    /// kept.
    /// </summary>
    private void SetDefaultPort()
    {
        // With no protocol selected, id 0 is cast to the protocol enum.
        var defaultPort = ObsaTra.Model.Mux.MuxPrinter.GetDefaultPort((NetworkProtocolEnum)(DrpTransportProtocol?.Id ?? 0));
        if (defaultPort == null)
        {
            EdtPort = "";
        }
        else if (NeuAnlageModus || EdtPort == "" || EdtPort == "0")
        {
            EdtPort = defaultPort.ToString();
        }
    }

    /// <summary>
    /// Returns the existing interface object when the type is unchanged, so edited values survive;
    /// OnDrpInterfaceChanged compares references to detect a swap.
    /// </summary>
    private DeviceInterface NewInterfaceForType(InterfaceBaseTypeEnum type)
    {
        if (clonePrinter!.Interface.Type == type)
        {
            return clonePrinter.Interface;
        }
        else if (ObsaTra.Model.Mux.MuxInterface.UsesNetworkInterface(type))
        {
            return DeviceInterface.ForNetwork(new NetworkInterface(clonePrinter.ModuleNr));
        }
        else if (ObsaTra.Model.Mux.MuxInterface.UsesSerialInterface(type))
        {
            // Serial settings come from serialInterfaceCtl's default for this module, type and the
            // printer default serial port.
            return DeviceInterface.ForSerial(
                serialInterfaceCtl.GetOrCreateDefault(clonePrinter.ModuleNr, type, (int)ObsaTra.Model.Mux.MuxPrinter.DefaultSerialPort));
        }
        else
        {
            return DeviceInterface.WithoutParameters(type);
        }
    }

    /// <summary>
    /// Without a network interface both helpers yield an empty string, so serial and parameterless
    /// interfaces show empty IP and port fields.
    /// </summary>
    private static string GetIpAddress(NetworkInterface n) =>
        n == null ? "" : Util.LongToIp(n.Ip);

    private static string GetPort(NetworkInterface n) =>
        n == null ? "" : n.Port!.ToString();

    /// <summary>
    /// A value with no matching item sets that dropdown to null; parity is matched by IdString, the
    /// others by Id. With no serial interface the dropdowns keep their values.
    /// </summary>
    private void SetSerialInterfaceFields(SerialInterface s)
    {
        if (s != null)
        {
            DrpBaudrate = BaudItems.FirstOrDefault(x => x.Id == s.Baud);
            DrpDatenbits = DatabitsItems.FirstOrDefault(x => x.Id == s.Bits);
            DrpParity = ParityItems.FirstOrDefault(x => x.IdString == s.Parity);
            DrpStopbits = StopbitsItems.FirstOrDefault(x => x.Id == s.Stop);
        }
    }

    protected override void UpdateData()
    {
        if (clonePrinter == null)
        {
            return;
        }
        clonePrinter.Description = Text(EdtDescription, clonePrinter.Description);
        // A null interface selection casts id 0; the same type keeps the current interface object.
        clonePrinter.SetInterface(
            NewInterfaceForType((InterfaceBaseTypeEnum)(DrpInterface?.Id ?? 0)));

        // Reset on every update, so a corrected IP clears an earlier failure.
        ipUngueltig = false;
        var n = clonePrinter.Interface.Network;
        if (n != null)
        {
            n.Protocol = (NetworkProtocolEnum)(DrpTransportProtocol?.Id ?? 0);
            try
            {
                // An IP string that cannot be parsed leaves the previous Ip value unchanged
                // instead of aborting the update; DataValid then refuses the save.
                n.Ip = Util.IpToLong(EdtIPAdress);
            }
            catch
            {
                ipUngueltig = true;
            }
            // Port text that cannot be converted is stored as int.MinValue.
            n.Port = Util.ToIntOrDefault(EdtPort, int.MinValue);
        }
        var s = clonePrinter.Interface.Serial;
        if (s != null)
        {
            // Null dropdowns keep the stored serial values.
            s.Baud = DrpBaudrate?.Id ?? s.Baud;
            s.Bits = DrpDatenbits?.Id ?? s.Bits;
            s.Parity = DrpParity?.IdString ?? s.Parity;
            s.Stop = DrpStopbits?.Id ?? s.Stop;
        }
    }

    public override bool DataChanged()
    {
        if (clonePrinter == null)
        {
            return false;
        }
        // Brings the clone up to date before comparing; a new entry always counts as changed, and
        // an edit is compared with the stored record for the same DBKey.
        UpdateData();
        return NeuAnlageModus || !clonePrinter.Equals(
            printerCtl.GetReservoir().GetSmartProduct(clonePrinter.DBKey, false));
    }

    protected override bool DataValid() =>
        clonePrinter == null || (!ipUngueltig && DataValid(clonePrinter, false, false));

    public override bool SaveData()
    {
        UpdateData();
        if (!DataValid())
        {
            return false;
        }
        var erfolgreich = false;

        // In new-entry mode a failed save returns false before the new tile is created.
        var gespeichert = printerCtl.Save(clonePrinter, NeuAnlageModus);
        if (gespeichert &&
            !NeuAnlageModus)
        {
            erfolgreich = true;
        }

        if (NeuAnlageModus)
        {
            if (!gespeichert)
            {
                return false;
            }
            // After a new entry is saved, the stored product is fetched by key, the clone is
            // dropped, the mode is left and the menu gets a tile for it.
            var clone = printerCtl.GetReservoir().GetSmartProduct(clonePrinter!.DBKey, true);
            clonePrinter = null;
            SetNewEditMode(false);
            this.Menue?.NeueKachel(clone);
            return true;
        }
        else if (erfolgreich)
        {
            // After a successful edit, the form connector receives the clone and the form is
            // reset. A failed save returns false and keeps the edits on screen.
            FormConnector.Update(clonePrinter);
            ResetData();
        }
        return erfolgreich;
    }

    protected override async Task DeleteDataAsync()
    {
        // Nothing is deleted without a known form connector and a loaded clone.
        if (FormConnector == null ||
            FormConnector.FormConnectorEnum == FormConnectorEnum.UNKNOWN ||
            clonePrinter == null)
        {
            return;
        }

        // Deletes only after the user confirms.
        if (await FormUtils.AskDeleteAsync(Ausgabetexte.Printer, printerCtl, clonePrinter))
        {
            if (printerCtl.Delete(clonePrinter))
            {
                clonePrinter = null;
                // If there is no menu or its tile cannot be removed, the form is hidden instead.
                if (this.Menue == null || !this.Menue.EntferneKachel(FormConnector))
                {
                    SichtbarSetzen(false);
                }
                DatenGespeichertMelden();
            }
        }
    }

    /// <summary>
    /// string repräsentanz, nur sinnvoll bei automatischen tests, da nicht vorhandene variable dann leer sind.
    /// </summary>
    public string TestZustand()
    {
        // Network and serial parts are appended only while their panel is visible.
        var s = $"'{EdtDescription}' Schnittstelle '{DrpInterface?.Text}' [{string.Join(", ", InterfaceItems.Select(x => x.Text))}]";
        var n = PnlNetworkVisible ? $" Netz {DrpTransportProtocol?.Text} {EdtIPAdress}:{EdtPort}" : "";
        var x = PnlSerialVisible ? $" Seriell {DrpBaudrate?.Text} {DrpParity?.Text} {DrpDatenbits?.Text} {DrpStopbits?.Text}" : "";
        return s + n + x;
    }

    partial void OnDrpInterfaceChanged(SelectorItem? value)
    {
        // Ignores assignments made from code, a missing clone and a cleared selection.
        if (anzeigen || clonePrinter == null || value == null)
        {
            return;
        }
        var oldInterface = clonePrinter.Interface;
        clonePrinter.SetInterface(NewInterfaceForType((InterfaceBaseTypeEnum)value.Id));
        PanelsSetzen();
        // Fields are refilled only when a new interface object was created, with anzeigen raised;
        // SetDefaultPort then runs for every accepted change.
        if (oldInterface != clonePrinter.Interface)
        {
            anzeigen = true;
            EdtIPAdress = GetIpAddress(clonePrinter.Interface.Network);
            EdtPort = GetPort(clonePrinter.Interface.Network);
            SetSerialInterfaceFields(clonePrinter.Interface.Serial);
            anzeigen = false;
        }
        SetDefaultPort();
    }

    partial void OnDrpTransportProtocolChanged(SelectorItem? value)
    {
        // A protocol chosen by the user may bring its default port; assignments made while filling
        // are ignored.
        if (!anzeigen)
        {
            SetDefaultPort();
        }
    }
}

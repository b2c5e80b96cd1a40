/*
 * Drives an edit form for a single device: it loads a copy of a stored or newly initialised
 * device, shows its fields, writes user edits back into that copy, validates it, and saves,
 * deletes or compares it through the device controller. LoadData builds the copies and takes a
 * snapshot of their values, DisplayData fills the bound properties, and UpdateData copies the
 * bound properties back into the copies. The anzeigen flag is shared by these steps and the change
 * handlers: while it is set, programmatic property updates are not written back and do not trigger
 * follow-up logic. The protocol chosen decides which field groups are visible and validated.
 * Changing the serial interface or the display assignment can change the other selection.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ObsaTra.DataManager;
using ObsaTra.Model;
using ObsaTra.Model.Data;
using ObsaTra.Model.DataCtl;
using ObsaTra.Model.InitData;
using ObsaTra.Model.Mux;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Range = ObsaTra.Model.Range;

namespace ObsaTra.Desktop.Masken.GeraeteUndKassen;

public partial class UcDeviceViewModel : MaskeViewModel
{
    #region Properties

    /// <summary>
    /// Gives access to the stored devices; DataChanged and SaveData read the persisted device from
    /// this controller to compare against or reload from.
    /// </summary>
    private readonly DeviceCtl devicesCtl;
    private readonly SerialInterfaceCtl serialInterfaceCtl;
    private readonly DspiDeviceCtl dspiDeviceCtl;
    private readonly LockCtl lockCtl;
    private readonly CanDisplayCtl canDisplayCtl;

    /// <summary>
    /// Working copy of the device being edited; null when no device is loaded, for example after a
    /// delete or when the connector has an empty key.
    /// </summary>
    private Device? cloneDevice;
    /// <summary>
    /// Working copy of the DSPI record for the device; it exists only while the protocol supports a
    /// DSPI address.
    /// </summary>
    private DspiDevice? cloneDspiDevice;

    /// <summary>
    /// While true, UpdateData and the selection change handlers do nothing, so filling the controls
    /// from the model cannot feed half-set values back into it.
    /// </summary>
    private bool anzeigen = false;
    /// <summary>
    /// Snapshot values taken by TrackerStart; the lambdas registered in the constructor compare the
    /// live values against them.
    /// </summary>
    private string? startInterface = null, startParity = null, startDescription = null, startLock = null;
    private string? startPos = null, startNeg = null;
    private int startBits = -1, startStop = -1, startBaud = -1;
    private int startTimeout = -1, startPolling = -1, startDspi = 0;
    private int startMode = -1, startAntwort = -1;
    private int startProtocol = -1;
    private bool startOffline = false, startBilling = false, startCheck = false, startCredits = false, startRef = false;

    private string? fehlerMeldung = null;
    private string? fehlerTitel = null;

    public override FussArt Fuss => FussArt.SpeichernAbbrechenLoeschen;
    public override string LoeschenText => Ausgabetexte.Device + " " + Ausgabetexte.Delete;
    public int EdtDescriptionMaxLength => DataLoaderFactory.Instance.TaltanorBasicSettings.MaxDescriptionTxtLength;
    public string LblTimeoutMs => Ausgabetexte.Timeout;
    public string LblPollingIntervalMs => Ausgabetexte.PollingIntervalMs;
    public string LblDspiAddress => Ausgabetexte.DspiAddress;
    public string LblOperatingMode => Ausgabetexte.OperatingMode;
    public string LblAntwortBytes => Ausgabetexte.AntwortBytes;
    public string LblPositiv => Ausgabetexte.Positiv;
    public string LblNegativ => Ausgabetexte.Negativ;
    public string LblBillingActive => Ausgabetexte.BillingActive;
    public string LblReferenceAcknowledgement => Ausgabetexte.OutputConfirming;
    public string LblCheckSum => Ausgabetexte.Checksum;
    public string LblSendCreditsWithNumber => Ausgabetexte.CreditWithCount;
    public string LblOfflineNotification => Ausgabetexte.OfflineNotification;
    public string LblDisplaysAndMainLocks => Ausgabetexte.Assignment;
    public string LblProtocol => Ausgabetexte.Protocoll;
    public string LblDescription => Ausgabetexte.Description;
    public string LblSerialInterface => Ausgabetexte.Interface;
    public string LblBaudrate => Ausgabetexte.Baudrate;
    public string LblParity => Ausgabetexte.Parität;
    public string LblDatabits => Ausgabetexte.Databits;
    public string LblStopbits => Ausgabetexte.Stoppbits;
    /// <summary>
    /// Timeout shown in base units; LoadData converts from milliseconds and UpdateData converts
    /// back.
    /// </summary>
    private readonly DoubleRangeValue TimeoutSeconds = new(SysParams.GetRange<DoubleRange>(nameof(Device) + "." + nameof(Device.TimeoutMs)));
    /// <summary>
    /// The default is the range minimum; int.MinValue is also the value OnDrpProtocolChanged checks
    /// for on the device's polling interval.
    /// </summary>
    private readonly RangeValue PollingIntervalMs = new(SysParams.GetRange<Range>(nameof(Device) + "." + nameof(Device.PollingIntervalMs)), SysParams.GetRange<Range>(nameof(Device) + "." + nameof(Device.PollingIntervalMs)).Min, int.MinValue);
    private readonly RangeValue DspiAddress = new(SysParams.GetRange<Range>(nameof(Device) + "." + nameof(DspiAddress)));
    public string LblPollingIntervalMsMe => PollingIntervalMs.GetNumericRangeText();
    public string LblTimeoutMsMe => TimeoutSeconds.GetNumericRangeText();
    public string LblDspiAddressInfo => DspiAddress.GetNumericRangeText("");
    [ObservableProperty] private List<SelectorItem> _protocolItems = [];
    [ObservableProperty] private List<SelectorItem> _interfaceItems = [];
    [ObservableProperty] private List<SelectorItem> _operatingModeItems = [];

    public List<SelectorItem> BaudItems { get; } = new SelectorBaudrate().GetSelectors().ToList();
    public List<SelectorItem> DatabitsItems { get; } = new SelectorDatabits().GetSelectors().ToList();
    public List<SelectorItem> ParityItems { get; } = new SelectorParity().GetSelectors().ToList();
    public List<SelectorItem> StopbitsItems { get; } = new SelectorStopBits().GetSelectors().ToList();
    /// <summary>
    /// Filled in the constructor with one entry per preset and a final custom entry, so the list
    /// index is the value stored in DrpAntwortBytes.
    /// </summary>
    public List<string> AntwortBytesItems { get; } = [];
    public System.Collections.ObjectModel.ObservableCollection<LockDisplayLock> DisplaysAndMainLocks { get; } = [];

    // Controls
    [ObservableProperty]
    private bool _tblMainVisible = true;
    [ObservableProperty] private SelectorItem? _drpProtocol = null;
    [ObservableProperty] private string? _edtDescription = null;
    [ObservableProperty] private LockDisplayLock? _drpDisplaysAndMainLocks = null;
    [ObservableProperty] private SelectorItem? _drpSerialInterface = null;
    [ObservableProperty] private SelectorItem? _drpBaudrate = null;
    [ObservableProperty] private SelectorItem? _drpDatabits = null;
    [ObservableProperty] private SelectorItem? _drpParity = null;
    [ObservableProperty] private SelectorItem? _drpStopbits = null;
    [ObservableProperty] private bool _chkOfflineNotification = false;
    [ObservableProperty] private string? _nmTimeoutMs = null;
    [ObservableProperty] private string? _nmPollingIntervalMs = null;
    [ObservableProperty] private string? _nmDspiAddress = null;
    [ObservableProperty] private bool _chkBillingActive = false;
    [ObservableProperty] private bool _chkCheckSum = false;
    [ObservableProperty] private bool _chkSendCreditsWithNumber = false;
    [ObservableProperty] private bool _chkReferenceAcknowledgement = false;
    [ObservableProperty] private SelectorItem? _drpOperatingMode = null;
    [ObservableProperty] private int _drpAntwortBytes = -1;
    [ObservableProperty] private string? _edtPositiv = null;
    [ObservableProperty] private string? _edtNegativ = null;
    [ObservableProperty] private bool _hexEnabled = true;
    [ObservableProperty] private bool _seriellSichtbar = false;
    [ObservableProperty] private bool _timeoutSichtbar = false;
    [ObservableProperty] private bool _pollingSichtbar = false;
    [ObservableProperty] private bool _dspiSichtbar = false;
    [ObservableProperty] private bool _offlineSichtbar = false;
    [ObservableProperty] private bool _billingSichtbar = false;
    [ObservableProperty] private bool _checkSumSichtbar = false;
    [ObservableProperty] private bool _creditsSichtbar = false;
    [ObservableProperty] private bool _referenceSichtbar = false;
    [ObservableProperty] private bool _operatingModeSichtbar = false;
    [ObservableProperty] private bool _antwortBytesSichtbar = false;
    [ObservableProperty] private bool _positivNegativSichtbar = false;
    #endregion

    public UcDeviceViewModel()
    {
        // Each controller is fetched once and kept for the lifetime of the view model.
        devicesCtl = GetDataLoader().GetDeviceCtl();
        serialInterfaceCtl = GetDataLoader().GetSerialInterfaceCtl();
        dspiDeviceCtl = GetDataLoader().GetDspiDeviceCtl();
        canDisplayCtl = GetDataLoader().GetCanDisplayCtl();
        lockCtl = GetDataLoader().GetLockCtl();
        // Presets are read by index until TryGetAntwortBytesPreset fails. With two presets, for
        // example, items 0 and 1 are presets and item 2 is the custom entry. HexFelderSetzen fails
        // on that last index and unlocks the hex fields.
        for (int i = 0; MuxDevice.TryGetAntwortBytesPreset(i, out var positiv, out var negativ); i++)
        {
            AntwortBytesItems.Add($"{Ausgabetexte.Positiv} {positiv}h, {Ausgabetexte.Negativ} {negativ}h");
        }
        AntwortBytesItems.Add(Ausgabetexte.Benutzerdefiniert);
        // Each call pairs a label and control name with a check that compares the clone's current
        // value with the TrackerStart snapshot, using the same null fallbacks as the snapshot so
        // that an absent interface compares as equal.
        FeldVerfolgen("lblSerialInterface", "drpSerialInterface", () => Util.ToTechStringOrEmpty(cloneDevice.SerialInterface) != startInterface);
        FeldVerfolgen("lblDatabits", "drpDatabits", () => (cloneDevice.SerialInterface?.Bits ?? -1) != startBits);
        FeldVerfolgen("lblStopbits", "drpStopbits", () => (cloneDevice.SerialInterface?.Stop ?? -1) != startStop);
        FeldVerfolgen("lblParity", "drpParity", () => (cloneDevice.SerialInterface?.Parity ?? "") != startParity);
        FeldVerfolgen("lblBaudrate", "drpBaudrate", () => (cloneDevice.SerialInterface?.Baud ?? -1) != startBaud);
        FeldVerfolgen("lblTimeoutMs", "nmTimeoutMs", () => cloneDevice.TimeoutMs != startTimeout);
        FeldVerfolgen("lblPollingIntervalMs", "nmPollingIntervalMs", () => cloneDevice.PollingIntervalMs != startPolling);
        FeldVerfolgen("lblDspiAddress", "nmDspiAddress", () => (cloneDspiDevice?.Address ?? 0) != startDspi);
        FeldVerfolgen("lblOperatingMode", "drpOperatingMode", () => (int)cloneDevice.Mode != startMode);
        FeldVerfolgen("lblAntwortBytes", "drpAntwortBytes", () => MuxDevice.GetAntwortBytesIndex(cloneDevice.GetHexValuePositiv(), cloneDevice.GetHexValueNegativ()) != startAntwort);
        // Positive and negative are compared from the text boxes rather than from the device,
        // because the device only receives them in UpdateData.
        FeldVerfolgen("lblPositiv", "edtPositiv", () => (EdtPositiv ?? "") != startPos);
        FeldVerfolgen("lblNegativ", "edtNegativ", () => (EdtNegativ ?? "") != startNeg);
        FeldVerfolgen("lblOfflineNotification", "chkOfflineNotification", () => cloneDevice.OfflineNotification != startOffline);
        FeldVerfolgen("lblBillingActive", "chkBillingActive", () => (cloneDspiDevice?.BillingActive ?? false) != startBilling);
        FeldVerfolgen("lblCheckSum", "chkCheckSum", () => cloneDevice.GetCheckSum() != startCheck);
        FeldVerfolgen("lblSendCreditsWithNumber", "chkSendCreditsWithNumber", () => cloneDevice.GetSendCreditsWithNumber() != startCredits);
        FeldVerfolgen("lblReferenceAcknowledgement", "chkReferenceAcknowledgement", () => cloneDevice.GetReferenceAcknowledgement() != startRef);
        FeldVerfolgen("lblProtocol", "drpProtocol", () => (int)cloneDevice.Protocol != startProtocol);
        FeldVerfolgen("lblDescription", "edtDescription", () => (cloneDevice.Description ?? "") != startDescription);
        FeldVerfolgen("lblDisplaysAndMainLocks", "drpDisplaysAndMainLocks", () => Util.ToTechStringOrEmpty(cloneDevice.LockDisplayLock) != startLock);
    }
    public override void SetNewEditMode(bool newEntryMode)
    {
        // Only runs when there is no connector or it is the device form; other connector
        // kinds keep their current edit mode and footer.
        if (FormConnector == null || FormConnector.FormConnectorEnum == FormConnectorEnum.DEVICES)
        {
            base.SetNewEditMode(newEntryMode);
            // The footer's first argument follows whether a device copy is currently loaded.
            SetButtonFooter(cloneDevice != null, newEntryMode);
        }

    }

    protected override Task AddNewEntryAsync()
    {
        // The mode must be switched first: LoadData reads NeuAnlageModus to decide between
        // creating a fresh device and cloning a stored one.
        SetNewEditMode(true);
        SetEditable(LoadData());
        DisplayData();
        return Task.CompletedTask;
    }

    /// <summary>
    /// Records the starting value of every tracked field. It must run after cloneDevice and
    /// cloneDspiDevice are set, because it dereferences cloneDevice directly.
    /// </summary>
    private void TrackerStart()
    {
        startInterface = Util.ToTechStringOrEmpty(cloneDevice.SerialInterface);
        startBits = cloneDevice.SerialInterface?.Bits ?? -1;
        startStop = cloneDevice.SerialInterface?.Stop ?? -1;
        startParity = cloneDevice.SerialInterface?.Parity ?? "";
        startBaud = cloneDevice.SerialInterface?.Baud ?? -1;
        startTimeout = cloneDevice.TimeoutMs;
        startPolling = cloneDevice.PollingIntervalMs;
        startDspi = cloneDspiDevice?.Address ?? 0;
        startMode = (int)cloneDevice.Mode;
        // The index of the hex pair in the preset list; a custom pair yields whatever index
        // GetAntwortBytesIndex returns for a non-preset.
        startAntwort = MuxDevice.GetAntwortBytesIndex(cloneDevice.GetHexValuePositiv(), cloneDevice.GetHexValueNegativ());
        startPos = cloneDevice.GetHexValuePositiv() ?? "";
        startNeg = cloneDevice.GetHexValueNegativ() ?? "";
        startOffline = cloneDevice.OfflineNotification;
        startBilling = cloneDspiDevice?.BillingActive ?? false;
        startCheck = cloneDevice.GetCheckSum();
        startCredits = cloneDevice.GetSendCreditsWithNumber();
        startRef = cloneDevice.GetReferenceAcknowledgement();
        startProtocol = (int)cloneDevice.Protocol;
        startDescription = cloneDevice.Description ?? "";
        startLock = Util.ToTechStringOrEmpty(cloneDevice.LockDisplayLock);
    }

    /// <summary>
    /// Returns the loaded device copy, or null when there is nothing to edit; AddNewEntryAsync
    /// passes that result to SetEditable.
    /// </summary>
    protected override SmartProduct? LoadData()
    {
        if (NeuAnlageModus)
        {
            // A new device is created for the active module and filled with initial defaults
            // before any field is shown.
            cloneDevice = new Device(GetActModuleNr());
            InitDataManager.Instance.InitSmartProduct(cloneDevice);
        }
        else
        {
            // With no key there is no device to edit: the main table and footer are hidden and
            // null is returned.
            if (FormConnector.DBKeyIsEmpty())
            {
                cloneDevice = null; TblMainVisible = false;
                SetButtonFooter(false, false);
                return null;
            }
            // The stored device is cloned so that edits never touch the reservoir object until
            // SaveData succeeds.
            cloneDevice = Device.Clone(devicesCtl.GetReservoir().GetSmartProduct(FormConnector.DBKey, true));
        }
        if (cloneDevice == null) { return null; }
        // The DSPI record is looked up for the device and also cloned, so DataChanged can compare
        // it with the stored one.
        cloneDspiDevice = DspiDevice.Clone(dspiDeviceCtl.GetDspiDevice(cloneDevice));

        SetHeaderInfos(cloneDevice);
        HighlightInvalidControls(TaltanorMessageContainer);
        // The snapshot is taken before the range values are set; those range values are display
        // state only and are not part of the tracked model.
        TrackerStart();
        TimeoutSeconds.Value = Util.MilliToBaseUnit(cloneDevice.TimeoutMs);
        PollingIntervalMs.Value = cloneDevice.PollingIntervalMs;
        DspiAddress.Value = cloneDspiDevice != null ? cloneDspiDevice.Address : 0;
        return cloneDevice;
    }

    /// <summary>
    /// Pushes the device copy into the bound properties, then applies the interface and assignment
    /// logic once with change handling active.
    /// </summary>
    protected override void DisplayData()
    {
        if (cloneDevice == null) { return; }
        // Set inside try and cleared in finally, so an exception while filling the controls cannot
        // leave UpdateData and the handlers permanently disabled.
        anzeigen = true;
        try
        {
            TblMainVisible = true;
            SetButtonFooter(true, NeuAnlageModus);
            (OperatingModeItems, DrpOperatingMode) = DropDownUtils.OperatingModeAuswahl(cloneDevice);
            (ProtocolItems, DrpProtocol) = DropDownUtils.ProtocolAuswahl(cloneDevice, devicesCtl, FormConnector.FormConnectorEnum);

            (InterfaceItems, DrpSerialInterface) = DropDownUtils.SerialInterfaceAuswahl(cloneDevice);
            DrpDisplaysAndMainLocks = DropDownUtils.FillDrpDisplaysAndMainLocks(cloneDevice.ModuleNr, DisplaysAndMainLocks, cloneDevice.LockDisplayLock, lockCtl, canDisplayCtl, false, false);
            ChkReferenceAcknowledgement = cloneDevice.GetReferenceAcknowledgement();
            ChkCheckSum = cloneDevice.GetCheckSum();
            ChkSendCreditsWithNumber = cloneDevice.GetSendCreditsWithNumber();
            ChkOfflineNotification = cloneDevice.OfflineNotification;
            NmTimeoutMs = TimeoutSeconds.ToString();
            NmPollingIntervalMs = PollingIntervalMs.ToString();
            NmDspiAddress = DspiAddress.ToString();
            EdtDescription = cloneDevice.Description;
            DrpAntwortBytes = MuxDevice.GetAntwortBytesIndex(cloneDevice.GetHexValuePositiv(), cloneDevice.GetHexValueNegativ());
            EdtPositiv = cloneDevice.GetHexValuePositiv();
            EdtNegativ = cloneDevice.GetHexValueNegativ();
            ChkBillingActive = cloneDspiDevice?.BillingActive ?? false;
            SetSerialInterfaceFields(cloneDevice.SerialInterface);
        }
        finally
        {
            anzeigen = false;
        }
        // These run after anzeigen is cleared, because the assignments above were suppressed. They
        // apply the selected interface and, for new devices, derive it from the assignment.
        SchnittstelleUebernehmen(DrpSerialInterface);
        SchnittstelleNachZuordnung(DrpDisplaysAndMainLocks);
        SetVisible();
        HexFelderSetzen();

        // Existing devices are validated at once so the header shows their current problems; a new
        // device is only validated when saved.
        if (!NeuAnlageModus)
        {
            TaltanorMessageContainer sMC = new("Device");
            FormConnector.Validate(cloneDevice, sMC);
            SetHeaderInfo(sMC, cloneDevice);
        }
    }
    /// <summary>
    /// Each visibility flag depends only on the device protocol, except the serial group, which
    /// also requires that the device already has a serial interface.
    /// </summary>
    private void SetVisible()
    {
        DeviceProtocolEnum procEnum = cloneDevice.Protocol;
        TimeoutSichtbar = MuxDevice.SupportsTimeout(procEnum);
        OperatingModeSichtbar = MuxDevice.SupportsOperatingMode(procEnum);
        AntwortBytesSichtbar = MuxDevice.SupportsAntwortBytes(procEnum);
        PositivNegativSichtbar = MuxDevice.SupportsPositivNegativ(procEnum);
        DspiSichtbar = MuxDevice.SupportsDspiAddress(procEnum);
        PollingSichtbar = MuxDevice.SupportsPolling(procEnum);
        OfflineSichtbar = MuxDevice.SupportsOfflineNotification(procEnum);
        ReferenceSichtbar = MuxDevice.SupportsOutputConfirming(procEnum);
        BillingSichtbar = MuxDevice.SupportsBilling(procEnum);
        CheckSumSichtbar = MuxDevice.SupportsCheckSum(procEnum);
        CreditsSichtbar = MuxDevice.SupportsCreditWithCount(procEnum);
        SeriellSichtbar = MuxDevice.SupportsSerialInterface(procEnum, cloneDevice.SerialInterface != null);
    }

    /// <summary>
    /// Picks the dropdown items whose ids match the interface settings. A value with no matching
    /// item leaves the dropdown at null. A null interface leaves all four dropdowns unchanged.
    /// </summary>
    private void SetSerialInterfaceFields(SerialInterface? s)
    {
        if (s != null)
        {
            DrpBaudrate = BaudItems.FirstOrDefault(x => x.Id == s.Baud);
            DrpDatabits = DatabitsItems.FirstOrDefault(x => x.Id == s.Bits);
            DrpParity = ParityItems.FirstOrDefault(x => x.IdString == s.Parity);
            DrpStopbits = StopbitsItems.FirstOrDefault(x => x.Id == s.Stop);
        }
    }

    /// <summary>
    /// Reuses the device's existing interface if there is one. Otherwise it asks the controller for
    /// a default one for the module, base type and port.
    /// </summary>
    private SerialInterface NewSerialInterface(int port)
    {
        InterfaceBaseTypeEnum baseType = MuxDevice.GetSerialInterfaceBaseType((SerialInterfacePortEnum)port);
        return cloneDevice.SerialInterface
               ?? serialInterfaceCtl.GetOrCreateDefault(cloneDevice.ModuleNr, baseType, port);
    }

    /// <summary>
    /// Applies a selected interface item to the device. Port -1 stands for no interface: the
    /// existing interface only receives the new type and port, and the serial group is hidden.
    /// </summary>
    private void SchnittstelleUebernehmen(SelectorItem? value)
    {
        if (cloneDevice == null || value == null) { return; }
        int port = value.Id;
        InterfaceBaseTypeEnum interfaceEnum = MuxDevice.GetSerialInterfaceBaseType((SerialInterfacePortEnum)port);
        if (port == -1)
        {
            cloneDevice.SerialInterface?.SetTypeAndPort(interfaceEnum, port);

            SeriellSichtbar = false;
            return;
        }
        if (cloneDevice.SerialInterface == null)
        {
            // A port was chosen but the device has none yet, so one is attached before its
            // settings are shown.
            cloneDevice.SetSerialInterface(NewSerialInterface(port));
        }
        // The previous flag value is restored instead of clearing it, so a suppression already
        // active in the caller stays in force.
        bool anzeigenSave = anzeigen;
        anzeigen = true;
        SetSerialInterfaceFields(cloneDevice.SerialInterface);
        anzeigen = anzeigenSave;

        cloneDevice.SerialInterface.SetTypeAndPort(interfaceEnum, port);
        // Clears a delete mark that UpdateData sets when no interface was selected, so choosing a
        // port again keeps the interface.
        cloneDevice.SerialInterface.DeleteMeFlag = false;
        SeriellSichtbar = true;
    }

    /// <summary>
    /// Only for new devices: derives a default serial interface from the chosen display or lock
    /// assignment. Setting DrpSerialInterface then runs OnDrpSerialInterfaceChanged, which applies
    /// the interface.
    /// </summary>
    private void SchnittstelleNachZuordnung(LockDisplayLock? value)
    {
        if (!NeuAnlageModus || value == null || cloneDevice == null) { return; }
        SelectorItem? siAlt = null;
        // For a display assignment, the CAN-device port matching the display index is chosen, but
        // only if that display's CAN node has an assignment and the port is in the list; otherwise
        // the selection stays as it was.
        if (value.IsDisplayLock())
        {
            CanDisplay? display = canDisplayCtl.GetCanDisplay(cloneDevice.ModuleNr, value.GetDisplayIndex());
            if (display?.CanNode?.LockDisplayLock != null)
            {
                int port = (int)MuxInterface.ToPortEnum(InterfaceBaseTypeEnum.SERIAL_CAN_DEVICE, value.GetDisplayIndex());
                siAlt = InterfaceItems.FirstOrDefault(x => x.Id == port);
                if (siAlt == null) { return; }
            }
            else { return; }
        }
        else
        {
            // For other assignments the fallback order is: the item with id 2, then the current
            // selection, then the second item, then the first, possibly ending at null for an
            // empty list.
            siAlt = InterfaceItems.FirstOrDefault(x => x.Id == 2) 
                ?? DrpSerialInterface
                ?? InterfaceItems.ElementAtOrDefault(1) 
                ?? InterfaceItems.FirstOrDefault();
        }
        DrpSerialInterface = siAlt;
    }

    /// <summary>
    /// A preset index fills both hex fields from the preset and locks them. The custom index, or
    /// any index without a preset, unlocks them and leaves their text unchanged.
    /// </summary>
    private void HexFelderSetzen()
    {
        if (MuxDevice.TryGetAntwortBytesPreset(DrpAntwortBytes, out var positiv, out var negativ))
        {
            EdtPositiv = positiv;
            EdtNegativ = negativ;
            HexEnabled = false;
        }
        else
        {
            HexEnabled = true;
        }
    }
    /// <summary>
    /// Keeps only the digit characters, so "12a3" becomes "123"; null is returned unchanged.
    /// </summary>
    private static string? NurZiffern(string? s)
    {
        if (s != null)
            return new string(s.Where(char.IsDigit).ToArray());
        return s;
    }

    /// <summary>
    /// Copies the bound control values into the device and DSPI copies. It is skipped while
    /// anzeigen is set or when no device is loaded.
    /// </summary>
    protected override void UpdateData()
    {
        if (cloneDevice == null || anzeigen) { return; }
        cloneDevice.Description = Text(EdtDescription!, cloneDevice.Description!);
        if (DrpDisplaysAndMainLocks != null)
        {
            cloneDevice.SetLockDisplayLock(DrpDisplaysAndMainLocks);
        }
        cloneDevice.OfflineNotification = ChkOfflineNotification;

        cloneDevice.TimeoutMs = Util.BaseUnitToMilli(TimeoutSeconds.SetValue(NmTimeoutMs));
        cloneDevice.SetCheckSum(ChkCheckSum);
        // If no operating mode is selected, the device keeps its current mode.
        cloneDevice.Mode = (DeviceEntryOperatingModeEnum)(DrpOperatingMode?.Id ?? (int)cloneDevice.Mode);
        cloneDevice.SetCreditsWithNumber(ChkSendCreditsWithNumber);
        cloneDevice.SetReferenceAcknowledgement(ChkReferenceAcknowledgement);

        cloneDevice.PollingIntervalMs = PollingIntervalMs.SetValue(NmPollingIntervalMs);
        int portNr = DrpSerialInterface?.Id ?? -1;
        // With no port selected the interface is not removed; it is only marked for deletion,
        // which SchnittstelleUebernehmen can undo.
        if (portNr == -1)
        {
            if (cloneDevice.SerialInterface != null)
            {
                cloneDevice.SerialInterface.DeleteMeFlag = true;
            }            
        }
        else
        {
            if (cloneDevice.SerialInterface == null)
            {
                cloneDevice.SetSerialInterface(NewSerialInterface(portNr));
            }
            cloneDevice.SerialInterface.SetTypeAndPort(MuxDevice.GetSerialInterfaceBaseType((SerialInterfacePortEnum)portNr), portNr);
            // Each serial setting falls back to the interface's current value when its dropdown
            // has no selection.
            cloneDevice.SerialInterface.Baud = DrpBaudrate?.Id ?? cloneDevice.SerialInterface.Baud;
            cloneDevice.SerialInterface.Parity = DrpParity?.IdString ?? cloneDevice.SerialInterface.Parity;
            cloneDevice.SerialInterface.Bits = DrpDatabits?.Id ?? cloneDevice.SerialInterface.Bits;
            cloneDevice.SerialInterface.Stop = DrpStopbits?.Id ?? cloneDevice.SerialInterface.Stop;
        }

        // Runs before the hex values are copied, so a preset selection overwrites any text left in
        // the hex fields.
        HexFelderSetzen();
        cloneDevice.SetHexValuePositiv(EdtPositiv);
        cloneDevice.SetHexValueNegativ(EdtNegativ);
        // A DSPI copy is created on demand for protocols that support an address and linked to the
        // device. For other protocols the copy is dropped, which DataChanged then compares with
        // the stored record.
        if (MuxDevice.SupportsDspiAddress(cloneDevice.Protocol))
        {
            if (cloneDspiDevice == null)
            {
                cloneDspiDevice = new(cloneDevice.ModuleNr);
                cloneDspiDevice.SetDevice(cloneDevice);
            }
            cloneDspiDevice.Address = DspiAddress.SetValue(NmDspiAddress);
            cloneDspiDevice.BillingActive = ChkBillingActive;
        }
        else
        {
            cloneDspiDevice = null;
        }
    }

    /// <summary>
    /// UpdateData runs first so that pending control values count. The result is true if the DSPI
    /// record was added or differs, or if the device differs from the stored one.
    /// </summary>
    public override bool DataChanged()
    {
        if (cloneDevice == null) { return false; }
        UpdateData();
        // If a DSPI record is stored, the DSPI records are compared first and the device fields
        // are checked afterwards.
        DspiDevice? dspiDevice = dspiDeviceCtl.GetDspiDevice(cloneDevice);
        if (dspiDevice != null)
        {
            if (!dspiDevice.Equals(cloneDspiDevice)) { return true; }
        }
        else if (cloneDspiDevice != null)
        {
            return true; // Neue DspiDevice
        }

        return !cloneDevice.EqualsDeep(devicesCtl.GetReservoir().GetSmartProduct(FormConnector.DBKey, true));
    }

    protected override bool DataValid()
    {
        // Cleared on every run so NachSpeichernAsync only reports errors from the latest
        // validation.
        fehlerMeldung = null;
        if (cloneDevice == null) { return true; }
        TaltanorMessageContainer sMC = new("Device");

        FormConnector.Validate(cloneDevice, sMC);

        // Hex values are only checked while their fields are visible. Each invalid field adds its
        // own error containing the rejected text.
        if (PositivNegativSichtbar)
        {
            if (!Device.IsValidHexValue(EdtNegativ))
            {
                sMC.Add(MessageType.ERROR, Ausgabetexte.IsNoHexvalue.Replace("{0}", EdtNegativ));
            }
            if (!Device.IsValidHexValue(EdtPositiv))
            {
                sMC.Add(MessageType.ERROR, Ausgabetexte.IsNoHexvalue.Replace("{0}", EdtPositiv));
            }
        }

        // Range checks apply only to fields that the current protocol uses, matching the
        // visibility rules in SetVisible.
        if (MuxDevice.SupportsDspiAddress(cloneDevice.Protocol))
        {
            DspiAddress.Validate(sMC, Ausgabetexte.DspiAddress, MessageType.ERROR);
        }

        if (MuxDevice.SupportsTimeout(cloneDevice.Protocol))
        {
            TimeoutSeconds.Validate(sMC, Ausgabetexte.Timeout, MessageType.ERROR);
        }
        if (MuxDevice.SupportsPolling(cloneDevice.Protocol))
        {
            PollingIntervalMs.Validate(sMC, Ausgabetexte.PollingIntervalMs, MessageType.ERROR);
        }

        SetHeaderInfo(sMC, cloneDevice);
        if (sMC.HasError())
        {
            // Message and title are kept for NachSpeichernAsync, which shows them in a dialog
            // after the save attempt.
            fehlerMeldung = sMC.GetMessageErrorWarning(false, (int)MessageType.ERROR);
            fehlerTitel = Ausgabetexte.InvalidThing.Replace("{0}", Ausgabetexte.Device);
            return false;
        }

        return true;
    }

    /// <summary>
    /// UpdateData runs before DataValid because DataValid does not flush the controls itself.
    /// </summary>
    public override bool SaveData()
    {
        UpdateData();
        if (!DataValid()) { return false; }
        bool datenGespeichert = false;
        if (NeuAnlageModus)
        {
            // The final argument differs between a new device and an update of an existing one.
            if (devicesCtl.SaveWithSerialInterfaceAndDspi(cloneDevice, cloneDspiDevice, true))
            {
                // The saved device is read back from the reservoir by key so the new tile shows
                // the stored object rather than the working copy.
                Device? newDevice = devicesCtl.GetReservoir().GetSmartProduct(cloneDevice!.DBKey, true);
                // Clearing the copy before leaving new-entry mode makes SetNewEditMode render the
                // footer for the no-device case.
                cloneDevice = null;
                SetNewEditMode(false);
                Menue?.NeueKachel(newDevice);

                return true;
            }
        }
        else
        {
            if (devicesCtl.SaveWithSerialInterfaceAndDspi(cloneDevice, cloneDspiDevice, false))
            {
                datenGespeichert = true;
            }
        }
        // A failed save keeps the edits on screen; after a successful edit save the connector and
        // the form are reloaded from the stored device.
        if (!datenGespeichert) { return false; }
        // The connector receives the stored device, and ResetData reloads the form from it.
        FormConnector.Update(devicesCtl.GetReservoir().GetSmartProduct(FormConnector.DBKey, true));
        ResetData();
        return datenGespeichert;
    }

    /// <summary>
    /// Shows a stored validation error once. The field is cleared before the dialog is awaited so a
    /// second call cannot show it again.
    /// </summary>
    protected override async Task NachSpeichernAsync()
    {
        if (fehlerMeldung != null)
        {
            string m = fehlerMeldung;
            fehlerMeldung = null;
            await Dialog.ZeigeAsync(m, fehlerTitel, DialogKnoepfe.Ok);
        }
    }

    protected override async Task DeleteDataAsync()
    {
        // Nothing can be deleted without a known connector kind and a loaded device.
        if (FormConnector == null || FormConnector.FormConnectorEnum == FormConnectorEnum.UNKNOWN || cloneDevice == null)
        {
            return;
        }
        // Abbruch falls der Nutzer nein oder abbrechen auswaehlt:
        if (await Dialog.ZeigeAsync(Ausgabetexte.DeleteDevice, Ausgabetexte.Device, DialogKnoepfe.JaNein) != DialogErgebnis.Ja)
        {
            return;
        }
        // Abbruch falls der Nutzer Ja auswaehlt, aber das Device verwendet wird:
        if (!await FormUtils.AskDeleteAsync(Ausgabetexte.Device, devicesCtl, cloneDevice)) { return; }
        // A third confirmation names the device key and the available articles. Only an explicit
        // yes proceeds; no and cancel both stop.
        if (await Dialog.ZeigeAsync(Ausgabetexte.RealyDeleteWithParam.Replace("{0}", Ausgabetexte.Device + " " + Ausgabetexte.DeviceKey + " " + Ausgabetexte.AvailableArticles), Ausgabetexte.Device, DialogKnoepfe.JaNeinAbbrechen) == DialogErgebnis.Ja)
        {
            if (devicesCtl.Delete(cloneDevice))
            {
                cloneDevice = null;
                // If there is no menu or the tile could not be removed, the form hides its table
                // and footer itself.
                if (Menue == null || !Menue.EntferneKachel(FormConnector))
                {
                    TblMainVisible = false;
                    SetButtonFooter(false, false);
                }
                DatenGespeichertMelden();
            }
        }
    }

    #region Commands

    /// <summary>
    /// Creates a new CAN node restricted to display modules and assigns it to the device when the
    /// popup is confirmed.
    /// </summary>
    [RelayCommand]
    private async Task KellnerschlossNeuAsync()
    {
        if (cloneDevice == null) { return; }
        // Pending edits are written to the copy first, because the assignment dropdown is rebuilt
        // from the copy below.
        UpdateData();

        // Inhalt des Popups hinzufügen
        SystemComponents.CanTeilnehmer.UcCanNodeViewModel? popup =
            await SystemComponents.CanTeilnehmer.UcCanNodeViewModel.PopupAsync([CircuitBoardEnum.DISPLAY_MODULE]);

        bool onFinishPopup = popup != null;

        if (onFinishPopup)
        {
            // A popup that could not be created counts as cancelled, so no assignment is made.
            onFinishPopup = await TaltanorPopupFenster.ZeigeAsync(popup!, Ausgabetexte.Display, null);
        }

        if (onFinishPopup)
        {
            cloneDevice.SetLockDisplayLock(((GetDataLoader().GetLockDisplayLockCtl().CreateLockDisplayLock(popup!.PopupErgebnis as CanNode))));
        }
        // The dropdown is rebuilt even after a cancel. anzeigen stays set during the rebuild so
        // OnDrpDisplaysAndMainLocksChanged does not derive a new interface from it.
        anzeigen = true;
        DrpDisplaysAndMainLocks = DropDownUtils.FillDrpDisplaysAndMainLocks(cloneDevice.ModuleNr, DisplaysAndMainLocks, cloneDevice.LockDisplayLock, lockCtl, canDisplayCtl, false, false);
        anzeigen = false;
        DataChangedPruefen();
    }

    /// <summary>
    /// Creates a CAN node that is either a display module or a device board. Unlike
    /// KellnerschlossNeuAsync, it does not assign the node to the device; it only refreshes the
    /// interface and assignment lists so the new node can be picked.
    /// </summary>
    [RelayCommand]
    private async Task DisplayNeuAsync()
    {
        if (cloneDevice == null) { return; }
        UpdateData();

        // Inhalt des Popups hinzufügen
        SystemComponents.CanTeilnehmer.UcCanNodeViewModel? popup =
            await SystemComponents.CanTeilnehmer.UcCanNodeViewModel.PopupAsync([CircuitBoardEnum.DISPLAY_MODULE, CircuitBoardEnum.DEVICE_AP]);

        bool onFinishPopup = popup != null;

        if (onFinishPopup)
        {
            onFinishPopup = await TaltanorPopupFenster.ZeigeAsync(popup!, Ausgabetexte.Display + ", " + Ausgabetexte.CircuitBoardEnum_DEVICE_AP, null);
        }

        if (onFinishPopup)
        {
            // Both lists are rebuilt with handlers suppressed, and DataChangedPruefen runs
            // afterwards once for the whole refresh.
            anzeigen = true;
            (InterfaceItems, DrpSerialInterface) = DropDownUtils.SerialInterfaceAuswahl(cloneDevice);
            DrpDisplaysAndMainLocks = DropDownUtils.FillDrpDisplaysAndMainLocks(cloneDevice.ModuleNr, DisplaysAndMainLocks, cloneDevice.LockDisplayLock, lockCtl, canDisplayCtl, false, false);
            anzeigen = false;
            DataChangedPruefen();
        }
    }
    #endregion

    #region Testhilfe
    /// <summary>
    /// Builds a one-line summary of the visible form state; hidden field groups are left out, so
    /// the text changes with the protocol.
    /// </summary>
    public string TestZustand()
    {
        return
            $"'{DrpProtocol?.Text}' ({ProtocolItems.Count}) '{EdtDescription}' Zuordnung '{DrpDisplaysAndMainLocks?.DrpDisplayMember}'" +
            $" Schnittstelle '{DrpSerialInterface?.Text}' [{string.Join(", ", InterfaceItems.Select(x => x.Text))}]" +
            (SeriellSichtbar ? $" Seriell {DrpBaudrate?.Text} {DrpParity?.Text} {DrpDatabits?.Text} {DrpStopbits?.Text}" : "") +
            (OfflineSichtbar ? $" Offline {ChkOfflineNotification}" : "") +
            (TimeoutSichtbar ? " Timeout " + NmTimeoutMs : "") +
            (PollingSichtbar ? " Abfrage " + NmPollingIntervalMs : "") +
            (DspiSichtbar ? " DSPI " + NmDspiAddress : "") +
            (BillingSichtbar ? $" Abrechnung {ChkBillingActive}" : "") +
            (CheckSumSichtbar ? $" Prüfsumme {ChkCheckSum}" : "") +
            (CreditsSichtbar ? $" KrediteAnzahl {ChkSendCreditsWithNumber}" : "") +
            (ReferenceSichtbar ? $" Quittierung {ChkReferenceAcknowledgement}" : "") +
            (OperatingModeSichtbar ? " Modus '" + DrpOperatingMode?.Text + "'" : "") +
            (AntwortBytesSichtbar ? $" Antwort {DrpAntwortBytes}" : "") +
            (PositivNegativSichtbar ? " +" + EdtPositiv + "/-" + EdtNegativ : "") +
            $" editierbar {Editierbar}";
    }
    #endregion

    #region Event-Handler
    /// <summary>
    /// Runs when the user picks a protocol. It stores the protocol, may reset the defaults,
    /// rebuilds the dependent lists and then reapplies the interface and visibility.
    /// </summary>
    partial void OnDrpProtocolChanged(SelectorItem? value)
    {
        if (anzeigen || cloneDevice == null || value == null) { return; }
        cloneDevice.Protocol = (DeviceProtocolEnum)value.Id;
        anzeigen = true;
        // Defaults are reapplied for every new device, and for existing devices when the polling
        // value does not fit the new protocol: int.MinValue while polling is supported, or any
        // other value while it is not.
        if (NeuAnlageModus || (MuxDevice.SupportsPolling(cloneDevice.Protocol) && cloneDevice.PollingIntervalMs == int.MinValue) || (!MuxDevice.SupportsPolling(cloneDevice.Protocol) && cloneDevice.PollingIntervalMs != int.MinValue))
        {
            InitDataManager.Instance.InitSmartProduct(cloneDevice);
            // The snapshot is retaken so values reset by the defaults are not reported as user
            // edits.
            TrackerStart();
            PollingIntervalMs.Value = cloneDevice.PollingIntervalMs;
            NmPollingIntervalMs = PollingIntervalMs.ToString();
        }
        (InterfaceItems, DrpSerialInterface) = DropDownUtils.SerialInterfaceAuswahl(cloneDevice);
        (OperatingModeItems, DrpOperatingMode) = DropDownUtils.OperatingModeAuswahl(cloneDevice);
        // Cleared before SchnittstelleUebernehmen so the interface chosen by the rebuilt list is
        // applied to the device.
        anzeigen = false;
        SchnittstelleUebernehmen(DrpSerialInterface);
        SetVisible();
    }
    partial void OnDrpDisplaysAndMainLocksChanged(LockDisplayLock? value)
    {
        // Ignored while the form is being filled; otherwise a new assignment may choose a serial
        // interface.
        if (!anzeigen) { SchnittstelleNachZuordnung(value); }
    }
    partial void OnDrpSerialInterfaceChanged(SelectorItem? value)
    {
        if (!anzeigen) { SchnittstelleUebernehmen(value); }
    }
    partial void OnNmTimeoutMsChanged(string? value)
    {
        // Keeps digits and both decimal separators, so "1,5 s" becomes "1,5". Assigning the
        // filtered text runs this handler again, but then nothing changes and the recursion stops.
        string? s = value?.Where(c => char.IsDigit(c) || c == ',' || c == '.').ToArray() is { } charArr ? new string(charArr) : null;
        if (s != value) { NmTimeoutMs = s; }
    }
    partial void OnNmPollingIntervalMsChanged(string? value)
    {
        // Polling and DSPI address take digits only; the filtered text is written back only when
        // something was removed.
        string? s = NurZiffern(value);
        if (s != value) { NmPollingIntervalMs = s; }
    }
    partial void OnNmDspiAddressChanged(string? value)
    {
        string? s = NurZiffern(value);
        if (s != value) { NmDspiAddress = s; }
    }
    partial void OnDrpAntwortBytesChanged(int value)
    {
        // Picking a preset locks and fills the hex fields at once; picking the custom entry
        // unlocks them.
        if (!anzeigen) { HexFelderSetzen(); }
    }
    #endregion
}

/*
 * Loads, edits and saves the device-specific extra data of a CAN node mask: barrel switcher lines,
 * KegSwitcher type and switching threshold, BaseLoadSwitcher tuning values and the MaxCleaner fill
 * container quantity. It also holds commands for module ownership, lock displays, tap pools and
 * additional parameters. Display methods read records through the controllers from GetDataLoader,
 * fill the bound properties and then reset their change flags. Save methods take the circuit
 * board, write the edited values back through the same controllers and offer subscriptions on
 * shared (DoNotTouch) nodes. Pressure thresholds are kept in digits and converted to and from bar
 * using the pressure sensor at analog input 1. _anzeigen, _fwSperre and _viaPotiSperre are raised
 * only around assignments made by the code, not by the user.
 */
using CommunityToolkit.Mvvm.Input;
using ObsaTra.Desktop.Masken.Auswahl;
using ObsaTra.Desktop.Masken.Stammdaten;
using ObsaTra.Model;
using ObsaTra.Model.Data;
using ObsaTra.Model.DataCtl;
using ObsaTra.Model.Mux;
using ObsaTra.Model.Tools;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace ObsaTra.Desktop.Masken.SystemComponents.CanTeilnehmer;

public partial class UcCanNodeViewModel : MaskeViewModel
{
    /// <summary>
    /// Removes each menu tile that has a DbKey but whose smart product is not found in the circuit
    /// board reservoir. Tiles without a DbKey always stay.
    /// </summary>
    private void RemoveTaltanorButtons()
    {
        if (Menue == null)
            return;

        bool removeAutoTune = false;
        // Iterates over a ToList snapshot, because EntferneKachel removes tiles from the
        // collection that is being walked.
        foreach (var button in Menue.AlleKacheln.ToList())
        {
            if (button.DbKey != null)
            {
                if (circuitBoardCtl.GetReservoir().GetSmartProduct(button.DbKey) == null)
                {
                    removeAutoTune = removeAutoTune || button.Knoten == FormConnector;
                    // If removal fails for the FormConnector tile, the global panel is hidden and
                    // both footer buttons are switched off. Failures for any other tile are
                    // ignored.
                    if (!Menue.EntferneKachel(button.Knoten))
                    {
                        if (button.Knoten == FormConnector)
                        {
                            // keine TaltanorKacheln vorhanden, dann unsichtbar
                            TlpGlobalVisible = false;

                            SetButtonFooter(false, false);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// FW, load the barrel line data
    /// </summary>
    private void FwDisplayData(Model.Components.CircuitBoard cb)
    {
        // The line text and count are loaded only for barrel switchers. ChkBarrelLine is set from
        // HasFwLine for every board.
        bool isFw = cb.IsBarrelSwitcher();

        if (isFw)
        {
            EdtBarrelLineDescription = circuitBoardFactory.GetBarrelSwitcherLineText(cb);
            EdtBarrelLineCount = circuitBoardFactory.GetBarrelSwitcherLineCount(cb);
            // Keeps the loaded text and count as start values next to the editable properties.
            fwStartText = EdtBarrelLineDescription;
            fwStartCount = (int)EdtBarrelLineCount.Value;
        }

        ChkBarrelLine = cb.HasFwLine();
        // Reset after loading, so that filling the fields does not count as a barrel line change.
        fwLineChanged = false;
    }

    /// <summary>
    /// FW, set which barrel switcher fields are editable, e.g. for shared nodes or subscribed barrel lines
    /// </summary>
    private void FwSetEditable(Model.Components.CircuitBoard cb, bool newEntryMode)
    {
        // isKeg covers only the Keg3141 board variant. isFw covers every barrel switcher.
        var isFw = cb.IsBarrelSwitcher();
        var isKeg = MuxCanNode.IsBarrelSwitcherKeg3141(cb.CircuitBoardEnum);

        KegTypeVisible = isKeg;
        if (isKeg)
        {
            // The detected type enum is shown as a combo index. It can be changed only while a new
            // node is being entered.
            KegTypeIndex = (int)DetectKegSwitcherTypeChoice(cb.CanNode);
            KegTypeEnabled = newEntryMode;
            InitChkEdtUmschaltdruck();
        }

        ChkBarrelLineEnabled = isFw;
        BarrelLineFieldsEnabled = true;
        // The line fields are hidden while a subscription of a lead module line can still be
        // offered. In that case the line is meant to be subscribed, not typed in.
        BarrelLineFieldsVisible = isFw && ChkBarrelLine && !CanOfferBarrelLineSubscription();
        FwPanelEnabled = !cb.CanNode.DoNotTouch;
        FwFelderEnabled = true;
        // Existing shared barrel switcher: the panel stays usable only for a subscription offer,
        // the fields are locked, and the early return skips the subscribed-line check below.
        if (isFw && cb.CanNode.DoNotTouch && !newEntryMode)
        {
            bool offerSub = CanOfferBarrelLineSubscription();
            FwPanelEnabled = offerSub;
            FwFelderEnabled = false;
            ChkBarrelLineEnabled = offerSub;
            return;
        }
        // A subscribed line belongs to another module, so both the checkbox and the fields are
        // locked.
        if (isFw && cb.HasSubscribedFwLine())
        {
            ChkBarrelLineEnabled = false;
            BarrelLineFieldsEnabled = false;
        }
    }

    /// <summary>True when this shared node has no barrel line yet and
    /// a barrel line of a lead module can be subscribed.</summary>
    private bool CanOfferBarrelLineSubscription()
    {
        // Reads cloneCircuitBoard, not a parameter. It returns false when there is no board, the
        // node is not shared, sharing is not supported, or the board already has its own line.
        var cb = cloneCircuitBoard;
        if (cb == null || !cb.CanNode.DoNotTouch || !SmartCanAddress.IsShareSupported()
            || cb.HasFwLine())
            return false;

        var emp = GetDataLoader().GetEmptyIndicatorCtl();
        // Returns true only if at least one lead module barrel line share source exists for the
        // node.
        return emp != null && emp.FindLeadModuleBarrelLineShareSources(cb.CanNode).Count > 0;
    }

    /// <summary>
    /// KegSwitcher type, detected from the connected pressure sensor when the node state reports the switcher as fitted.
    /// </summary>
    private KegSwitcherTypeChoice DetectKegSwitcherTypeChoice(CanNode canNode)
    {
        // The property pattern also treats a null node or null state info as "not fitted" and
        // gives None.
        var sensorCtl = GetDataLoader().GetCanSensorCtl();
        if (sensorCtl == null || canNode?.CanNodeStateInfo is not { Bit45: true })
            return KegSwitcherTypeChoice.None;

        // The first sensor whose type maps to a non-None choice decides the result, so the order
        // of GetCanSensor matters.
        foreach (var sensor in sensorCtl.GetCanSensor(canNode))
        {
            var choice = MuxKegSwitcher.GetTypeFromPressureSensor(sensor.SensorTypeEnum);
            if (choice != KegSwitcherTypeChoice.None)
                return choice;
        }
        return KegSwitcherTypeChoice.None;
    }

    private KegSwitcher GetKegSwitcher(CanNode canNode)
    {
        var ctl = GetDataLoader().GetKegSwitcherCtl();
        // Returns null when the KegSwitcher controller is missing as well as when the node has no
        // record.
        return ctl?.GetKegSwitch(canNode);
    }

    /// <summary>The pressure sensor at analog input 1.</summary>
    private CanSensor GetKegPressureSensor()
    {
        // Returns null when no CAN sensor controller is available.
        return GetDataLoader().GetCanSensorCtl()?.GetPressureSensor(cloneCircuitBoard?.CanNode, 1);
    }

    /// <summary>
    /// Shows the switching threshold of the KegSwitcher and sets the "via poti" checkbox without running its handler.
    /// </summary>
    private void InitChkEdtUmschaltdruck()
    {
        var sensor = GetKegPressureSensor();
        var kegSwitcher = cloneCircuitBoard == null ? null : GetKegSwitcher(cloneCircuitBoard.CanNode);
        // The bar value is appended only when the sensor and the record exist and the threshold is
        // not via poti. The "0.##" format shows at most two decimals, for example 2.5 gives "(2.5
        // bar)" and 3.0 gives "(3 bar)".
        BtnEdtUmschaltdruckText = (sensor == null || kegSwitcher == null
                || MuxPressureSensorThreshold.IsViaPoti(kegSwitcher.PressureSensorSwitchingThreshold))
            ? Ausgabetexte.PressureSensorThreshold
            : Ausgabetexte.PressureSensorThreshold + " (" +
            MuxPressureSensorThreshold.DigitsToBar(sensor, kegSwitcher.PressureSensorSwitchingThreshold).ToString("0.##") + " " + Ausgabetexte.Bar + ")";

        // The button stays enabled without a sensor or record. A click then reaches
        // ShowKegSwitcherSetupIssuesAsync through BtnEdtUmschaltdruckAsync.
        if (sensor == null || kegSwitcher == null)
        {
            BtnEdtUmschaltdruckEnabled = true;
            ChkEdtUmschaltdruckEnabled = false;
            return;
        }
        ChkEdtUmschaltdruckEnabled = true;
        var viaPoti = MuxPressureSensorThreshold.IsViaPoti(kegSwitcher.PressureSensorSwitchingThreshold);
        BtnEdtUmschaltdruckEnabled = !viaPoti;

        // The checkbox is set only while _fwSperre is raised, which marks this as an assignment by
        // code.
        _fwSperre = true;
        ChkEdtUmschaltdruck = viaPoti;
        _fwSperre = false;
    }

    /// <summary>
    /// Opens the KegSwitcher settings popup; in new entry mode the node is saved first.
    /// </summary>
    [RelayCommand]
    public async Task BtnEdtKegSwitchAsync()
    {
        // Acts only on the Keg3141 barrel switcher variant.
        if (cloneCircuitBoard == null ||
            !MuxCanNode.IsBarrelSwitcherKeg3141(cloneCircuitBoard.CircuitBoardEnum))
        {
            return;
        }
        // A new node is saved first and the method returns. The popup is not opened in this call.
        if (NeuAnlageModus)
        {
            await VorSpeichernAsync();
            SaveDataAndNotify();
            return;
        }
        var kegSwitcher = GetKegSwitcher(cloneCircuitBoard.CanNode);
        // Without a KegSwitcher record, the setup problems are listed instead of opening the
        // popup.
        if (kegSwitcher == null)
        {
            await ShowKegSwitcherSetupIssuesAsync();
            return;
        }
        // Only a confirmed popup refreshes the threshold text and checkbox, because the popup can
        // change the threshold.
        if (await TaltanorPopupFenster.ZeigeAsync(new UcKegSwitchViewModel(kegSwitcher), Ausgabetexte.KegSwitch, FormConnectorEnum.KEG_SWITCH))
        {
            InitChkEdtUmschaltdruck();
        }
    }

    /// <summary>
    /// Asks for the switching threshold of the KegSwitcher in bar; entering the "via poti" text sets it to via poti.
    /// </summary>
    [RelayCommand]
    public async Task BtnEdtUmschaltdruckAsync()
    {
        if (GetDataLoader().GetCanSensorCtl() == null || cloneCircuitBoard == null)
        {
            return;
        }
        // Valid bar input range, read from SysParams under this key.
        DoubleRange barRange = SysParams.GetRange<DoubleRange>("PressureSensorSwitchingThresholdBar");
        var sensor = GetKegPressureSensor();
        var kegSwitcher = GetKegSwitcher(cloneCircuitBoard.CanNode);
        if (sensor == null || kegSwitcher == null)
        {
            await ShowKegSwitcherSetupIssuesAsync();
            return;
        }

        string ioBar;
        // Prefills the input with the via poti text or with the current threshold in bar.
        if (MuxPressureSensorThreshold.IsViaPoti(kegSwitcher.PressureSensorSwitchingThreshold))
        {
            ioBar = Ausgabetexte.ViaPoti;
        }
        else
        {
            var barShown = MuxPressureSensorThreshold.DigitsToBar(sensor, kegSwitcher.PressureSensorSwitchingThreshold);
            ioBar = barShown.ToString("0.##");
        }
        int digits;
        // Repeats until the input is valid or cancelled. A null answer means cancel, and a
        // non-null FesteEingabe ends the loop after the first error message.
        while (true)
        {
            ioBar = await Dialog.EingabeAsync(Ausgabetexte.PressureSensorThreshold, Ausgabetexte.Bar, ioBar);
            if (ioBar == null)
            {
                return;
            }
            // Exact, case-sensitive match with the via poti text. It stores 0 digits instead of a
            // bar value.
            if (ioBar.Equals(Ausgabetexte.ViaPoti))
            {
                digits = 0;
                break;
            }
            // The input must parse and lie inside barRange. Only then is it converted to digits
            // with the sensor.
            if (Util.TryParseInput(ioBar, out double barValue) && !barRange.NotInRange(barValue))
            {
                digits = MuxPressureSensorThreshold.BarToDigits(sensor, barValue);
                break;
            }
            await Dialog.ZeigeAsync(Ausgabetexte.InvalidThing.Replace("{0}", ioBar),
                string.Empty, DialogKnoepfe.Ok);
            if (Dialog.FesteEingabe != null)
            {
                return;
            }
        }

        // Written at once through the controller, unlike the BaseLoadSwitcher threshold, which
        // waits for the next save. The controller is non-null here because kegSwitcher was found
        // through it.
        GetDataLoader().GetKegSwitcherCtl().SetPressureSensorSwitchingThreshold(cloneCircuitBoard.CanNode, digits);
        InitChkEdtUmschaltdruck();
    }

    /// <summary>
    /// Shows why the KegSwitcher setup is incomplete.
    /// </summary>
    private async Task ShowKegSwitcherSetupIssuesAsync()
    {
        // Without a controller, or when the controller reports no issues, nothing is shown.
        var kegSwitcherCtl = GetDataLoader().GetKegSwitcherCtl();
        if (kegSwitcherCtl == null)
            return;
        // cloneCircuitBoard is dereferenced without a check. Both callers return early when it is
        // null.
        var issues = kegSwitcherCtl.GetSetupIssues(cloneCircuitBoard.CanNode);
        if (issues.Count == 0)
            return;
        string msg = Ausgabetexte.KegSwitcherSetupIncomplete + Environment.NewLine + Environment.NewLine;
        foreach (var issue in issues)
        {
            // One "- " line per issue. The placeholders are filled with input number 1 for the
            // pressure sensor and 2 for the failure input. An unknown issue value throws
            // NotSupportedException.
            msg += "- " + issue switch
            {
                KegSwitcherSetupIssue.RecordMissing => Ausgabetexte.KegSwitcherMissingRecord,
                KegSwitcherSetupIssue.Sw2Dip1Off => Ausgabetexte.KegSwitcherSw2Dip1Off,
                KegSwitcherSetupIssue.PressureSensorMissing => Ausgabetexte.KegSwitcherMissingPressureSensor.Replace("{0}", 1.ToString()),
                KegSwitcherSetupIssue.PressureSensorWrongNumber => Ausgabetexte.KegSwitcherPressureSensorWrongNumber.Replace("{0}", 1.ToString()),
                KegSwitcherSetupIssue.LastBarrelFailureInputMissing => Ausgabetexte.KegSwitcherMissingFailureInput.Replace("{0}", 2.ToString()),
                _ => throw new NotSupportedException(issue.ToString())
            } + Environment.NewLine;
        }
        msg += Environment.NewLine + Ausgabetexte.KegSwitcherSetupHint;
        await FormUtils.ShowWarningAsync(msg);
    }

    /// <summary>
    /// FW, save the KegSwitcher and barrel line data, or offer subscriptions for shared nodes.
    /// </summary>
    private async Task FwSaveSpecialDataAsync(Model.Components.CircuitBoard cb)
    {
        // The KegSwitcher part runs first. A board that is also a barrel switcher continues with
        // the barrel line part below.
        if (cb.IsKegSwitcher())
        {
            var kegCtl = GetDataLoader().GetKegSwitcherCtl();
            if (kegCtl != null)
            {
                // Checked before GetOrCreate, because the record exists afterwards and creation
                // could no longer be detected.
                var isCreation = kegCtl.GetKegSwitch(cb.CanNode) == null;
                // Converts the combo index back to the type enum, the reverse of the cast in
                // FwSetEditable.
                var kegType = (KegSwitcherTypeChoice)KegTypeIndex;
                kegCtl.GetOrCreate(cb.CanNode, kegType, GetDataLoader().GetCanSensorCtl(), cb);
                // creation on a shared node: offer the pressure sensors of the share sources
                if (isCreation && cb.CanNode.DoNotTouch &&
                    MuxKegSwitcher.GetPressureSensorType(kegType).HasValue)
                {
                    await FormUtils.OfferCanSensorSubscriptionsAsync(
                        kegCtl.FindPressureSensorShareSources(cb.CanNode), cb.ModuleNr);
                }
                // When the threshold was changed with via poti checked, it is reset to 0 digits.
                // This happens only if the own sensor at input 1 on this bus and the record both
                // exist.
                if (pressureSensorSwitchingThresholdChanged && ChkEdtUmschaltdruck)
                {
                    var ownSensor = GetDataLoader().GetCanSensorCtl()?.GetCanSensorByBus(cb.ModuleNr, cb.CanNode.BusId, 1);
                    if (ownSensor != null && GetKegSwitcher(cb.CanNode) != null)
                    {
                        kegCtl.SetPressureSensorSwitchingThreshold(cb.CanNode, 0);
                    }
                }
            }
        }
        // Only barrel switchers go on to the barrel line handling.
        if (!cb.IsBarrelSwitcher())
        {
            return;
        }
        // A shared node never writes its own barrel line. It only gets subscription offers and
        // then returns.
        if (cb.CanNode.DoNotTouch)
        {
            // subscribe an existing BarrelSwitcher failure input when available.
            if (NeuAnlageModus)
            {
                var ctl = GetDataLoader().GetCanFailureInputCtl();
                var source = ctl?.FindLastBarrelShareSource(cb.CanNode);
                if (source != null)
                {
                    await FormUtils.OfferFailureInputSubscriptionsAsync(
                        [source], cb.CanNode.ModuleNr);
                }
            }
            // subscribe an existing barrel line.
            if (NeuAnlageModus || (ChkBarrelLine && !cb.HasFwLine()))
            {
                var emp = GetDataLoader().GetEmptyIndicatorCtl();
                if (emp != null)
                {
                    await FormUtils.OfferBarrelLineSubscriptionsAsync(
                        emp.FindLeadModuleBarrelLineShareSources(cb.CanNode), cb.CanNode.ModuleNr);
                }
            }
            return;
        }
        TaltanorMessage message;
        // An unchecked box writes an empty text and count 0.
        if (ChkBarrelLine)
        {
            // A null description becomes "" and a null count becomes 0 before the line is written.
            message = circuitBoardFactory.SetBarrelSwitcherLine(cb,
                EdtBarrelLineDescription ?? "",
                Convert.ToInt32(EdtBarrelLineCount ?? 0));
        }
        else
        {
            message = circuitBoardFactory.SetBarrelSwitcherLine(cb,
                string.Empty,
                0);
        }

        // Only ERROR messages are shown. Any other message type is passed over silently.
        if (message.MessageType == MessageType.ERROR)
        {
            await Dialog.ZeigeAsync(message.MessageText,
                Ausgabetexte.Error,
                DialogKnoepfe.Ok);
        }
    }

    /// <summary>
    /// BaseLoadSwitcher, display the tuning data of the record, or the defaults for a new one.
    /// </summary>
    private void BaseLoadDisplayData(Model.Components.CircuitBoard cb)
    {
        // Sets visibility for every board and loads values only for BaseLoadSwitchers.
        BaseLoadVisible = cb.IsBaseLoadSwitcher();
        if (!BaseLoadVisible)
        {
            return;
        }

        // Registers the limit ranges under the record's property names, so that Klemme below can
        // clamp each value.
        Grenzen.Setze(nameof(BaseLoadSwitcher.BaseLoadNumber),
            nameof(BaseLoadSwitcher.MaxAllowedActive),
            nameof(BaseLoadSwitcher.WaitFirstSwitchingSeconds),
            nameof(BaseLoadSwitcher.WaitFurtherSwitchingSeconds),
            nameof(BaseLoadSwitcher.EmergencySetPressurePercent));
        // The range is stored in DrainTimeSeconds10 units and converted to seconds, because the
        // field is edited in seconds.
        Model.Range drainTimeRange = SysParams.GetRange<Model.Range>(nameof(BaseLoadSwitcher.DrainTimeSeconds10));
        Grenzen.SetzeWerte("DrainTimeSeconds",
            (decimal)UnitConversion.Seconds10ToSeconds(drainTimeRange.Min),
            (decimal)UnitConversion.Seconds10ToSeconds(drainTimeRange.Max));

        // Without a controller or a stored record, a new unsaved record supplies the default
        // values.
        BaseLoadSwitcher bls = GetDataLoader().GetBaseLoadSwitcherCtl()?.GetBaseLoadSwitcher(cb.CanNode)
            ?? new BaseLoadSwitcher(cb.CanNode);

        // Klemme clamps each stored value into its registered range, so out-of-range stored values
        // show up clamped.
        EdtBaseLoadNumber = Grenzen.Klemme(nameof(BaseLoadSwitcher.BaseLoadNumber), bls.BaseLoadNumber);
        EdtMaxAllowedActive = Grenzen.Klemme(nameof(BaseLoadSwitcher.MaxAllowedActive), bls.MaxAllowedActive);
        // Also stores the sensor and digits in fields that BtnPressureThresholdAsync and
        // BaseLoadSaveSpecialDataAsync read later.
        DisplayPressureSensorSwitchingThreshold(GetDataLoader().GetCanSensorCtl()?.GetPressureSensor(cb.CanNode, 1),
            bls.PressureSensorSwitchingThreshold);
        EdtWaitFirstSwitchingSeconds = Grenzen.Klemme(nameof(BaseLoadSwitcher.WaitFirstSwitchingSeconds), bls.WaitFirstSwitchingSeconds);
        EdtWaitFurtherSwitchingSeconds = Grenzen.Klemme(nameof(BaseLoadSwitcher.WaitFurtherSwitchingSeconds), bls.WaitFurtherSwitchingSeconds);
        EdtEmergencySetPressurePercent = Grenzen.Klemme(nameof(BaseLoadSwitcher.EmergencySetPressurePercent), bls.EmergencySetPressurePercent);
        EdtDrainTimeSeconds = Grenzen.Klemme("DrainTimeSeconds", (decimal)UnitConversion.Seconds10ToSeconds(bls.DrainTimeSeconds10));

        // Reset last, so that the property assignments above do not count as tuning changes.
        tuningChanged = false;
    }

    /// <summary>
    /// Called by the normal control changed events, ignored with _anzeigen.
    /// </summary>
    private void TuningGeaendert()
    {
        // Changes made while _anzeigen is raised come from display code and leave the flag unset.
        if (!_anzeigen)
        {
            tuningChanged = true;
        }
    }

    /// <summary>
    /// Display the pressure sensor switching threshold (digits converted to bar).
    /// </summary>
    private void DisplayPressureSensorSwitchingThreshold(CanSensor sensor, int thresholdDigits)
    {
        pressureSensor = sensor;
        pressureSensorSwitchingThresholdDigits = thresholdDigits;

        bool viaPoti = MuxPressureSensorThreshold.IsViaPoti(thresholdDigits);
        // Without a sensor, neither the checkbox nor the button can be used, because bar cannot be
        // converted.
        ChkViaPotiEnabled = pressureSensor != null;
        BtnPressureThresholdEnabled = pressureSensor != null && !viaPoti;
        UpdateBtnPressureThresholdText();
        SetViaPoti(viaPoti);
    }

    private void UpdateBtnPressureThresholdText()
    {
        // Shows the plain label when there is no sensor or the threshold is via poti. Otherwise it
        // appends the bar value, formatted with at most two decimals.
        BtnPressureThresholdText = pressureSensor == null ? Ausgabetexte.SwitchOnPressure :
            MuxPressureSensorThreshold.IsViaPoti(pressureSensorSwitchingThresholdDigits) ? Ausgabetexte.SwitchOnPressure :
            Ausgabetexte.SwitchOnPressure + " (" +
            MuxPressureSensorThreshold.DigitsToBar(pressureSensor, pressureSensorSwitchingThresholdDigits).ToString("0.##") +
            " " + Ausgabetexte.Bar + ")";
    }

    /// <summary>
    /// Set the "via poti" checkbox without running its handler.
    /// </summary>
    private void SetViaPoti(bool viaPoti)
    {
        _viaPotiSperre = true;
        // The checkbox is set only while _viaPotiSperre is raised, which marks this as an
        // assignment by code.
        ChkPressureSensorThresholdViaPoti = viaPoti;
        _viaPotiSperre = false;
    }

    /// <summary>
    /// Unlike DisplayPressureSensorSwitchingThreshold, this marks tuningChanged and leaves
    /// ChkViaPotiEnabled and pressureSensor as they are.
    /// </summary>
    private void SetPressureSensorSwitchingThreshold(int thresholdDigits)
    {
        pressureSensorSwitchingThresholdDigits = thresholdDigits;
        tuningChanged = true;

        bool viaPoti = MuxPressureSensorThreshold.IsViaPoti(thresholdDigits);
        BtnPressureThresholdEnabled = pressureSensor != null && !viaPoti;
        UpdateBtnPressureThresholdText();
        SetViaPoti(viaPoti);
    }

    /// <summary>
    /// Asks for the switch-on pressure in bar (range from SysParams); it is saved with the next save.
    /// </summary>
    [RelayCommand]
    public async Task BtnPressureThresholdAsync()
    {
        // Without a sensor, digits cannot be converted to bar, so the command does nothing.
        if (pressureSensor == null)
        {
            return;
        }

        DoubleRange barRange = SysParams.GetRange<DoubleRange>("PressureSensorSwitchingThresholdBar");
        // The prefill is converted from the current digits even when the threshold is via poti.
        double currentBar = MuxPressureSensorThreshold.DigitsToBar(pressureSensor, pressureSensorSwitchingThresholdDigits);

        string ioBar = currentBar.ToString("0.##");
        double barValue;
        while (true)
        {
            ioBar = await Dialog.EingabeAsync(Ausgabetexte.SwitchOnPressure, Ausgabetexte.Bar, ioBar);
            if (ioBar == null)
            {
                return;
            }
            // The loop ends only on parsable input inside the SysParams range. Cancel or a fixed
            // input ends the method without a change.
            if (Util.TryParseInput(ioBar, out barValue) && !barRange.NotInRange(barValue))
            {
                break;
            }
            await Dialog.ZeigeAsync(Ausgabetexte.InvalidThing.Replace("{0}", ioBar),
                string.Empty, DialogKnoepfe.Ok);
            if (Dialog.FesteEingabe != null)
            {
                return;
            }
        }

        // Only the field is updated here. The value reaches the record in
        // BaseLoadSaveSpecialDataAsync.
        SetPressureSensorSwitchingThreshold(MuxPressureSensorThreshold.BarToDigits(pressureSensor, barValue));
        DataChangedPruefen();
    }

    /// <summary>
    /// Save the tuning values in the BaseLoadSwitcher db record; for new records on a shared node offer its pressure sensor and report input subscriptions.
    /// </summary>
    private async Task BaseLoadSaveSpecialDataAsync(Model.Components.CircuitBoard cb)
    {
        BaseLoadSwitcherCtl ctl;
        // The controller is assigned inside the condition, so it is non-null past the guard.
        if (!cb.IsBaseLoadSwitcher() ||
            (ctl = GetDataLoader().GetBaseLoadSwitcherCtl()) == null)
        {
            return;
        }

        // Checked before GetOrCreate, which creates the record if it is missing.
        var isCreation = ctl.GetBaseLoadSwitcher(cb.CanNode) == null;
        BaseLoadSwitcher bls = ctl.GetOrCreate(cb.CanNode);
        // Only newly created records on shared nodes get the pressure sensor and report input
        // subscription offers.
        if (isCreation && cb.CanNode.DoNotTouch)
        {
            await FormUtils.OfferCanSensorSubscriptionsAsync(
                ctl.FindPressureSensorShareSources(cb.CanNode), cb.ModuleNr);
            await FormUtils.OfferFailureInputSubscriptionsAsync(
                ctl.FindReportInputShareSources(cb.CanNode), cb.ModuleNr);
        }
        // Empty fields are saved as 0.
        bls.BaseLoadNumber = Convert.ToInt32(EdtBaseLoadNumber ?? 0);
        bls.MaxAllowedActive = Convert.ToInt32(EdtMaxAllowedActive ?? 0);
        // Without a known sensor, the record keeps its stored threshold instead of the field
        // value.
        if (pressureSensor != null)
        {
            bls.PressureSensorSwitchingThreshold = pressureSensorSwitchingThresholdDigits;
        }
        bls.WaitFirstSwitchingSeconds = Convert.ToInt32(EdtWaitFirstSwitchingSeconds ?? 0);
        bls.WaitFurtherSwitchingSeconds = Convert.ToInt32(EdtWaitFurtherSwitchingSeconds ?? 0);
        bls.EmergencySetPressurePercent = Convert.ToInt32(EdtEmergencySetPressurePercent ?? 0);
        // Seconds from the field are converted back to the DrainTimeSeconds10 unit of the record.
        bls.DrainTimeSeconds10 = UnitConversion.SecondsToSeconds10(Convert.ToDouble(EdtDrainTimeSeconds ?? 0));

        // A failed update is logged and reported to the user. It is not thrown, so the caller
        // carries on.
        if (!ctl.Update(bls, bls.DBKey))
        {
            string text = V2Texte.MK_BaseLoadNichtGespeichert + " " + bls.GetTechnicalDescription();
            LogWriter.Instance.Log(MessageType.ERROR, text);
            LogWriter.Instance.LogUserNotification(MessageType.ERROR, text);
        }
    }

    /// <summary>
    /// True only for MaxCleaner boards when a MaxCleaner controller exists.
    /// </summary>
    private bool IsMaxCleanerWithCtl(Model.Components.CircuitBoard cb)
    {
        return MuxCanNode.IsMaxCleaner(cb.CircuitBoardEnum)
            && GetDataLoader().GetMaxCleanerCtl() != null;
    }

    /// <summary>
    /// MaxCleaner, load the fill container quantity (impulses of the fill flow counter converted to liters).
    /// </summary>
    private void MaxCleanerDisplayData(Model.Components.CircuitBoard cb)
    {
        // The section is hidden when the board is not a MaxCleaner or the controller is missing.
        MaxCleanerVisible = IsMaxCleanerWithCtl(cb);
        if (!MaxCleanerVisible)
        {
            return;
        }

        MaxCleanerCtl ctl = GetDataLoader().GetMaxCleanerCtl();
        MaxCleaner mc = ctl.GetMaxCleaner(cb.CanNode);
        BtnEdtMaxCleanerEnabled = mc != null;

        FlowCounter fillFlow = ctl.GetFillFlowCounter(cb.CanNode);
        // The fill quantity can be edited only when both the record and its fill flow counter
        // exist.
        FillContainerEnabled = fillFlow != null && mc != null;
        if (FillContainerEnabled)
        {
            Model.Range impulsRange = SysParams.GetRange<Model.Range>("FillContainerImpulses");
            // Liter limits are derived from the impulse range. For example, with a range of 1 to
            // 10000 impulses and 400 impulses per liter, the maximum is 25 L and the minimum
            // 0.0025 is rounded up to 0.01 L.
            FillContainerMax = (decimal)((double)impulsRange.Max / (double)fillFlow.ImpulsesPerLiter);
            FillContainerMin = (decimal)(Math.Ceiling((double)impulsRange.Min / (double)fillFlow.ImpulsesPerLiter * 100d) / 100d);
            double liters = fillFlow.ImpulsesToLiters(mc.FillContainerImpulses);
            // NaN or values below the minimum show the minimum, values above the maximum show the
            // maximum, and anything else is rounded to two decimals.
            EdtFillContainerLiters = double.IsNaN(liters) || liters < (double)FillContainerMin ? FillContainerMin
                : liters > (double)FillContainerMax ? FillContainerMax : Math.Round((decimal)liters, 2);
        }
        else
        {
            // Without a counter or record, the minimum and value are set to 0 and FillContainerMax
            // keeps its previous value.
            FillContainerMin = 0m;
            EdtFillContainerLiters = 0m;
        }
        // Reset so that loading does not count as a change of the fill quantity.
        fillContainerChanged = false;
    }

    /// <summary>
    /// Save the fill container quantity in the MaxCleaner db record (liters converted to impulses).
    /// </summary>
    private void MaxCleanerSaveSpecialData(Model.Components.CircuitBoard cb)
    {
        MaxCleanerCtl ctl = GetDataLoader().GetMaxCleanerCtl();
        if (!MuxCanNode.IsMaxCleaner(cb.CircuitBoardEnum) || ctl == null)
        {
            return;
        }
        // Makes sure the MaxCleaner record exists for the node before any impulses are written.
        MaxCleaner mc = ctl.GetOrCreate(cb.CanNode);
        FlowCounter fillFlow = ctl.GetFillFlowCounter(cb.CanNode);
        // Written only after an edit, while the field is enabled and a counter is present. The
        // liters are converted back to impulses with the same counter.
        if (fillContainerChanged && FillContainerEnabled && fillFlow != null)
        {
            ctl.SetFillContainerImpulses(cb.CanNode,
                fillFlow.LitersToImpulses((double)(EdtFillContainerLiters ?? 0)));
        }
    }

    /// <summary>
    /// Opens the MaxCleaner settings popup and refreshes the display afterwards.
    /// </summary>
    [RelayCommand]
    public async Task BtnEdtMaxCleanerAsync()
    {
        MaxCleanerCtl ctl = GetDataLoader().GetMaxCleanerCtl();
        // No controller, no board or no record leaves the command without effect.
        MaxCleaner mc = ctl == null || cloneCircuitBoard == null ? null : ctl.GetMaxCleaner(cloneCircuitBoard.CanNode);
        if (mc == null)
        {
            return;
        }

        if (await TaltanorPopupFenster.ZeigeAsync(new UcMaxCleanerViewModel(mc), Ausgabetexte.MaxCleaner, FormConnectorEnum.MAX_CLEANER))
        {
            // The refresh runs with _anzeigen raised, which marks the property updates as display
            // rather than user edits.
            _anzeigen = true;
            MaxCleanerDisplayData(cloneCircuitBoard);
            _anzeigen = false;
        }
    }

    /// <summary>
    /// Asks with Yes/No/Cancel. Only Yes claims ownership of the shared node, then saves the node
    /// right away.
    /// </summary>
    [RelayCommand]
    public async Task BtnModulNrAsync()
    {
        if (cloneCircuitBoard == null)
        {
            return;
        }

        if (await Dialog.ZeigeAsync(Ausgabetexte.CanNodeSetDoTouch,
                Ausgabetexte.Warning, DialogKnoepfe.JaNeinAbbrechen) == DialogErgebnis.Ja)
        {
            canNodeCtl.ClaimOwnership(cloneCircuitBoard.CanNode);

            await VorSpeichernAsync();
            SaveDataAndNotify();
            return;
        }
    }

    /// <summary>
    /// Master data subwindow plus an existing display to be assigned, if any.
    /// </summary>
    [RelayCommand]
    public async Task CmdAddKellnerschlossAsync()
    {
        if (cloneCircuitBoard == null)
        {
            return;
        }

        // A display node picks a lock in a popup and stores it as its own LockDisplayLock with its
        // module number.
        if (cloneCircuitBoard.CanNode.IsDisplay())
        {
            // int.MinValue is passed when no address is selected in the dropdown.
            var waiterLockButtonViewModel = ObsaTra.Desktop.Masken.Moduleinstellungen.UcWaiterLockButtonViewModel.NeuPopup(DrpAddress?.Id ?? int.MinValue);
            if (await TaltanorPopupFenster.ZeigeAsync(waiterLockButtonViewModel, Ausgabetexte.Kellnerschloss, null))
            {
                if (waiterLockButtonViewModel.PopupErgebnis is Model.Data.Lock lockItem)
                {
                    cloneCircuitBoard.CanNode.LockDisplayLock = new LockDisplayLock(cloneCircuitBoard.ModuleNr,
                        lockItem.Type, lockItem.LockIndex);
                }
            }
        }
        else
        {
            // Any other node first writes the fields back, then lets a display module be chosen
            // and copies that display's lock when it has one.
            UpdateData();
            var canNodeViewModel = await PopupAsync([CircuitBoardEnum.DISPLAY_MODULE]);

            if (canNodeViewModel != null
                && await TaltanorPopupFenster.ZeigeAsync(canNodeViewModel, Ausgabetexte.Display, null))
            {
                if (canNodeViewModel.PopupErgebnis is CanNode canNode && canNode.LockDisplayLock != null)
                {
                    cloneCircuitBoard.CanNode.LockDisplayLock = canNode.LockDisplayLock;
                }
            }
        }
        // The lock dropdown is refilled with _anzeigen raised, and then the change check runs for
        // the whole mask.
        _anzeigen = true;
        FillDrpLocks();
        _anzeigen = false;
        DataChangedPruefen();
    }

    [RelayCommand]
    public async Task CmdNewTapPoolAsync()
    {
        // Creates a new tap pool in a popup. Nothing changes when no popup comes back or it is not
        // confirmed.
        var popup = await UcTapPoolViewModel.NeuPopupAsync(true);
        if (popup != null && await TaltanorPopupFenster.ZeigeAsync(popup, Ausgabetexte.TapPool, null))
        {
            if (popup.PopupErgebnis is TapPool tapPool
                && cloneCircuitBoard != null)
            {
                // Gets or creates the tap layout that links the node to the new pool, then
                // rebuilds the dropdown from it.
                var tapLayout = GetDataLoader().GetTapLayoutCtl().GetOrCreateHolzfassTapLayout(
                    cloneCircuitBoard.CanNode, tapPool);
                FillDrpTapPool(tapLayout);
                // Selects the new pool and keeps the previous selection if the pool is not in the
                // rebuilt list.
                DrpTapPool = TapPoolItems.FirstOrDefault(x => x.Id == tapPool.Id) ?? DrpTapPool;
            }
        }
    }

    [RelayCommand]
    public async Task BtnAdditionalParamsAsync()
    {
        if (cloneCircuitBoard == null)
        {
            return;
        }

        // Only a confirmed parameter window saves the node. The button is refreshed in every case.
        if (await FrmCanNodeObjectsParams.ZeigeAsync(cloneCircuitBoard))
        {
            await VorSpeichernAsync();
            SaveData();
        }
        UpdateAdditionalParamsButton();
    }
}

/*
 * Drives the edit mask for one CAN temperature sensor. LoadData takes a stored sensor from the
 * reservoir, or a freshly initialised one in new-entry mode, and clones it into a working copy; it
 * also keeps a second clone as the baseline for per-field change tracking. DisplayData copies the
 * working copy into bindable text and dropdown properties, and UpdateData parses them back before
 * validation, saving or change detection. A save goes through UpdateData, DataValid, Insert or
 * Update, then ResetData reloads. The _anzeigen flag mutes the dropdown change handlers while
 * DisplayData writes properties, and the display checklist keeps its first "All" entry in step
 * with the others.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ObsaTra.DataManager;
using ObsaTra.Model;
using ObsaTra.Model.Components;
using ObsaTra.Model.Data;
using ObsaTra.Model.DataCtl;
using ObsaTra.Model.Domain;
using ObsaTra.Model.InitData;

namespace ObsaTra.Desktop.Masken.SystemComponents;

public partial class UcCanNodeTempSensorViewModel : MaskeViewModel
{
    private readonly CanTempSensorCtl canTempSensorCtl;
    private readonly CircuitBoardCtl circuitBoardCtl;
    /// <summary>
    /// Working copy edited by the mask; it is null when no sensor is shown, after a delete, and
    /// after an insert or duplicate until the next load, so most methods return early on null.
    /// </summary>
    private CanTempSensor cloneCanTempSensor;
    /// <summary>
    /// Snapshot of the working copy taken in LoadData; the comparison lambdas in the constructor
    /// test each field against it.
    /// </summary>
    private CanTempSensor trackerStart;

    /// <summary>
    /// True while DisplayData assigns properties, so the dropdown change handlers ignore those
    /// assignments; it also stops OnDrpCircuitBoardChanged from re-entering through the DisplayData
    /// call it makes.
    /// </summary>
    private bool _anzeigen;
    /// <summary>
    /// Guards DisplayGeaendert, because setting Haken on other entries raises PropertyChanged
    /// again.
    /// </summary>
    private bool _displayAfterCheckActive;

    [ObservableProperty]
    private CircuitBoard _drpCircuitBoard;

    [ObservableProperty]
    private SelectorItem _drpNumber;

    [ObservableProperty]
    private string _edtText;

    /// <summary>
    /// The numeric fields are held as strings for text input and are parsed only in UpdateData.
    /// </summary>
    [ObservableProperty]
    private string _nmRepeatIntervalSeconds;

    [ObservableProperty]
    private string _nmOffsetDegrees;

    [ObservableProperty]
    private string _nmLimitWarnDegrees;

    [ObservableProperty]
    private string _nmLimitErrorDegrees;

    [ObservableProperty]
    private string _lblModulNumbers;

    [ObservableProperty]
    private bool _tlpGlobalVisible;

    [ObservableProperty]
    private bool _pnlModulNumbersVisible;

    public override FussArt Fuss
    {
        get
        {
            return FussArt.SpeichernAbbrechenLoeschen;
        }
    }

    public int EdtTextMaxLength
    {
        get
        {
            return DataLoaderFactory.Instance.TaltanorBasicSettings.MaxDescriptionTxtLength;
        }
    }

    public string LblCircuitBoard
    {
        get
        {
            return Ausgabetexte.CanMember;
        }
    }

    public string LblNumber
    {
        get
        {
            return Ausgabetexte.Number;
        }
    }

    public string LblText
    {
        get
        {
            return Ausgabetexte.Description;
        }
    }

    public string LblDisplayIds
    {
        get
        {
            return Ausgabetexte.EmptyMessageDisplays;
        }
    }

    public string LblRepeatIntervalSeconds
    {
        get
        {
            return Ausgabetexte.Repeat;
        }
    }

    public string LblOffsetDegrees
    {
        get
        {
            return Ausgabetexte.OffsetDegrees;
        }
    }

    public string LblLimitWarnDegrees
    {
        get
        {
            return Ausgabetexte.LimitWarnDegrees;
        }
    }

    public string LblLimitErrorDegrees
    {
        get
        {
            return Ausgabetexte.LimitErrorDegrees;
        }
    }

    public string LblSeconds
    {
        get
        {
            return Ausgabetexte.Seconds;
        }
    }

    public string LblDegrees
    {
        get
        {
            return Ausgabetexte.Degrees;
        }
    }

    public ObservableCollection<CircuitBoard> CircuitBoards { get; } = new();

    public ObservableCollection<SelectorItem> NumberItems { get; } = new();

    public ObservableCollection<DisplayEintrag> DisplayIds { get; } = new();

    /// <summary>
    /// Registers each label/control pair with a lambda that reads both fields at call time; the CAN
    /// node is compared by its tech string, so two node instances with the same string count as
    /// unchanged.
    /// </summary>
    public UcCanNodeTempSensorViewModel()
    {
        canTempSensorCtl = GetDataLoader().GetCanTempSensorCtl();
        circuitBoardCtl = GetDataLoader().GetCircuitBoardCtl();
        FeldVerfolgen("lblText", "edtText", () => cloneCanTempSensor.Text != trackerStart.Text);
        FeldVerfolgen("lblCircuitBoard", "drpCircuitBoard", () => cloneCanTempSensor.CanNode.ToTechStringOrEmpty() != trackerStart.CanNode.ToTechStringOrEmpty());
        FeldVerfolgen("lblDisplayIds", "trvAnzeigedisplays", () => cloneCanTempSensor.DisplayIds != trackerStart.DisplayIds);
        FeldVerfolgen("lblOffsetDegrees", "nmOffsetDegrees", () => cloneCanTempSensor.OffsetDegrees != trackerStart.OffsetDegrees);
        FeldVerfolgen("lblLimitWarnDegrees", "nmLimitWarnDegrees", () => cloneCanTempSensor.LimitWarnDegrees != trackerStart.LimitWarnDegrees);
        FeldVerfolgen("lblLimitErrorDegrees", "nmLimitErrorDegrees", () => cloneCanTempSensor.LimitErrorDegrees != trackerStart.LimitErrorDegrees);
        FeldVerfolgen("lblRepeatIntervalSeconds", "nmRepeatIntervalSeconds", () => cloneCanTempSensor.RepeatIntervalSeconds != trackerStart.RepeatIntervalSeconds);
        FeldVerfolgen("lblNumber", "drpNumber", () => cloneCanTempSensor.Number != trackerStart.Number);
    }

    protected override Task AddNewEntryAsync()
    {
        // New mode must be set before LoadData so it takes the InitDataManager branch.
        SetNewEditMode(state: true);
        SetEditable(LoadData());
        return Task.CompletedTask;
    }

    public override void SetNewEditMode(bool state)
    {
        base.SetNewEditMode(state);
        SetButtonFooter(cloneCanTempSensor != null, state);
        // The duplicate button shows only in new-entry mode, and only when a CAN domain name
        // controller exists and the active module uses domains.
        DuplikatSichtbar = state && GetDataLoader().GetCanDomainNameCtl() != null && GetDataLoader().GetDomainManager().UseDomain(GetActModuleNr());
    }

    public override bool SaveData()
    {
        // Kept in a local because DoSaveData clears the field after an insert.
        var canTempSensor = cloneCanTempSensor;
        if (canTempSensor == null)
        {
            return false;
        }
        bool result = false;
        UpdateData();
        // On invalid input nothing is saved or reset, so the user's entries stay in the mask and
        // the result stays false.
        if (DataValid())
        {
            result = DoSaveData(canTempSensor);
            if (!result)
            {
                return false;
            }
            ResetData();
        }
        return result;
    }

    private bool DoSaveData(CanTempSensor canTempSensor)
    {
        // Insert in new-entry mode, otherwise Update under the sensor's existing DBKey.
        bool result = (NeuAnlageModus ? canTempSensorCtl.Insert(canTempSensor) : canTempSensorCtl.Update(canTempSensor, canTempSensor.DBKey));
        if (!result)
        {
            return false;
        }
        if (NeuAnlageModus)
        {
            // The stored product is fetched by key after the insert, and new mode is left before
            // it is handed to the menu as a new tile.
            var smartProduct = canTempSensorCtl.GetReservoir().GetSmartProduct(canTempSensor.DBKey, true);
            cloneCanTempSensor = null;
            SetNewEditMode(state: false);
            Menue?.NeueKachel(smartProduct);
        }
        else
        {
            FormConnector.Update(canTempSensor);
        }
        return result;
    }

    public override void ResetData()
    {
        SetNewEditMode(state: false);
        SetEditable(LoadData());
    }

    protected override void UpdateData()
    {
        if (cloneCanTempSensor == null)
        {
            return;
        }
        // Zahl keeps the current value when the text is blank or unparsable, so bad input never
        // overwrites a stored limit.
        cloneCanTempSensor.LimitErrorDegrees = Zahl(NmLimitErrorDegrees, cloneCanTempSensor.LimitErrorDegrees);
        cloneCanTempSensor.LimitWarnDegrees = Zahl(NmLimitWarnDegrees, cloneCanTempSensor.LimitWarnDegrees);
        cloneCanTempSensor.OffsetDegrees = Zahl(NmOffsetDegrees, cloneCanTempSensor.OffsetDegrees);
        // Factor is always forced to 1.0 and has no field in the mask.
        cloneCanTempSensor.Factor = 1.0;
        cloneCanTempSensor.Text = Text(EdtText, cloneCanTempSensor.Text);
        cloneCanTempSensor.RepeatIntervalSeconds = NmRepeatIntervalSeconds.ToIntOrDefault(cloneCanTempSensor.RepeatIntervalSeconds);
        cloneCanTempSensor.SetDisplayIdSet(GetTrvDisplays());
        // The number comes from the dropdown, or int.MinValue when none is selected; without a
        // circuit board it is int.MinValue whatever the dropdown shows, and SetCanNode then
        // receives null.
        cloneCanTempSensor.Number = FormUtils.GetDrpValue(DrpNumber, int.MinValue);
        CanNode canNode = DrpCircuitBoard?.CanNode;
        if (canNode == null)
        {
            cloneCanTempSensor.Number = int.MinValue;
        }
        cloneCanTempSensor.SetCanNode(canNode);
    }

    /// <summary>
    /// Accepts a comma or a dot as the decimal sign and parses with the invariant culture; for
    /// example " 12,34 " becomes "12.34", parses to 12.34 and rounds to 12.3. Text with a thousands
    /// separator such as "1.234,5" turns into "1.234.5", fails to parse and keeps the previous
    /// value.
    /// </summary>
    private static double Zahl(string text, double bisher)
    {
        if (string.IsNullOrWhiteSpace(text))
        {
            return bisher;
        }
        if (!double.TryParse(text.Trim().Replace(',', '.'), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var wert))
        {
            return bisher;
        }
        return Math.Round(wert, 1);
    }

    /// <summary>
    /// Formats with one decimal and the German culture, so 12.3 becomes "12,3", which Zahl reads
    /// back unchanged.
    /// </summary>
    private static string Text1(double wert)
    {
        return wert.ToString("0.0", CultureInfo.GetCultureInfo("de-DE"));
    }

    public override bool DataChanged()
    {
        if (cloneCanTempSensor == null)
        {
            return false;
        }
        // Pending edits are pulled into the working copy first; a new entry always counts as
        // changed, otherwise the copy is compared with the stored product.
        UpdateData();
        if (NeuAnlageModus)
        {
            return true;
        }
        return !cloneCanTempSensor.Equals(canTempSensorCtl.GetReservoir().GetSmartProduct(cloneCanTempSensor.DBKey, false));
    }

    protected override SmartProduct LoadData()
    {
        if (NeuAnlageModus)
        {
            cloneCanTempSensor = InitDataManager.Instance.InitCanTempSensor(GetActModuleNr());
        }
        else
        {
            // With no key selected the mask is hidden and only the New action is offered.
            if (FormConnector.DBKeyIsEmpty())
            {
                TlpGlobalVisible = false;
                SetButtonFooter(exists: false, newEntryMode: false);
                cloneCanTempSensor = null;
                NeuSichtbar = true;
                return null;
            }
            cloneCanTempSensor = CanTempSensor.Clone(canTempSensorCtl.GetReservoir().GetSmartProduct(FormConnector.DBKey, true));
        }
        if (cloneCanTempSensor == null)
        {
            // A missing sensor is logged and null is returned, with the footer left as it was.
            LogWriter.Instance.Log(MessageType.ERROR, $"Keinen Sensor gefunden für {FormConnector}");
            return null;
        }
        SetButtonFooter(exists: true, NeuAnlageModus);
        SetHeaderInfos(cloneCanTempSensor);
        HighlightInvalidControls(TaltanorMessageContainer);
        // The baseline is cloned before DisplayData, and FillCircuitBoard must run first because
        // DisplayData picks its selection from CircuitBoards.
        trackerStart = CanTempSensor.Clone(cloneCanTempSensor);
        FillCircuitBoard(cloneCanTempSensor.ModuleNr);
        DisplayData();
        SetVisible();
        return cloneCanTempSensor;
    }

    protected override void DisplayData()
    {
        if (cloneCanTempSensor == null)
        {
            return;
        }
        _anzeigen = true;
        try
        {
            // The sensor's board is matched against the list by Equals, so the dropdown receives
            // an instance from its own items; it is null when there is no match.
            CircuitBoard circuitBoard = circuitBoardCtl.GetCircuitBoard(cloneCanTempSensor.CanNode, true);
            DrpCircuitBoard = ((circuitBoard == null) ? null : CircuitBoards.FirstOrDefault((x) => x.Equals(circuitBoard)));
            // The number options depend on the selected board, so they are rebuilt right after it
            // is chosen.
            FillNumber(DrpCircuitBoard);
            EdtText = cloneCanTempSensor.Text;
            NmRepeatIntervalSeconds = cloneCanTempSensor.RepeatIntervalSeconds.ToString();
            NmLimitErrorDegrees = Text1(cloneCanTempSensor.LimitErrorDegrees);
            NmLimitWarnDegrees = Text1(cloneCanTempSensor.LimitWarnDegrees);
            NmOffsetDegrees = Text1(cloneCanTempSensor.OffsetDegrees);
            FillTrvDisplays();
            TlpGlobalVisible = true;
            SetButtonFooter(exists: true, NeuAnlageModus);
            if (!NeuAnlageModus)
            {
                // In edit mode, validation runs only so that invalid fields get marked; its result
                // is not used here.
                DataValid();
            }
        }
        finally
        {
            // The flag is reset in finally, so an exception cannot leave the dropdown handlers
            // muted.
            _anzeigen = false;
        }
    }

    private void SetVisible()
    {
        // The module number panel needs a loaded sensor and a major version above 51.
        PnlModulNumbersVisible = cloneCanTempSensor != null && DataLoaderFactory.Instance.GetMajorVersion() > 51;
        if (PnlModulNumbersVisible)
        {
            LblModulNumbers = GetDataLoader().GetDomainManager().GetDomainStateDescription(cloneCanTempSensor);
        }
    }

    private void FillCircuitBoard(short moduleNr)
    {
        CircuitBoards.Clear();
        foreach (CircuitBoard tempSensorsCircuitBoard in circuitBoardCtl.GetTempSensorsCircuitBoards(moduleNr))
        {
            CircuitBoards.Add(tempSensorsCircuitBoard);
        }
    }

    /// <summary>
    /// Lists the numbers this board offers for the sensor and selects the item whose Id equals the
    /// current Number, or none if none matches. It runs inside DisplayData, so the new selection
    /// does not write back.
    /// </summary>
    private void FillNumber(CircuitBoard circuitBoard)
    {
        NumberItems.Clear();
        if (circuitBoard == null)
        {
            return;
        }
        var c = cloneCanTempSensor;
        if (c == null)
        {
            return;
        }
        foreach (SelectorItem selector in new Selector(circuitBoard.GetCanTempSensorAvailable(c)).GetSelectors())
        {
            NumberItems.Add(selector);
        }
        DrpNumber = NumberItems.FirstOrDefault((x) => x.Id == c.Number);
    }

    protected override async Task DeleteDataAsync()
    {
        // Nothing happens without a known form connector or a loaded sensor.
        if (FormConnector == null || FormConnector.FormConnectorEnum == FormConnectorEnum.UNKNOWN || cloneCanTempSensor == null)
        {
            return;
        }
        // The && means Delete runs only after the user confirms.
        if (await FormUtils.AskDeleteAsync(Ausgabetexte.TemperatureSensor, canTempSensorCtl, cloneCanTempSensor) && canTempSensorCtl.Delete(cloneCanTempSensor, null))
        {
            cloneCanTempSensor = null;
            // If the menu cannot remove the tile, the mask is emptied in place instead.
            if (Menue == null || !Menue.EntferneKachel(FormConnector))
            {
                TlpGlobalVisible = false;
                SetButtonFooter(exists: false, newEntryMode: false);
            }
            DatenGespeichertMelden();
        }
    }

    protected override bool DataValid()
    {
        // An empty mask counts as valid, so it cannot block other actions.
        if (cloneCanTempSensor == null)
        {
            return true;
        }
        return DataValid(cloneCanTempSensor, false, false);
    }

    private void FillTrvDisplays()
    {
        // Handlers are detached before clearing, so discarded entries no longer call back into
        // this view model.
        foreach (DisplayEintrag item in DisplayIds.ToList())
        {
            item.PropertyChanged -= DisplayGeaendert;
        }
        DisplayIds.Clear();
        DisplayIdSet displayIdSet = cloneCanTempSensor.GetDisplayIdSet();
        // The order matters: index 0 is "All" with Id -1, index 1 is the main module with Id 0,
        // and after them comes one entry per display that has a CAN node, keyed by the node Id.
        // DisplayGeaendert relies on "All" being at index 0.
        DisplayIds.Add(new DisplayEintrag(Ausgabetexte.All, -1, displayIdSet.IsAll));
        DisplayIds.Add(new DisplayEintrag(Ausgabetexte.Mainmodule, 0, displayIdSet.IncludesMainModule));
        foreach (CanDisplay smartProduct in GetDataLoader().GetCanDisplayCtl().GetReservoir().GetSmartProducts(cloneCanTempSensor.ModuleNr))
        {
            if (smartProduct.CanNode != null)
            {
                DisplayIds.Add(new DisplayEintrag(Ausgabetexte.Display + " " + smartProduct.DisplayMember, smartProduct.CanNode.Id, displayIdSet.Contains(smartProduct.CanNode.Id)));
            }
        }
        // Handlers are attached only after every entry exists, so the initial check states raise
        // no events.
        foreach (DisplayEintrag item2 in DisplayIds.ToList())
        {
            item2.PropertyChanged += DisplayGeaendert;
        }
    }

    private DisplayIdSet GetTrvDisplays()
    {
        // The Ids of the checked entries, including -1 for "All" and 0 for the main module, go to
        // DisplayIdSet.Of.
        return DisplayIdSet.Of((from x in DisplayIds
                                where x.Haken
                                select x.Id).ToList());
    }

    private void DisplayGeaendert(object sender, PropertyChangedEventArgs e)
    {
        // Reacts only to changes of Haken, and not to the changes this handler makes itself.
        if (e.PropertyName != "Haken" || _displayAfterCheckActive || sender is not DisplayEintrag displayEintrag)
        {
            return;
        }
        _displayAfterCheckActive = true;
        try
        {
            // Toggling "All" copies its state to every other entry. Unchecking any other entry
            // unchecks "All", and checking the last unchecked one checks it again; with three
            // displays all checked, unchecking one clears "All", and checking it again sets "All".
            if (DisplayIds.IndexOf(displayEintrag) == 0)
            {
                foreach (DisplayEintrag item in DisplayIds.Skip(1))
                {
                    item.Haken = displayEintrag.Haken;
                }
            }
            else if (!displayEintrag.Haken)
            {
                DisplayIds[0].Haken = false;
            }
            else if (DisplayIds.Skip(1).All((d) => d.Haken))
            {
                DisplayIds[0].Haken = true;
            }
        }
        finally
        {
            _displayAfterCheckActive = false;
        }
    }

    protected override async Task DuplicateAsync()
    {
        UcDomainCanNodeEntitysViewModel ucDomainCanNodeEntitysViewModel = new UcDomainCanNodeEntitysViewModel( FormConnectorEnum.CAN_NODE_TEMP_SENSOR);
        // The user picks a source sensor in a popup; cancelling it, or any result that is not a
        // CanTempSensor, ends the method.
        if (!(await TaltanorPopupFenster.ZeigeAsync(ucDomainCanNodeEntitysViewModel, Ausgabetexte.TemperatureSensor, null)) || ucDomainCanNodeEntitysViewModel.PopupErgebnis is not CanTempSensor result)
        {
            return;
        }
        TaltanorMessageContainer ssmsg = new TaltanorMessageContainer("Duplizieren von CanTempSensor");
        CanTempSensor newSen = DuplicateManager.Instance.CreateDuplicate(result, DataLoaderFactory.Instance.GetActiveModuleNr(), ssmsg);
        // Errors are shown, but a returned duplicate is still opened below.
        if (ssmsg.HasError())
        {
            await Dialog.ZeigeAsync(ssmsg.GetMessageStringAllType(), Ausgabetexte.Error, DialogKnoepfe.Ok);
        }
        if (newSen != null)
        {
            // The duplicate is loaded from the reservoir, preset on the form connector and opened
            // as a new tile, with new mode left beforehand.
            var smartProduct = canTempSensorCtl.GetReservoir().GetSmartProduct(newSen.DBKey, true);
            cloneCanTempSensor = null;
            SetNewEditMode(state: false);
            FormConnector.SetSmartProductPreset(smartProduct);
            Menue?.NeueKachel(smartProduct);
        }
    }

    partial void OnDrpCircuitBoardChanged(CircuitBoard value)
    {
        // A cleared selection is ignored, and so is any change made by DisplayData.
        if (cloneCanTempSensor == null || value == null || _anzeigen)
        {
            return;
        }
        // Current edits are captured before the node changes, and the redisplay rebuilds the
        // number list for the new board.
        UpdateData();
        cloneCanTempSensor.SetCanNode(value.CanNode);
        DisplayData();
    }

    partial void OnDrpNumberChanged(SelectorItem value)
    {
        if (cloneCanTempSensor == null || _anzeigen)
        {
            return;
        }
        // Applies the same rule as UpdateData: no board means the number is int.MinValue and the
        // CAN node is set to null. The domain description is then refreshed because it depends on
        // the number.
        cloneCanTempSensor.Number = FormUtils.GetDrpValue(value, int.MinValue);
        CanNode canNode = DrpCircuitBoard?.CanNode;
        if (canNode == null)
        {
            cloneCanTempSensor.Number = int.MinValue;
        }
        cloneCanTempSensor.SetCanNode(canNode);
        if (PnlModulNumbersVisible)
        {
            LblModulNumbers = GetDataLoader().GetDomainManager().GetDomainStateDescription(cloneCanTempSensor);
        }
    }
}

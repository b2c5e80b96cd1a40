/*
 * Edits one side-up station record. LoadData either creates a blank station for the current module
 * or clones the stored one. Integer valve and empty-indicator ids are mapped onto selectable
 * products from two lists filtered by module number, and timeouts, delays and the LED node id
 * become text fields tied to ranges. DisplayData copies the clone into the bound properties, and
 * UpdateData copies them back. SaveData validates the clone, inserts or updates it through the
 * controller, then reloads the stored product. NeuAsync creates a valve or empty indicator in a
 * popup and selects it in the combo box that asked for it.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using ObsaTra.Model;
using ObsaTra.Model.Components;
using ObsaTra.Model.Data;
using ObsaTra.Model.DataCtl;
using ObsaTra.Model.InitData;

namespace ObsaTra.Desktop.Masken.SystemComponents;

public partial class UcSideUpStationViewModel: MaskeViewModel
{
    /// <summary>
    /// Fetched once in the constructor and used for every reservoir read and for Insert, Update and
    /// Delete.
    /// </summary>
    private readonly SideUpStationCtl sideUpStationCtl;

    #region vom Anwender modifizierter Satz
    /// <summary>
    /// Working copy the form edits. It is null when no key is selected, after a delete, or after a
    /// new record is saved, so each method checks it before use.
    /// </summary>
    private SideUpStation cloneSideUpStation;
    /// <summary>
    /// Baseline for change tracking, cloned from the working copy at the end of LoadData so it
    /// includes anything set up there.
    /// </summary>
    private SideUpStation trackerStart;
    #endregion

    public override FussArt Fuss => FussArt.SpeichernAbbrechenLoeschen;

    public string LblDescription => Ausgabetexte.ConfirmationWindowTimeoutSeconds;
    [ObservableProperty] private string _edtDescription;
    /// <summary>
    /// Each field gets its own RangeValue even where the range key is shared. The value SetValue
    /// returns is used both as displayed text and as the stored number, so whatever the range does
    /// to a value affects both directions.
    /// </summary>
    private readonly RangeValue TimeoutS2 = new(SysParams.GetRange<ObsaTra.Model.Range>("SideUpStation.TimeoutMs"));
    private readonly RangeValue TimeoutS3 = new(SysParams.GetRange<ObsaTra.Model.Range>("SideUpStation.TimeoutMs"));
    private readonly RangeValue TurnOffDelayS3 = new(SysParams.GetRange<ObsaTra.Model.Range>("SideUpStation.TurnOffDelayMs"));
    private readonly RangeValue TimeoutS4 = new(SysParams.GetRange<ObsaTra.Model.Range>("SideUpStation.TimeoutMs"));
    private readonly RangeValue TurnOffDelayS4 = new(SysParams.GetRange<ObsaTra.Model.Range>("SideUpStation.TurnOffDelayMs"));
    
    private readonly RangeValue LedNodeId = new(SysParams.GetRange<ObsaTra.Model.Range>("SideUpStation.LedNodeId"));

    public string LblLedNodeId => V2Texte.MK_SU_Becherbeleuchtung;
    [ObservableProperty] private string _nmlLedNodeId;

    public string LblValveIndexS1 => "S1  " + Ausgabetexte.PostingExternalKeysDisabled;
    public string LblValveIndexV1 => V2Texte.MK_SU_V1;
    public string LblEmptyIndexS1 => V2Texte.MK_SU_S1;
    public string LblValveIndexV2 => V2Texte.MK_SU_V2;
    public string LblEmptyIndexS2 => V2Texte.MK_SU_S2;
    public string LblTimeoutS2 => "Timeout S2";
    public string LblValveIndexV3 => V2Texte.MK_SU_V3;
    public string LblEmptyIndexS3 => V2Texte.MK_SU_S3;
    public string LblTimeoutS3 => "Timeout S3";
    public string LblTurnOffDelayS3 => V2Texte.MK_SU_TurnOffDelayS3;
    public string LblValveIndexV4 => V2Texte.MK_SU_V4;
    public string LblEmptyIndexS4 => V2Texte.MK_SU_S4;
    public string LblTimeoutS4 => "Timeout S4";
    public string LblTurnOffDelayS4 => V2Texte.MK_SU_TurnOffDelayS4;
    public string LblMs => "ms";

    [ObservableProperty] private SmartProduct _cmbxValveIndexS1;
    [ObservableProperty] private SmartProduct _cmbxValveIndexV1;
    [ObservableProperty] private SmartProduct _cmbxEmptyIndexS1;

    [ObservableProperty] private SmartProduct _cmbxValveIndexV2;
    [ObservableProperty] private SmartProduct _cmbxEmptyIndexS2;
    [ObservableProperty] private string _nmTimeoutS2;

    [ObservableProperty] private SmartProduct _cmbxValveIndexV3;
    [ObservableProperty] private SmartProduct _cmbxEmptyIndexS3;
    [ObservableProperty] private string _nmTimeoutS3;
    [ObservableProperty] private string _nmTurnOffDelayS3;
    
    [ObservableProperty] private SmartProduct _cmbxValveIndexV4;
    [ObservableProperty] private SmartProduct _cmbxEmptyIndexS4;
    [ObservableProperty] private string _nmTimeoutS4;
    [ObservableProperty] private string _nmTurnOffDelayS4;

    /// <summary>
    /// Shows or hides the form body: true after DisplayData, false when no key is selected or after
    /// a delete that did not remove the tile.
    /// </summary>
    [ObservableProperty] private bool _tlpGlobalVisible;

    public UcSideUpStationViewModel()
    {
        sideUpStationCtl = GetDataLoader()!.GetSideUpStationCtl();
        
        // The lambdas read cloneSideUpStation and trackerStart when they are evaluated, not when
        // registered, so they always compare the current clone with the latest snapshot.
        FeldVerfolgen("lblDescription", "edtDescription", () => cloneSideUpStation.Description != trackerStart.Description);
        FeldVerfolgen("lblLedNodeId", "nmlLedNodeId", () => cloneSideUpStation.LedNodeId != trackerStart.LedNodeId);
        
        FeldVerfolgen("lblValveIndexS1", "cmbxValveIndexS1", () => cloneSideUpStation.ValveIndexS1 != trackerStart.ValveIndexS1);
        FeldVerfolgen("lblValveIndexV1", "cmbxValveIndexV1", () => cloneSideUpStation.ValveIndexV1 != trackerStart.ValveIndexV1);
        FeldVerfolgen("lblEmptyIndexS1", "cmbxEmptyIndexS1", () => cloneSideUpStation.EmptyIndexS1 != trackerStart.EmptyIndexS1);
        
        FeldVerfolgen("lblValveIndexV2", "cmbxValveIndexV2", () => cloneSideUpStation.ValveIndexV2 != trackerStart.ValveIndexV2);
        FeldVerfolgen("lblEmptyIndexS2", "cmbxEmptyIndexS2", () => cloneSideUpStation.EmptyIndexS2 != trackerStart.EmptyIndexS2);
        FeldVerfolgen("lblTimeoutS2", "nmTimeoutS2", () => cloneSideUpStation.TimeoutS2 != trackerStart.TimeoutS2);
        
        FeldVerfolgen("lblValveIndexV3", "cmbxValveIndexV3", () => cloneSideUpStation.ValveIndexV3 != trackerStart.ValveIndexV3);
        FeldVerfolgen("lblEmptyIndexS3", "cmbxEmptyIndexS3", () => cloneSideUpStation.EmptyIndexS3 != trackerStart.EmptyIndexS3);
        FeldVerfolgen("lblTimeoutS3", "nmTimeoutS3", () => cloneSideUpStation.TimeoutS3 != trackerStart.TimeoutS3);
        FeldVerfolgen("lblTurnOffDelayS3", "nmTurnOffDelayS3", () => cloneSideUpStation.TurnOffDelayS3 != trackerStart.TurnOffDelayS3);
        
        FeldVerfolgen("lblValveIndexV4", "cmbxValveIndexV4", () => cloneSideUpStation.ValveIndexV4 != trackerStart.ValveIndexV4);
        FeldVerfolgen("lblEmptyIndexS4", "cmbxEmptyIndexS4", () => cloneSideUpStation.EmptyIndexS4 != trackerStart.EmptyIndexS4);
        FeldVerfolgen("lblTimeoutS4", "nmTimeoutS4", () => cloneSideUpStation.TimeoutS4 != trackerStart.TimeoutS4);
        FeldVerfolgen("lblTurnOffDelayS4", "nmTurnOffDelayS4", () => cloneSideUpStation.TurnOffDelayS4 != trackerStart.TurnOffDelayS4);
    }

    /// <summary>
    /// Item sources for the combo boxes, refilled by FillLists. Selections must be instances from
    /// these collections, which is why Finde searches them instead of building new objects.
    /// </summary>
    public ObservableCollection<SmartProduct> Ventile { get; } = new();
    public ObservableCollection<SmartProduct> Leermelder { get; } = new();

    /// <summary>
    /// Returns the loaded clone, or null when there is nothing to edit. An empty DBKey outside
    /// new-entry mode hides the body and the delete button before returning.
    /// </summary>
    protected override SmartProduct? LoadData()
    {
        if (NeuAnlageModus)
        {
            cloneSideUpStation = new SideUpStation(GetActModuleNr());
        }
        else
        {
            if (FormConnector.DBKeyIsEmpty())
            {
                TlpGlobalVisible = false;
                LoeschenSichtbar = false;
                cloneSideUpStation = null;
                return null;
            }

            cloneSideUpStation = SideUpStation.Clone(
                sideUpStationCtl.GetReservoir().GetSmartProduct(FormConnector.DBKey)
            );
        }

        // Covers a Clone result of null, so the lists and the tracker are left untouched.
        if (cloneSideUpStation == null) return null;

        FillLists();

        SetHeaderInfos(cloneSideUpStation);
        HighlightInvalidControls(TaltanorMessageContainer);
        trackerStart = SideUpStation.Clone(cloneSideUpStation);
        return cloneSideUpStation;
    }

    private void FillLists()
    {
        // Selections are cleared before the collections so no selected item points at an entry
        // that is about to be removed; DisplayData picks them again afterwards.
        CmbxValveIndexS1 = CmbxValveIndexV1 = CmbxValveIndexV2 = CmbxValveIndexV3 = CmbxValveIndexV4 = null;
        CmbxEmptyIndexS1 = CmbxEmptyIndexS2 = CmbxEmptyIndexS3 = CmbxEmptyIndexS4 = null;

        Ventile.Clear();
        foreach (var smartProduct in GetDataLoader()!.GetValveCtl().GetSmartReservoir().GetSmartProducts<SmartProduct>(cloneSideUpStation.ModuleNr))
        {
            Ventile.Add(smartProduct);
        }
        Leermelder.Clear();
        foreach (var smartProduct in GetDataLoader()!.GetEmptyIndicatorCtl().GetSmartReservoir().GetSmartProducts<SmartProduct>(cloneSideUpStation.ModuleNr))
        {
            Leermelder.Add(smartProduct);
        }
    }

    /// <summary>
    /// Matches on the integer of the first key part and returns null when no item matches, so an id
    /// missing from the list leaves the combo box empty.
    /// </summary>
    private static SmartProduct? Finde(IEnumerable<SmartProduct> liste, int id) =>liste.FirstOrDefault(x => x.DBKey.Key1.KeyInt32 == id);

    /// <summary>
    /// int.MinValue marks "nothing selected". Example: V2 left empty, so UpdateData stores
    /// int.MinValue in ValveIndexV2, Finde finds no product with that key, and the combo box shows
    /// nothing again.
    /// </summary>
    private static int Id(SmartProduct? p) => p?.DBKey.Key1.KeyInt32 ?? int.MinValue;

    /// <summary>
    /// Copies every clone value into the bound properties and finishes by showing the body and the
    /// footer buttons for the current mode.
    /// </summary>
    protected override void DisplayData()
    {
        if (cloneSideUpStation == null) return;

        EdtDescription = cloneSideUpStation.Description;
        CmbxValveIndexS1 = Finde(Ventile, cloneSideUpStation.ValveIndexS1);
        CmbxValveIndexV1 = Finde(Ventile, cloneSideUpStation.ValveIndexV1);
        CmbxEmptyIndexS1 = Finde(Leermelder, cloneSideUpStation.EmptyIndexS1);

        CmbxValveIndexV2 = Finde(Ventile, cloneSideUpStation.ValveIndexV2);
        CmbxEmptyIndexS2 = Finde(Leermelder, cloneSideUpStation.EmptyIndexS2);
        NmTimeoutS2 = TimeoutS2.SetValue(cloneSideUpStation.TimeoutS2).ToString();

        CmbxValveIndexV3 = Finde(Ventile, cloneSideUpStation.ValveIndexV3);
        CmbxEmptyIndexS3 = Finde(Leermelder, cloneSideUpStation.EmptyIndexS3);
        NmTimeoutS3 = TimeoutS3.SetValue(cloneSideUpStation.TimeoutS3).ToString();
        NmTurnOffDelayS3 = TurnOffDelayS3.SetValue(cloneSideUpStation.TurnOffDelayS3).ToString();

        CmbxValveIndexV4 = Finde(Ventile, cloneSideUpStation.ValveIndexV4);
        CmbxEmptyIndexS4 = Finde(Leermelder, cloneSideUpStation.EmptyIndexS4);
        NmTimeoutS4 = TimeoutS4.SetValue(cloneSideUpStation.TimeoutS4).ToString();
        NmTurnOffDelayS4 = TurnOffDelayS4.SetValue(cloneSideUpStation.TurnOffDelayS4).ToString();

        NmlLedNodeId = LedNodeId.SetValue(cloneSideUpStation.LedNodeId).ToString();

        TlpGlobalVisible = true;
        SetButtonFooter(true, NeuAnlageModus);
    }

    /// <summary>
    /// Reverse of DisplayData. SaveData, DataChanged and NeuAsync call it first so the clone holds
    /// the values on screen before they use it.
    /// </summary>
    protected override void UpdateData()
    {
        if (cloneSideUpStation == null) return;
        
        cloneSideUpStation.Description = Text(EdtDescription, cloneSideUpStation.Description);

        cloneSideUpStation.ValveIndexS1 = Id(CmbxValveIndexS1);
        cloneSideUpStation.ValveIndexV1 = Id(CmbxValveIndexV1);
        cloneSideUpStation.EmptyIndexS1 = Id(CmbxEmptyIndexS1);
        
        cloneSideUpStation.ValveIndexV2 = Id(CmbxValveIndexV2);
        cloneSideUpStation.EmptyIndexS2 = Id(CmbxEmptyIndexS2);
        cloneSideUpStation.TimeoutS2 = TimeoutS2.SetValue(NmTimeoutS2);
        
        cloneSideUpStation.ValveIndexV3 = Id(CmbxValveIndexV3);
        cloneSideUpStation.EmptyIndexS3 = Id(CmbxEmptyIndexS3);
        cloneSideUpStation.TimeoutS3 = TimeoutS3.SetValue(NmTimeoutS3);
        cloneSideUpStation.TurnOffDelayS3 = TurnOffDelayS3.SetValue(NmTurnOffDelayS3);
        
        cloneSideUpStation.ValveIndexV4 = Id(CmbxValveIndexV4);
        cloneSideUpStation.EmptyIndexS4 = Id(CmbxEmptyIndexS4);
        cloneSideUpStation.TimeoutS4 = TimeoutS4.SetValue(NmTimeoutS4);
        cloneSideUpStation.TurnOffDelayS4 = TurnOffDelayS4.SetValue(NmTurnOffDelayS4);
        
        cloneSideUpStation.LedNodeId = LedNodeId.SetValue(NmlLedNodeId);
    }

    /// <summary>
    /// Returns true only after a successful insert or update of valid data. Invalid data or a
    /// failed write leaves the clone as it is and returns false.
    /// </summary>
    public override bool SaveData()
    {
        if (cloneSideUpStation == null) return false;

        var result = false;
        UpdateData();
        if (DataValid())
        {
            if (NeuAnlageModus)
            {
                result = sideUpStationCtl.Insert(cloneSideUpStation);
            }
            else if (sideUpStationCtl.Update(cloneSideUpStation, cloneSideUpStation.DBKey))
            {
                result = true;
            }

            if (!result) return false;

            // The product is re-read from the reservoir instead of reusing the clone, so the
            // connector and the form get the stored state.
            var freshSideUpStation = sideUpStationCtl.GetReservoir().GetSmartProduct(cloneSideUpStation.DBKey);
            FormConnector.SetSmartProductPreset(freshSideUpStation);
            // A new record ends here: the clone is dropped, edit mode is switched off and a tile
            // is added, skipping the connector update and ResetData below.
            if (NeuAnlageModus)
            {
                cloneSideUpStation = null;
                SetNewEditMode(false);
                Menue?.NeueKachel(freshSideUpStation);
                return true;
            }
            
            FormConnector.Update(freshSideUpStation);
            ResetData();
        }

        return result;
    }

    /// <summary>
    /// With no record loaded, the data counts as valid, so nothing can block on an empty form.
    /// </summary>
    protected override bool DataValid() => cloneSideUpStation == null || DataValid(cloneSideUpStation);

    /// <summary>
    /// Calls UpdateData so that unsaved edits count, which also writes the screen values into the
    /// clone. It compares the clone with the stored product, which is fetched with a second
    /// argument of false.
    /// </summary>
    public override bool DataChanged()
    {
        if (FormConnector == null || cloneSideUpStation == null) return false;
        
        UpdateData();
        return !(cloneSideUpStation.Equals(sideUpStationCtl.GetReservoir().GetSmartProduct(FormConnector.DBKey, false)));
    }
    
    /// <summary>
    /// SetNewEditMode must run first so that LoadData sees NeuAnlageModus and builds a blank
    /// station instead of cloning by key.
    /// </summary>
    protected override Task AddNewEntryAsync()
    {
        SetNewEditMode(true);
        SetEditable(LoadData());
        DisplayData();
        return Task.CompletedTask;
    }
    
    /// <summary>
    /// The footer buttons are enabled only while a record is loaded.
    /// </summary>
    public override void SetNewEditMode(bool state)
    {
        base.SetNewEditMode(state);
        SetButtonFooter(cloneSideUpStation != null, state);
    }

    /// <summary>
    /// Does nothing without a known connector or a loaded record. Otherwise it asks for
    /// confirmation and deletes through the controller.
    /// </summary>
    protected override async Task DeleteDataAsync()
    {
        if (FormConnector == null || FormConnector.FormConnectorEnum == FormConnectorEnum.UNKNOWN || cloneSideUpStation == null) return;
            
        if (await FormUtils.AskDeleteAsync(Ausgabetexte.SideUpCup, sideUpStationCtl, cloneSideUpStation)
            && sideUpStationCtl.Delete(cloneSideUpStation))
        {
            // Datenkörper löschen
            cloneSideUpStation = null;
            // If the menu cannot remove the tile, the form hides its own body and footer instead.
            if (Menue == null || !Menue.EntferneKachel(FormConnector))
            {
                // ua die TableLayFullDataRows auf sichtbar = false setzen
                TlpGlobalVisible = false;
                SetButtonFooter(false, false);
            }

            DatenGespeichertMelden();
        }
    }

    /// <summary>
    /// feld is a combo box name without the Cmbx prefix, such as "ValveIndexV2" or "EmptyIndexS3".
    /// </summary>
    public async Task NeuAsync(string feld)
    {
        if (cloneSideUpStation == null) return;

        UpdateData();
        // Example: "ValveIndexV2" gives id "V2". With description "Pump A" the title base is "Pump
        // A V2"; with a blank description it is null.
        var index = feld.LastIndexOf("Index", System.StringComparison.Ordinal);
        var id = index >= 0 ? feld[(index + "Index".Length)..] : "";
        var titelBasis = string.IsNullOrWhiteSpace(EdtDescription) 
            ? null
            : (EdtDescription.Trim() + " " + id).Trim();

        // Any feld containing "Valve" creates a valve; all other fields create an empty indicator.
        if (feld.Contains("Valve"))
        {
            var p = InitDataManager.Instance.InitNextValve(cloneSideUpStation.ModuleNr, ValveTypeEnum.UNKNOWN, titelBasis);
            var uc = new UcValvesViewModel(p, true);
            if (await TaltanorPopupFenster.ZeigeAsync(uc, Ausgabetexte.Valve))
            {
                if (uc.PopupErgebnis is Valve v)
                {
                    // UpdateData already put the screen values into the clone, so DisplayData
                    // after the refill keeps the other selections, and SetFeld then selects the
                    // new product.
                    FillLists();
                    DisplayData();
                    SetFeld(feld, Finde(Ventile, v.Id));
                }
            }
        }
        else
        {
            // A temporary BeverageLine for the same module carries the new indicator, which is
            // linked to it before the popup edits the board.
            var board = new BeverageLine(cloneSideUpStation.ModuleNr);
            var indi = InitDataManager.Instance.InitEmptyIndicator(cloneSideUpStation.ModuleNr, board, titelBasis);
            board.EmptyIndicator = indi;
            var uc = new UcEmptyIndicatorViewModel(board, true);
            if (await TaltanorPopupFenster.ZeigeAsync(uc, Ausgabetexte.EmptyIndicator))
            {
                if (uc.PopupErgebnis is EmptyIndicator i)
                {
                    FillLists();
                    DisplayData();
                    SetFeld(feld, Finde(Leermelder, i.Id));
                }
            }
        }
    }


    private void SetFeld(string feld, SmartProduct? wert)
    {
        // Sets the property by name through reflection, for example "CmbxEmptyIndexS3". An unknown
        // name yields no property, and the null-conditional makes the call do nothing.
        GetType().GetProperty("Cmbx" + feld)?.SetValue(this, wert);
    }
    
}

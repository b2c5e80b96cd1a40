/*
 * Lists the domain CAN-bus entities of the type chosen in the dropdown as tiles, with one column
 * per module number of the active domain. When another form opens it as a popup, the user can pick
 * one tile to return to that form. LoadData reads the type from DrpSelectType, fetches the items
 * through GetSmartCanAddressItems, creates the columns from GetActDomainModuleNumbers, and puts
 * each module's items into its column, sorted by sort key. It flags a tile when another item
 * shares its bus id and number. A click sets Auswahl, and a double click or SaveData ends the
 * popup with it; without a caller the view only displays and also includes the active module.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ObsaTra.Desktop.Menue;
using ObsaTra.Model;
using ObsaTra.Model.Data;

namespace ObsaTra.Desktop.Masken.SystemComponents;

/// <summary>
/// Steht für einen Domänenkanknoten
/// </summary>
public partial class UcDomainCanNodeEntitysViewModel : MaskeViewModel
{
    #region private Member

    /// <summary>
    /// UNKNOWN marks the standalone view: tiles are not selectable and the active module's items
    /// are loaded too.
    /// </summary>
    private readonly FormConnectorEnum calledByformConnectorEnum;
    /// <summary>
    /// Set while FillDrpSelectType assigns DrpSelectType, so that assignment does not trigger a
    /// reload in OnDrpSelectTypeChanged.
    /// </summary>
    private bool _anzeigen;

    #endregion

    #region public Member

    public override FussArt Fuss => FussArt.Keine;

    public override bool PopupMitKopfUndFuss => false;

    public override (int Breite, int Hoehe) PopupGroesse => (466, 517);

    public string LblSelectType => Ausgabetexte.Select;

    public SmartProduct? Auswahl { get; private set; }

    public ObservableCollection<SelectorItem> SelectTypeItems { get; } = new();

    public ObservableCollection<DomaenenSpalte> Spalten { get; } = new();

    /// <summary>
    /// The collections do not notify this property, so LoadData raises it explicitly. Example:
    /// module 3 with tile X and a duplicate tile Y gives "03: X; *Y".
    /// </summary>
    public string SpaltenText =>
        string.Join(" | ", Spalten.Select(s =>
            s.ModulText + ": " + string.Join("; ", s.Kacheln.Select(k => (k.Cyan ? "*" : "") + k.Text.Trim()))));

    #endregion

    #region public properties

    [ObservableProperty] private SelectorItem? _drpSelectType;
    [ObservableProperty] private bool _drpSelectTypeEnabled = true;

    #endregion

    #region Konstruktoren

    /// <summary>
    /// Steht für einen Domänenkanknoten
    /// </summary>
    public UcDomainCanNodeEntitysViewModel()
    {
        calledByformConnectorEnum = FormConnectorEnum.UNKNOWN;
        FillDrpSelectType();
    }

    /// <summary>
    /// Steht für einen Domänenkanknoten
    /// </summary>
    /// <param name="calledBy">Aufrufer</param>
    public UcDomainCanNodeEntitysViewModel(FormConnectorEnum calledBy)
    {
        calledByformConnectorEnum = calledBy;
        PopupKnoten = new MenueKnoten(FormConnectorEnum.CAN_DOMAIN_ENTITYS, null);
        FillDrpSelectType();
        // A caller fixes the entity type, so the dropdown stays locked to the caller's type.
        DrpSelectTypeEnabled = false;
    }

    #endregion

    #region public Methods

    public override void ResetData()
    {
        // LoadData always returns null here, so SetEditable receives null.
        SetEditable(LoadData());
    }

    #endregion

    #region private Methods

    protected override SmartProduct? LoadData()
    {
        // Clearing first keeps a reload or a type change from mixing in tiles or a selection of
        // the previous type.
        Spalten.Clear();
        Auswahl = null;

        bool loadIncActModule = calledByformConnectorEnum == FormConnectorEnum.UNKNOWN;
        // With no dropdown selection, valves and taps are shown.
        FormConnectorEnum calledByDrp = (FormConnectorEnum)(DrpSelectType?.Id ?? (int) FormConnectorEnum.VALVES_AND_TAPS);

        var nodes = GetSmartCanAddressItems(loadIncActModule, calledByDrp);

        var moduleNrs = GetDataLoader().GetDomainManager().GetActDomainModuleNumbers(GetActModuleNr());
        foreach (var nr in moduleNrs)
        {
            // D2 zero-pads, e.g. module 5 gives "05"; the same format is used below to match items
            // to columns.
            Spalten.Add(new DomaenenSpalte(nr.ToString("D2")));
        }

        foreach (var gruppe in nodes.GroupBy(x => x.ModuleNr))
        {
            var spalte = Spalten.FirstOrDefault(s => s.ModulText == gruppe.Key.ToString("D2"));
            if (spalte == null)
            {
                // Items whose module has no column are not shown.
                continue;
            }

            // For CanNodeInfo the key is module number, then bus id.
            var sortedNodes = gruppe.OrderBy(x => x.GetSortKey(),
                Comparer<DBKey>.Create((a, b) => a.CompareTo(b)));

            foreach (var node in sortedNodes)
            {
                // The duplicate check runs against all loaded nodes, so collisions across modules
                // also mark a tile.
                spalte.Kacheln.Add(new DomaenenKachel(node, ItemIsNotUnique(node, nodes)));
            }
        }

        OnPropertyChanged(nameof(SpaltenText));
        return null;
    }

    /// <summary>
    /// Doppelte Vergabe der Busnodes prüfen
    /// </summary>
    /// <param name="actItem">Zu prüfender Eintrag</param>
    /// <param name="actItems">Gesamtmenge</param>
    /// <returns>Gibt true wenn nicht eindeutig vergeben</returns>
    private static bool ItemIsNotUnique(SmartCanAddress actItem, List<SmartCanAddress> actItems)
        => actItems.Any(item => !item.Equals(actItem) &&
                                item.BusId.Equals(actItem.BusId) &&
                                item.Number.Equals(actItem.Number));

    /// <summary>
    /// Fills the type selector with the entity types GetSmartCanAddressItems lists; the caller's
    /// type is preselected, else the first one.
    /// </summary>
    private void FillDrpSelectType()
    {
        // The order is set first because the DrpSelectType assignment below raises
        // OnDrpSelectTypeChanged.
        _anzeigen = true;
        SelectTypeItems.Clear();
        foreach (var typ in new[]
                 {
                     FormConnectorEnum.CAN_NODE_NO_DISPLAY, FormConnectorEnum.VALVES_AND_TAPS, FormConnectorEnum.FLOW_COUNTER,
                     FormConnectorEnum.EMPTY_INDICATOR, FormConnectorEnum.CAN_NODE_TEMP_SENSOR, FormConnectorEnum.CAN_NODE_SENSOR,
                     FormConnectorEnum.CAN_NODE_FAILURE_SENSOR, FormConnectorEnum.SCALES, FormConnectorEnum.SCALE_DOOR_SENSORS
                 })
        {
            SelectTypeItems.Add(new SelectorItem(Util.EnumTranslate(typ), (int)typ));
        }
        // If the caller's type is not in the list, as with UNKNOWN, the first entry is used: nodes
        // without display.
        DrpSelectType = SelectTypeItems.FirstOrDefault(x => x.Id == (int)calledByformConnectorEnum) ?? SelectTypeItems.FirstOrDefault();
        _anzeigen = false;
    }

    private List<SmartCanAddress> GetSmartCanAddressItems(bool loadIncActModule, FormConnectorEnum calledByDrp)
    {
        var domainManager = GetDataLoader().GetDomainManager();
        var tmpItems = new List<SmartCanAddress>();

        // Any type without a case yields an empty list, so the columns stay empty.
        switch (calledByDrp)
        {
            case FormConnectorEnum.CAN_NODE_NO_DISPLAY:
                foreach (CanNode newNode in domainManager
                             .GetDomainCanNodes(GetActModuleNr(), loadIncActModule)
                             .OrderBy(x => x.ModuleNr)
                             .ThenBy(y => y.BusId))
                {
                    // Raw CAN nodes are wrapped in CanNodeInfo so they provide the same tile lines
                    // and sort key as the other entities.
                    SmartCanAddress tmpDomainCanAddress = new CanNodeInfo();
                    tmpDomainCanAddress.SetCanNode(newNode);
                    tmpItems.Add(tmpDomainCanAddress);
                }

                break;
            case FormConnectorEnum.VALVES_AND_TAPS:
                tmpItems.AddRange(domainManager.GetDomainValves(GetActModuleNr(), loadIncActModule));
                break;
            case FormConnectorEnum.FLOW_COUNTER:
                tmpItems.AddRange(domainManager.GetDomainFlowCounters(GetActModuleNr(), loadIncActModule));
                break;
            case FormConnectorEnum.EMPTY_INDICATOR:
                tmpItems.AddRange(domainManager.GetDomainEmptyIndicators(GetActModuleNr(), loadIncActModule, false));
                break;
            case FormConnectorEnum.CAN_NODE_TEMP_SENSOR:
                // From data version 63 on there is no temperature sensor controller (CanSensor replaces it).
                if (GetDataLoader().GetCanTempSensorCtl() != null)
                    tmpItems.AddRange(domainManager.GetDomainTempSensors(GetActModuleNr(), loadIncActModule));
                break;
            case FormConnectorEnum.CAN_NODE_SENSOR:
                tmpItems.AddRange(domainManager.GetDomainCanSensors(GetActModuleNr(), loadIncActModule));
                break;
            case FormConnectorEnum.CAN_NODE_FAILURE_SENSOR:
                tmpItems.AddRange(domainManager.GetDomainFailureInputSensors(GetActModuleNr(), loadIncActModule));
                break;
            case FormConnectorEnum.SCALES:
                tmpItems.AddRange(domainManager.GetDomainScales(GetActModuleNr(), loadIncActModule));
                break;
            case FormConnectorEnum.SCALE_DOOR_SENSORS:
                tmpItems.AddRange(domainManager.GetDomainScaleDoorSensors(GetActModuleNr(), loadIncActModule));
                break;
        }

        return tmpItems;
    }

    protected override void UpdateData()
    {
        // Im Model ist nichts zu ändern!
    }

    /// <summary>
    /// Nothing in this view is edited, so there is never unsaved data.
    /// </summary>
    public override bool DataChanged() => false;

    protected override bool DataValid()
    {
        return true;
    }

    /// <summary>
    /// A save ends the popup only when there is both a caller and a selection; it returns true
    /// either way.
    /// </summary>
    public override bool SaveData()
    {
        // Formularoperationen
        if (calledByformConnectorEnum != FormConnectorEnum.UNKNOWN && Auswahl != null)
        {
            // Auswahl an Aufrufer zurückgeben
            PopupBeenden(Auswahl);
        }

        return true;
    }

    public void KachelKlick(DomaenenKachel kachel)
    {
        // In the standalone view clicks do nothing.
        if (calledByformConnectorEnum == FormConnectorEnum.UNKNOWN || kachel == null)
        {
            return;
        }

        // Only one tile is highlighted at a time, so every highlight is cleared before the clicked
        // tile is set.
        foreach (var k in Spalten.SelectMany(s => s.Kacheln))
        {
            k.IstAktiv = false;
        }

        kachel.IstAktiv = true;
        Auswahl = kachel.Produkt;
    }

    public void KachelDoppelklick(DomaenenKachel kachel)
    {
        if (calledByformConnectorEnum == FormConnectorEnum.UNKNOWN || kachel == null)
        {
            return;
        }

        Auswahl = kachel.Produkt;
        // A double click returns the item right away without a separate save.
        PopupBeenden(Auswahl);
    }

    /// <summary>
    /// Finds a tile by two-digit module text and zero-based index. An unknown module or an index
    /// out of range gives null, which KachelDoppelklick ignores.
    /// </summary>
    public void Uebernehmen(string modul, int i)
    {
        var spalte = Spalten.FirstOrDefault(s => s.ModulText == modul);
        var kachel = spalte?.Kacheln.ElementAtOrDefault(i);
        KachelDoppelklick(kachel!);
    }

    partial void OnDrpSelectTypeChanged(SelectorItem? value)
    {
        // A type change reloads only outside FillDrpSelectType and only once FormConnector is set.
        if (!_anzeigen && FormConnector != null)
        {
            SetEditable(LoadData());
        }
    }

    #endregion

    #region private Subklassen

    /// <summary>
    /// Erzegt ein konkretes Objekt anhand des Eingangsobjekts
    /// </summary>
    private sealed class CanNodeInfo : SmartCanAddress
    {
        /// <summary>
        /// An empty top line on a valid node leaves the layout decision to MuxTaltanorButtonText.
        /// </summary>
        internal override string GetTopInfo() => CanNode != null ? "" : Ausgabetexte.Error;

        /// <summary>
        /// A DoNotTouch node shows its bus id in the middle and an empty bottom line; any other
        /// node shows "Assigned" and its DisplayMember. A missing node shows Error on all three
        /// lines.
        /// </summary>
        internal override string GetMiddleInfo() =>
            CanNode != null ? (CanNode.DoNotTouch ? CanNode.BusId.ToString() : Ausgabetexte.Assigned) : Ausgabetexte.Error;

        internal override string GetButtonInfo() => CanNode != null ? (CanNode.DoNotTouch ? "" : CanNode.DisplayMember) : Ausgabetexte.Error;

        /// <summary>
        /// The key is module number, then bus id, which gives the column order of the CAN-node
        /// tiles.
        /// </summary>
        internal override DBKey GetSortKey() => new(CanNode.ModuleNr, CanNode.BusId);
    }

    #endregion
}

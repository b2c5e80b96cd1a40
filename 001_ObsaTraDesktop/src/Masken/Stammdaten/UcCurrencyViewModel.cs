/*
 * Lets the user view and edit the currency symbol and currency text in the global settings.
 * LoadData keeps an editable clone of the settings plus a second fetched object as the baseline.
 * DisplayData fills the fields and the selection list from the clone. UpdateData writes the fields
 * back into the clone, which DataChanged compares with the baseline and SaveData hands to
 * globalSettingsCtl.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using ObsaTra.Model;
using ObsaTra.Model.Data;
using ObsaTra.Model.DataCtl;

namespace ObsaTra.Desktop.Masken.Stammdaten;

/// <summary>
/// Diese Klasse ist die Steuerung der Maske "UcCurrency.axaml". 
/// In dieser View wird die Währung verwaltet.
/// </summary>
public partial class UcCurrencyViewModel : MaskeViewModel
{
    private readonly GlobalSettingsCtl globalSettingsCtl;
    public string LblCurrencyText { get => Ausgabetexte.Select; }
    public string LblSymbol { get => Ausgabetexte.Symbol; }
    public string LblText { get => Ausgabetexte.Currency; }
    public ObservableCollection<SelectorItem> CurrencyItems { get; } = [];
    private GlobalSettings cloneGlobalSettings;
    private GlobalSettings SmartProductCompare;
    [ObservableProperty]
    private SelectorItem _drpCurrencyText;
    [ObservableProperty]
    private string _edtSymbol;
    [ObservableProperty]
    private string _edtCurrencyText;

    /// <summary>
    /// Konstruktor der View UcCurrencyViewModel
    /// </summary>
    public UcCurrencyViewModel() : base()
    {
        globalSettingsCtl = GetDataLoader().GetGlobalSettingsCtl();
        // Änderungen an den Feldern beim zugehörigen Label verfolgen
        FeldVerfolgen("lblCurrencyText", "drpCurrencyText", () => cloneGlobalSettings.CurrencyText != SmartProductCompare.CurrencyText);
        FeldVerfolgen("lblText", "edtCurrencyText", () => cloneGlobalSettings.CurrencyText != SmartProductCompare.CurrencyText);
        FeldVerfolgen("lblSymbol", "edtSymbol", () => cloneGlobalSettings.CurrencySymbol != SmartProductCompare.CurrencySymbol);
    }

    protected override SmartProduct? LoadData()
    {
        // Edits go only into the clone, so the uncloned result on the next line remains the
        // baseline for label tracking and DataChanged.
        cloneGlobalSettings = GlobalSettings.Clone(globalSettingsCtl.GetReservoir().GetSmartProduct(FormConnector.DBKey, true));
        SmartProductCompare = globalSettingsCtl.GetReservoir().GetSmartProduct(FormConnector.DBKey, true);
        return cloneGlobalSettings;
    }

    protected override void DisplayData()
    {
        EdtSymbol = cloneGlobalSettings.CurrencySymbol;
        EdtCurrencyText = cloneGlobalSettings.CurrencyText;
        CurrencyItems.Clear();
        CurrencyItems.Add(new SelectorItem("€ / EUR", "EUR"));
        CurrencyItems.Add(new SelectorItem("£ / GBP", "GBP"));
        CurrencyItems.Add(new SelectorItem("$ / USD", "USD"));
        CurrencyItems.Add(new SelectorItem("C / CHF", "CHF"));
        CurrencyItems.Add(new SelectorItem(V2Texte.MK_SonstigeWaehrung, "*"));
        // Items are matched by IdString. A currency text outside the four codes, such as "JPY",
        // falls back to the "*" item, which always exists because it was just added.
        SelectorItem? item = CurrencyItems.FirstOrDefault(x => x.IdString == cloneGlobalSettings.CurrencyText);
        item ??= CurrencyItems.First(x => x.IdString == "*");
        // Selecting a different predefined item runs OnDrpCurrencyTextChanged after the
        // assignments above, so that item's first character replaces the stored symbol.
        DrpCurrencyText = item;
    }

    protected override void UpdateData()
    {
        if (cloneGlobalSettings == null) return;
        cloneGlobalSettings.CurrencySymbol = Text(EdtSymbol, cloneGlobalSettings.CurrencySymbol);
        cloneGlobalSettings.CurrencyText = Text(EdtCurrencyText, cloneGlobalSettings.CurrencyText);
    }

    public override bool DataChanged()
    {
        if (cloneGlobalSettings == null) return false;
        // Fields are copied into the clone first, so pending edits count as changes.
        UpdateData();
        return !cloneGlobalSettings.Equals(SmartProductCompare);
    }

    public override bool SaveData()
    {
        UpdateData();
        bool success = globalSettingsCtl.Update(cloneGlobalSettings, cloneGlobalSettings.DBKey);
        // ResetData runs whether or not Update succeeded.
        ResetData();
        return success;
    }

    /// <summary>
    /// Wird bei Auswahl einer Währung in drpCurrencyText aufgerufen.
    /// </summary>
    partial void OnDrpCurrencyTextChanged(SelectorItem value)
    {
        if (value != null && value.IdString != "*")
        {
            // For "$ / USD" this sets "$" and "USD". The "*" item leaves both fields free for
            // entry.
            EdtSymbol = value.Text[..1];
            EdtCurrencyText = value.IdString;
        }
    }

}

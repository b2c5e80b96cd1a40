/*
 * A view-model base that binds a product key's detail settings to editor fields: price and price
 * group, start-stop behaviour and start key, credit automode, badge restrictions, advance debiting
 * with its millisecond pause, and additional settings. DetailsFuellen loads the fields and
 * rebuilds the dropdown lists from Key, Kca and Helper. ApplyStateToView refreshes the enable and
 * visibility flags and reselects dependent items. DetailsVerfolgen registers the tracked values.
 * The generated change hooks write edits back to Key or Kca only while the inherited laden flag is
 * false, so values set during loading are not written back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ObsaTra.Model;
using ObsaTra.Model.Data;
using ObsaTra.Model.Mux;

namespace ObsaTra.Desktop.Masken.Stammdaten.ProductKey;

/// <summary>
/// Basis für die Detaileigenschaften (Preis, Modul, Automodus, Badgefreigaben, Sonstiges etc.).
/// </summary>
public abstract partial class ProductKeyDetailBasis : ProductKeyEditorBasis
{
    // Preisgruppe (ab V65)
    [ObservableProperty] private int? _drpPriceGroup;

    // Preis
    [ObservableProperty] private string _edtPrice = null!;

    // Start-Stop-Charakteristik
    [ObservableProperty] private SelectorItem _drpStartStopBehaviour = null!;
    /// <summary>
    /// Enabled state for the start key dropdown, computed in ApplyStateToView from the tap key's
    /// start-stop behaviour.
    /// </summary>
    [ObservableProperty] private SelectorItem _drpStartKey = null!;
    [ObservableProperty] private bool _startKeyAktiv;

    // Automodus
    [ObservableProperty] private SelectorItem _drpCreditAutomode = null!;

    // Badgefreigaben
    [ObservableProperty] private SelectorItem _drpRestrictions = null!;
    [ObservableProperty] private bool _chkStaffAllowed;
    [ObservableProperty] private bool _chkBreakfastAllowed;

    // Debitierung im Voraus
    [ObservableProperty] private SelectorItem _drpDebitPermanent = null!;
    [ObservableProperty] private string _nmDebitPermanent = null!;
    /// <summary>
    /// Visibility of the millisecond field, decided by MuxKey.ShowNmDebitPermanet from the key type
    /// and the debit mode.
    /// </summary>
    [ObservableProperty] private bool _debitPermanentMsSichtbar;

    // Zusatzeinstellungen
    [ObservableProperty] private string _btnAdditionalSettings = null!;

    /// <summary>
    /// Asks the data loader for the major version on every read, so it is true from version 65
    /// upward.
    /// </summary>
    public bool AbV65 => DataManager.DataLoaderFactory.Instance.GetMajorVersion() >= 65;
    public string LblPrice => Ausgabetexte.Price;
    public string LblStartStopBehaviour => Ausgabetexte.StartStopBehaviour;
    public string LblStartKey => Ausgabetexte.StartKey;
    public string LblCreditAutomode => Ausgabetexte.CreditAutomode;
    public string LblRestrictions => Ausgabetexte.Restrictions;
    public string LblStaffAllowed => Ausgabetexte.StaffAllowed;
    public string LblBreakfastAllowed => Ausgabetexte.BreakfastAllowed;
    public string LblDebitPermanent => Ausgabetexte.DebitPermanent;
    public string LblMsek => Ausgabetexte.msek;
    public string LblAdditionalSettings => Ausgabetexte.AdditionalSettings;

    // Listen für Dropdowns
    public List<int> PreisgruppenItems { get; } = ProductKeyHelper.PreisgruppenListe();
    /// <summary>
    /// These lists get a new instance in DetailsFuellen, which is why that method raises
    /// PropertyChanged for them by hand.
    /// </summary>
    public List<SelectorItem> StartStopItems { get; private set; } = new();
    public List<SelectorItem> StartKeyItems { get; private set; } = new();
    public List<SelectorItem> CreditAutomodeItems { get; private set; } = new();
    public List<SelectorItem> RestrictionsItems { get; } = ProductKeyHelper.RestrictionsListe();
    public List<SelectorItem> DebitPermanentItems { get; private set; } = new();

    protected void DetailsFuellen()
    {
        // Preis
        EdtPrice = Util.CentToCurrencyString(Key.GetPrice(), true);

        // Preisgruppe
        DrpPriceGroup = PreisgruppenItems.Contains(Key.PriceGroup) ? Key.PriceGroup : null;

        // Zusatztext vorbelegen
        EdtAdditionalText = Helper.ZusatztextVorschlag();
        // The suggested text is written into Key.Description directly, without the laden guard
        // that the change hooks use.
        Key.Description = EdtAdditionalText;

        // Start-Stop-Charakteristik
        StartStopItems = Helper.StartStopBehaviourListe();
        OnPropertyChanged(nameof(StartStopItems));
        // The list is replaced and announced before the selection is set, so the selection refers
        // to an item of the current list.
        DrpStartStopBehaviour = ProductKeyHelper.StartStopBehaviourWahl(StartStopItems, Kca.GetStartStopBehaviour());

        // StartKey
        StartKeyItems = Helper.StartKeyListe(Kca.ActModuleNr);
        OnPropertyChanged(nameof(StartKeyItems));
        // With no start key the id falls back to -1, which matches no item, so the selection
        // becomes null.
        DrpStartKey = StartKeyItems.FirstOrDefault(s => s.Id == (Kca.GetStartKey()?.Id ?? -1)) ?? null!;

        // Automode
        CreditAutomodeItems = Helper.CreditAutomodeListe();
        OnPropertyChanged(nameof(CreditAutomodeItems));
        DrpCreditAutomode = CreditAutomodeItems.FirstOrDefault(s => s.Id == (int)Key.CreditAutomode) ?? null!;

        // Badgefreigaben
        DrpRestrictions = RestrictionsItems.FirstOrDefault(s => s.Id == (int)Key.Restrictions) ?? null!;
        ChkStaffAllowed = Key.StaffAllowed;
        ChkBreakfastAllowed = Key.BreakfastAllowed;

        // Debitierung im Voraus
        DebitPermanentItems = Helper.DebitPermanentListe();
        OnPropertyChanged(nameof(DebitPermanentItems));
        DrpDebitPermanent = DebitPermanentItems.FirstOrDefault(s => s.Id == (int)Key.DebitPermanent) ?? null!;
        // The text comes from Helper.DebitPermanent, the same object that
        // OnNmDebitPermanentChanged uses to convert input back into milliseconds.
        NmDebitPermanent = Helper.DebitPermanent.ToString();

        // Zusatzeinstellungen-Button
        BtnAdditionalSettings = Ausgabetexte.AdditionalSettings + "    " + Helper.GetAdditionalParamsChangedInfo();
    }

    public override void ApplyStateToView()
    {
        // The base state is applied first, before the detail flags and selections are refreshed.
        base.ApplyStateToView();

        var startKey = Kca.GetTapKey();
        StartKeyAktiv = startKey != null && MuxKey.StartKeyEnabled(startKey.StartStopBehaviour);
        DebitPermanentMsSichtbar = MuxKey.ShowNmDebitPermanet(Key.Type, Key.DebitPermanent);

        // The previous laden value is saved and later restored rather than reset to false, so a
        // call made during loading stays in loading mode. Setting laden to true keeps the
        // reselections below from triggering write-back hooks.
        bool lastLaden = laden;
        laden = true;
        DrpBusId = ModulItems.FirstOrDefault(s => s.Id == Key.GetBusId()) ?? null!;
        DrpStartKey = StartKeyItems.FirstOrDefault(s => s.Id == (Kca.GetStartKey()?.Id ?? -1)) ?? null!;
        NmSequenceNumber = Key.SequenceNumber;
        laden = lastLaden;
    }

    protected void DetailsVerfolgen()
    {
        // Each entry pairs a label name with a lambda that reads the current value; enums are
        // tracked by their integer value.
        Verfolge("lblPrice", () => Key.GetPrice().ToString());
        Verfolge("lblStartStopBehaviour", () => ((int)Kca.GetStartStopBehaviour()).ToString());
        Verfolge("lblStartKey", () => Util.ToTechStringOrEmpty((Kca.GetStartKey())));
        Verfolge("lblCreditAutomode", () => ((int)Key.CreditAutomode).ToString());
        Verfolge("lblRestrictions", () => ((int)Key.Restrictions).ToString());
        Verfolge("lblStaffAllowed", () => Key.StaffAllowed.ToString());
        Verfolge("lblBreakfastAllowed", () => Key.BreakfastAllowed.ToString());
        Verfolge("lblDebitPermanent", () => ((int)Key.DebitPermanent).ToString());
        Verfolge("lblDebitPermanentMs", () => Key.DebitPermPauseMs.ToString());
        Verfolge("lblAdditionalSettings", () => Helper.GetAdditionalSettingsValue().ToString());
    }

    // ---- Partial Property Changed ----

    partial void OnDrpPriceGroupChanged(int? value)
    {
        // Clearing the selection leaves the key unchanged. After a new group is set, the price is
        // read back from the key, and assigning EdtPrice also runs OnEdtPriceChanged, which stores
        // that price again.
        if (!laden && value.HasValue)
        {
            Key.PriceGroup = (short)value.Value;
            EdtPrice = Util.CentToCurrencyString(Key.GetPrice(), true);
        }
    }

    partial void OnEdtPriceChanged(string value)
    {
        if (!laden)
            Key.Price_Obsolte = Util.CurrencyStringToCent(value, Key.GetPrice());
    }

    partial void OnDrpStartStopBehaviourChanged(SelectorItem value)
    {
        if (!laden && value != null)
        {
            // The item id is cast to the enum, and the enum's name is passed to Helper.Melden.
            Kca.SetStartStopBehaviour((StartStopBehaviourEnum)value.Id);
            Helper.Melden(((StartStopBehaviourEnum)value.Id).ToString());
        }
    }

    partial void OnDrpStartKeyChanged(SelectorItem value)
    {
        if (!laden && value != null)
        {
            // The key object travels in the item's Tag; a Tag that is not a Key yields null.
            Kca.SetStartKey(value.Tag as Key);
            Helper.Melden("startKey");
        }
    }

    partial void OnDrpCreditAutomodeChanged(SelectorItem value)
    {
        if (!laden && value != null)
            Key.CreditAutomode = (CreditAutomodeEnum)value.Id;
    }

    partial void OnDrpRestrictionsChanged(SelectorItem value)
    {
        if (!laden && value != null)
            Key.Restrictions = (TastenfreigabeEnum)value.Id;
    }

    partial void OnChkStaffAllowedChanged(bool value)
    {
        if (!laden) Key.StaffAllowed = value;
    }

    partial void OnChkBreakfastAllowedChanged(bool value)
    {
        if (!laden) Key.BreakfastAllowed = value;
    }

    partial void OnDrpDebitPermanentChanged(SelectorItem value)
    {
        if (!laden)
        {
            // A null selection, or an id that is not defined in DebitPermanentEnum, is stored as
            // 0.
            Key.DebitPermanent = (DebitPermanentEnum)(value != null && Enum.IsDefined(typeof(DebitPermanentEnum), value.Id) ? value.Id : 0);
            Helper.Melden("drpDebitPermanent");
        }
    }

    partial void OnNmDebitPermanentChanged(string value)
    {
        if (!laden)
            Key.DebitPermPauseMs = Helper.DebitPermanent.SetValue(value);
    }

    [RelayCommand]
    private async Task ZusatzeinstellungenAsync()
    {
        // The caption is refreshed only after the dialog's task completes, so it reflects the
        // changes made there.
        await UcAdditionalParams.ZeigeAsync(Kca);
        BtnAdditionalSettings = Ausgabetexte.AdditionalSettings + "    " + Helper.GetAdditionalParamsChangedInfo();
    }
}

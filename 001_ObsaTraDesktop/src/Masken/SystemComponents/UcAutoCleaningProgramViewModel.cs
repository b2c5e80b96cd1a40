/*
 * Drives an Avalonia editing mask for one automatic cleaning program and the beverage lines
 * attached to it. In new-entry mode, LoadData either creates a fresh program with the next free
 * number; otherwise it clones the stored one and snapshots it. DisplayData pushes the working copy
 * into the bound properties, and UpdateData pulls the edits back before DataChanged, DataValid and
 * SaveData compare, check and write it. The line grid is a separate data set: FillGrid reads it
 * per module and keeps cloned originals, and edits, additions and pending deletions are compared
 * against those originals. SaveTaplines writes the grid only after an existing program was
 * updated. The _anzeigen flag, shared by the display and fill methods, keeps the module dropdown
 * handler from reacting while values are set programmatically.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using CommunityToolkit.Mvvm.ComponentModel;
using Newtonsoft.Json.Linq;
using ObsaTra.DataManager;
using ObsaTra.Desktop.Masken.Auswahl;
using ObsaTra.Model;
using ObsaTra.Model.Data;
using ObsaTra.Model.DataCtl;
using ObsaTra.Model.Mux;
using ObsaTra.Model.Tools;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace ObsaTra.Desktop.Masken.SystemComponents;

public partial class UcAutoCleaningProgramViewModel : MaskeViewModel
{
	/// <summary>
	/// The footer offers save, cancel and delete for this mask.
	/// </summary>
	public override FussArt Fuss => FussArt.SpeichernAbbrechenLoeschen;

	public string LblId => Ausgabetexte.ProgramNumber;
    public string LblName => "Name";
    public string LblDescription => Ausgabetexte.Description;
    public string LblWaitTimeSec => Ausgabetexte.WaitTimeSec;
    public string LblCleaningMasterModuleId => Ausgabetexte.CleaningMasterModuleId;
    public string LblFlushMedium => Ausgabetexte.FlushMedium;
    public string LblRinseMedium => Ausgabetexte.RinseMedium;
    public string LblWaitTimeSecMe => Ausgabetexte.Minutes;

    public string BtnNewBeverageLineText => Ausgabetexte.New + " " + Ausgabetexte.BeverageLine;

    public string HdrBeverageLine => Ausgabetexte.BeverageLine;
    public string HdrModul => Ausgabetexte.Modul;
    public string HdrDelete => Ausgabetexte.Delete;

    /// <summary>
    /// Column headers for the line grid, taken from FieldDefs in the same order as the field
    /// indexes used by TaplineSetzen.
    /// </summary>
    public IReadOnlyList<string> HdrFeld { get; } = FieldDefs.Select(d => d.Label).ToList();

    /// <summary>Kurzfassung der Leitungen: je Zeile Leitung/Modul und die Feldwerte.</summary>
    public string TaplinesText => string.Join(" | ", Taplines.Select(z => z.Leitung + "/" + z.Modul + ": " + string.Join(" ", Enumerable.Range(0, FieldDefs.Count).Select(z.Wert))));

    [ObservableProperty]
    private bool _edtIdReadOnly = true;

    public ObservableCollection<SelectorItem> FlushMediumItems { get; } = new ObservableCollection<SelectorItem>();
    public ObservableCollection<SelectorItem> RinseMediumItems { get; } = new ObservableCollection<SelectorItem>();
    public ObservableCollection<SelectorItem> CleaningMasterModuleItems { get; } = new ObservableCollection<SelectorItem>();
    public ObservableCollection<TaplineZeile> Taplines { get; } = new ObservableCollection<TaplineZeile>();

    /// <summary>Ursprungszustände je (Modul, Ventil)-Schlüssel; leer für reine Neuanlagen.</summary>
    private Dictionary<string, AutoCleaningProgramTaplines> originalsById = new Dictionary<string, AutoCleaningProgramTaplines>();

    /// <summary>Aus der Tabelle entfernte, bereits gespeicherte Leitungen; beim Speichern zu löschen.</summary>
    private readonly List<AutoCleaningProgramTaplines> deleted = new List<AutoCleaningProgramTaplines>();

    /// <summary>Spaltendefinition der Tabelle.</summary>
    internal static readonly IReadOnlyList<TaplineFieldDef> FieldDefs = AutoCleaningTaplineFields.Build();

    private readonly AutoCleaningProgramCtl autoCleaningProgramCtl;
    private readonly AutoCleanerConfigCtl autoCleanerConfigCtl;
    private readonly AutoCleaningProgramTaplinesCtl taplinesCtl;

    /// <summary>
    /// Working copy of the program that the controls edit. It is null when no record is selected,
    /// and after a new program has been inserted.
    /// </summary>
    private  AutoCleaningProgram cloneProgramm;
	/// <summary>
	/// Copy fetched from the reservoir that DataChanged compares against and whose DBKey identifies
	/// the record on update. It stays null in new-entry mode.
	/// </summary>
	private  AutoCleaningProgram SmartProductCompare;
	/// <summary>
	/// Second clone taken at load time. The FeldVerfolgen predicates compare the working copy
	/// against it field by field.
	/// </summary>
	private  AutoCleaningProgram trackerStart;

	/// <summary>
	/// True while values are being pushed into the controls, so OnDrpCleaningMasterModuleIdChanged
	/// ignores those programmatic selections.
	/// </summary>
	private bool _anzeigen;

	[ObservableProperty]
    private string _edtId;
    
    [ObservableProperty]
    private string _edtName;
    
    [ObservableProperty]
    private string _edtDescription;
    
    [ObservableProperty]
    private string _edtWaitTimeSec;
    
    [ObservableProperty]
    private SelectorItem _drpFlushMedium;
    
    [ObservableProperty]
    private SelectorItem _drpRinseMedium;
    
    [ObservableProperty]
    private SelectorItem _drpCleaningMasterModuleId;
    
    [ObservableProperty]
    private bool _tlpGlobalVisible;
    
    [ObservableProperty]
    private bool _taplinesVisible;
    
    [ObservableProperty]
    private string _lblLeitungsgesamtinhalt;
    
    [ObservableProperty]
    private string _lblMaximaleLaugenmenge;

    /// <summary>Programm, dessen Leitungen im Grid gezeigt werden.</summary>
    private AutoCleaningProgram currentProgram;

    public UcAutoCleaningProgramViewModel()
	{
		// All three controllers come from the same data loader. The lines controller is still
		// null-checked everywhere it is used.
		autoCleaningProgramCtl = GetDataLoader().GetAutoCleaningProgramCtl();
		autoCleanerConfigCtl = GetDataLoader().GetAutoCleanerConfigCtl();
		taplinesCtl = GetDataLoader().GetAutoCleaningProgramTaplinesCtl();
		// Each tracked field pairs a label and a control with a predicate that reports whether the
		// working copy differs from the load-time snapshot in that property.
		FeldVerfolgen("lblId", "edtId", () => !(cloneProgramm.Id == trackerStart.Id));
		FeldVerfolgen("lblName", "edtName", () => cloneProgramm.Name != trackerStart.Name);
		FeldVerfolgen("lblDescription", "edtDescription", () => cloneProgramm.Description != trackerStart.Description);
		FeldVerfolgen("lblWaitTimeSec", "edtWaitTimeSec", () => !(cloneProgramm.WaitTimeSec == trackerStart.WaitTimeSec));
		FeldVerfolgen("lblCleaningMasterModuleId", "drpCleaningMasterModuleId", () => !(cloneProgramm.CleaningMasterModuleId == trackerStart.CleaningMasterModuleId));
		FeldVerfolgen("lblFlushMedium", "drpFlushMedium", () => !(cloneProgramm.FlushMedium == trackerStart.FlushMedium));
		FeldVerfolgen("lblRinseMedium", "drpRinseMedium", () => !(cloneProgramm.RinseMedium == trackerStart.RinseMedium));
		// The computed lye amount label is registered with a predicate that never reports a
		// change.
		FeldVerfolgen("lblMaximaleLaugenmenge", () => false);
	}

	public void EdtIdFreigeben()
	{
		// The ID field is unlocked only when a program is loaded and the field is still locked.
		if (!(cloneProgramm == null) && EdtIdReadOnly)
		{
			EdtIdReadOnly = false;
		}
	}

	private void SetFooterButton()
	{
		// Footer buttons depend on whether a program is loaded and whether the mask is in
		// new-entry mode.
		SetButtonFooter(cloneProgramm != null, NeuAnlageModus);
	}

	public override void ResetData()
	{
		// The mode must be set before LoadData, because LoadData branches on NeuAnlageModus.
		SetNewEditMode(false);
		SetEditable(LoadData());
		DisplayData();
		SetFooterButton();
	}

	protected override Task AddNewEntryAsync()
	{
		// Switching to new-entry mode first makes LoadData build a fresh program instead of
		// reading the selected key.
		SetNewEditMode(true);
		TlpGlobalVisible = true;
		SetEditable(LoadData());
		DisplayData();
		SetFooterButton();
		return Task.CompletedTask;
	}

	protected override SmartProduct LoadData()
	{
		if (NeuAnlageModus)
		{
			// A new program gets the next program number straight away and has no stored
			// counterpart to compare with.
			cloneProgramm = autoCleaningProgramCtl.InitNewSmartProduct();
			cloneProgramm.Id = autoCleaningProgramCtl.GetNextProgramNumber();
			SmartProductCompare = null;
		}
		else
		{
			// With no selected key, nothing is loaded and the whole panel is hidden.
			if (FormConnector.DBKeyIsEmpty())
			{
				cloneProgramm = null;
				TlpGlobalVisible = false;
				return null;
			}
			SmartProductCompare = autoCleaningProgramCtl.GetReservoir().GetSmartProduct(FormConnector.DBKey, true);
			// Editing happens on a clone, so the reservoir copy stays untouched until SaveData
			// writes it.
			cloneProgramm = AutoCleaningProgram.Clone(SmartProductCompare);
		}
		// The snapshot is taken after either branch, so field tracking also works for a fresh
		// program.
		trackerStart = AutoCleaningProgram.Clone(cloneProgramm);
		return cloneProgramm;
	}

	protected override void DisplayData()
	{
		// Without a program, the panel and the line grid are cleared.
		if (cloneProgramm == null)
		{
			TlpGlobalVisible = false;
			SetProgram(null);
			return;
		}
		// The flag is reset in finally, so an exception while filling controls cannot leave
		// handlers suppressed.
		_anzeigen = true;
		try
		{
			TlpGlobalVisible = true;
			// int.MinValue is shown as an empty field. The same value also keeps the line grid
			// hidden in SetProgram.
			EdtId = ((cloneProgramm.Id == int.MinValue) ? string.Empty : cloneProgramm.Id.ToString());
			// The program number can be typed freely only for a new entry. Otherwise
			// EdtIdFreigeben must unlock it.
			EdtIdReadOnly = !NeuAnlageModus;
			EdtName = cloneProgramm.Name;
			EdtDescription = cloneProgramm.Description;
			// The stored seconds are shown as minutes with one to two decimals. A converted value
			// of 2 shows "2.0", and 1.256 shows "1.26".
			EdtWaitTimeSec = UnitConversion.SecondsToMinutes(cloneProgramm.WaitTimeSec).ToString("0.0#");
			// The module dropdown is filled first, because GetCleaningConfig reads its selection
			// to decide which flush media are allowed.
			FillCleaningMasterModuleId();
			FillFlushMedium();
			FillRinseMedium();
			// A program that is not yet saved shows no lines. Lines can only be attached after the
			// first save.
			SetProgram(NeuAnlageModus ? null : cloneProgramm);
			UpdateComputedLabels();
			// Stored records are validated on display, so existing problems are highlighted
			// immediately.
			if (!NeuAnlageModus)
			{
				TaltanorMessageContainer taltanorMessageContainer = new TaltanorMessageContainer("AutoCleaningProgram");
				FormConnector.Validate(cloneProgramm, taltanorMessageContainer);
				SetHeaderInfo(taltanorMessageContainer, cloneProgramm);
				HighlightInvalidControls(taltanorMessageContainer);
			}
		}
		finally
		{
			_anzeigen = false;
		}
	}

    /// <summary>
    /// Leitungsgesamtinhalt und maximale Laugenmenge sind reine Sichten; sie
    /// werden bei jeder Änderung neu gerechnet.
    /// </summary>
    private void UpdateComputedLabels()
    {
        // Without a configuration, an inflow rate of 0 liters is passed to both calculations.
        AutoCleanerConfig cleaningConfig = GetCleaningConfig();
        double inflowRateLiters = cleaningConfig == null ? 0d : UnitConversion.L10ToLiters(cleaningConfig.InflowRateL10);
        double totalLineVolumeLiter = MuxAutoCleaning.GetTotalLineVolumeLiter(GetTotalVolumeLiter(), inflowRateLiters);
        LblLeitungsgesamtinhalt = string.Format(Ausgabetexte.TotalLineVolume, totalLineVolumeLiter.ToString("0.00"));

        double lyeDemandLiter = MuxAutoCleaning.GetMinLyeDemandLiter(GetTotalMaxLyeAmountLiter(), inflowRateLiters);
        LblMaximaleLaugenmenge = string.Format(Ausgabetexte.MaxLyeAmount, lyeDemandLiter.ToString("0.00"));
    }

	protected override void UpdateData()
	{
		if (cloneProgramm != null)
		{
			// The number is taken only if it parses. Input " 12 " gives 12, while "abc" keeps the
			// previous ID, and DataValid then reports it.
			if (int.TryParse((EdtId ?? "").Trim(), out var result))
			{
				cloneProgramm.Id = result;
			}
			cloneProgramm.Name = Text(EdtName, cloneProgramm.Name);
			cloneProgramm.Description = Text(EdtDescription, cloneProgramm.Description);
			cloneProgramm.WaitTimeSec = UnitConversion.ParseMinutesToSeconds(EdtWaitTimeSec);
			// An empty dropdown selection keeps the value already held by the working copy.
			cloneProgramm.CleaningMasterModuleId = DrpCleaningMasterModuleId?.Id ?? cloneProgramm.CleaningMasterModuleId;
			cloneProgramm.FlushMedium = ((DrpFlushMedium != null) ? ((CleaningMediumEnum)DrpFlushMedium.Id) : cloneProgramm.FlushMedium);
			cloneProgramm.RinseMedium = ((DrpRinseMedium != null) ? ((CleaningMediumEnum)DrpRinseMedium.Id) : cloneProgramm.RinseMedium);
		}
	}

	public override bool DataChanged()
	{
		// Nothing counts as changed without a connector or program, or when an existing record has
		// no key.
		if (FormConnector == null || cloneProgramm == null || (FormConnector.DBKey == null && !NeuAnlageModus))
		{
			return false;
		}
		// The controls are copied into the working copy first, so the comparison sees pending
		// edits.
		UpdateData();
		if (!cloneProgramm.Equals(SmartProductCompare))
		{
			return true;
		}
		// Die Leitungen werden als eigener Datenbestand verglichen.
		return TaplinesDataChanged();
	}

	protected override bool DataValid()
	{
		if (cloneProgramm == null)
		{
			return true;
		}
		// The base validation result is kept. The number checks below only add messages.
		bool result = DataValid(cloneProgramm, false, false);
		// A number that does not parse, or that is zero or negative (for example "0" or "-3"),
		// gets a warning on the ID field.
		if (!int.TryParse((EdtId ?? "").Trim(), out var result2) || result2 <= 0)
		{
			TaltanorMessageContainer.Add(MessageType.WARNING, cloneProgramm.GetTechnicalDescription(), Ausgabetexte.InvalidThing.Replace("{0}", Ausgabetexte.ProgramNumber + " '" + EdtId + "'"), "edtId");
		}
		else if (!autoCleaningProgramCtl.IsProgramNumberFree(result2, NeuAnlageModus ? null : SmartProductCompare?.DBKey))
		{
			// A number in use is an error: the table's key takes each number once.
			TaltanorMessageContainer.Add(MessageType.ERROR, cloneProgramm.GetTechnicalDescription(), Ausgabetexte.ProgramNumber + " " + result2 + " " + Ausgabetexte.IsAlreadyUsed, "edtId");
		}
		HighlightInvalidControls(TaltanorMessageContainer);
		// Only errors block saving; the warning of an invalid number is highlighted but the base
		// result still decides.
		if (TaltanorMessageContainer.HasError())
		{
			SetHeaderInfo(TaltanorMessageContainer, cloneProgramm);
			return false;
		}
		return result;
	}

	public override bool SaveData()
	{
		if (cloneProgramm == null)
		{
			return false;
		}
		UpdateData();
		bool result = false;
		if (DataValid())
		{
			// Computed before the update, while the compare copy's key still holds the old number.
			// A renumbered program makes the menu re-sort its tiles.
			bool flag = !NeuAnlageModus && cloneProgramm.Id != SmartProductCompare.DBKey.Key1.KeyInt32;
			result = (NeuAnlageModus ? autoCleaningProgramCtl.Insert(cloneProgramm) : autoCleaningProgramCtl.Update(cloneProgramm, SmartProductCompare.DBKey));
			if (!result)
			{
				return false;
			}
			// The stored product is re-read from the reservoir by the new key and handed to the
			// connector as the preset.
			SmartProduct smartProduct = autoCleaningProgramCtl.GetReservoir().GetSmartProduct(cloneProgramm.DBKey, true);
			FormConnector.SetSmartProductPreset(smartProduct);
			// After an insert, the mask leaves new-entry mode and the menu adds a tile. Lines are
			// not saved here, because the grid stays hidden for unsaved programs.
			if (NeuAnlageModus)
			{
				cloneProgramm = null;
				SetNewEditMode(newEntryMode: false);
				Menue?.NeueKachel(smartProduct);
				return result;
			}
			FormConnector.Update(smartProduct);
			FormConnector.DBKey = smartProduct.DBKey;
			if (flag)
			{
				Menue?.SortierenUndAnzeigen();
			}
			// Lines are saved after the program update succeeds. ResetData then reloads both from
			// storage.
			SaveTaplines();
			ResetData();
		}
		return result;
	}

	protected override async Task DeleteDataAsync()
	{
		// The conditions short-circuit. The confirmation dialog appears only with a usable
		// connector and a loaded program, and Delete runs only after confirmation.
		if (!(FormConnector == null) && FormConnector.FormConnectorEnum != 0 && !(cloneProgramm == null) && await FormUtils.AskDeleteAsync(FormConnectorEnum.AUTOCLEANING_PROGRAM.EnumTranslate(), autoCleaningProgramCtl, cloneProgramm) && autoCleaningProgramCtl.Delete(cloneProgramm, null))
		{
			cloneProgramm = null;
			// If the menu cannot remove the tile, the mask hides its own panel and disables the
			// footer buttons instead.
			if (Menue == null || !Menue.EntferneKachel(FormConnector))
			{
                TlpGlobalVisible = false;
                SetProgram(null);
                SetButtonFooter(false, false);
			}
			DatenGespeichertMelden();
		}
	}

	private void FillRinseMedium()
	{
        // Rinse medium always offers WATER and SODA, plus a differing stored value kept by
        // FillCleaningMedium.
        FillCleaningMedium(RinseMediumItems, cloneProgramm.RinseMedium, v => DrpRinseMedium = v, CleaningMediumEnum.WATER, CleaningMediumEnum.SODA);
    }

    private void FillFlushMedium()
    {
        // Allowed flush media depend on the lye type of the cleaning configuration in effect. They
        // are rebuilt whenever the module selection changes.
        FillCleaningMedium(FlushMediumItems, cloneProgramm.FlushMedium, v => DrpFlushMedium = v, MuxAutoCleaning.GetValidFlushMediums(GetCleaningConfig()?.LyeType).ToArray());
    }

    private void FillCleaningMedium(ObservableCollection<SelectorItem> items, CleaningMediumEnum value, Action<SelectorItem> setze, params CleaningMediumEnum[] allowed)
    {
        // The previous flag value is restored at the end, so a call from DisplayData leaves the
        // flag set for the rest of the display.
        bool alt = _anzeigen;
        _anzeigen = true;
        // The selection is cleared before the items, so the bound control never holds an item that
        // is no longer in the list.
        setze(null);
        items.Clear();
        Selector selector = new Selector();
        foreach (CleaningMediumEnum all in allowed)
        {
            selector.Add(new SelectorItem(typeof(CleaningMediumEnum).Name + "_" + all.ToString(), (int)all));
        }
        // When editing, a defined stored value outside the allowed set is still offered. The
        // record then shows what it contains rather than silently switching to another medium.
        if (!NeuAnlageModus && Enum.IsDefined(typeof(CleaningMediumEnum), value) && !allowed.Contains(value))
        {
            selector.Add(new SelectorItem(typeof(CleaningMediumEnum).Name + "_" + value, (int)value));
        }
        foreach (SelectorItem selector2 in selector.GetSelectors())
        {
            items.Add(selector2);
        }
        // The stored value is selected when present, otherwise the first item. With an empty list,
        // the selection stays null.
        setze(items.FirstOrDefault(x => x.Id == (int)value) ?? items.FirstOrDefault());
        _anzeigen = alt;
    }

    /// <summary>Die für die Volumenberechnung maßgebliche Reinigungsmaschinen-Konfiguration: die der
    /// ausgewählten Reinigungsmaschine, sonst die des im Programm hinterlegten Moduls.</summary>
    private AutoCleanerConfig GetCleaningConfig() => autoCleanerConfigCtl?.GetCleaningConfig(DrpCleaningMasterModuleId?.Id ?? cloneProgramm?.CleaningMasterModuleId ?? 0);

    private void FillCleaningMasterModuleId()
    {
        bool alt = _anzeigen;
        _anzeigen = true;
        DrpCleaningMasterModuleId = null;
        CleaningMasterModuleItems.Clear();
        // The first entry, "Local", has ID 0. It is followed by every module ordered by number.
        CleaningMasterModuleItems.Add(new SelectorItem(Ausgabetexte.Local, 0, Ausgabetexte.Local));
        foreach (ObsaTraModule item in from m in DataLoaderFactory.Instance.GetModuls()
                                           orderby m.Number
                                           select m)
        {
            CleaningMasterModuleItems.Add(new SelectorItem(item.ToString(), item.Number, item.ToString()));
        }
        // A stored module ID without a matching entry falls back to "Local".
        DrpCleaningMasterModuleId = CleaningMasterModuleItems.FirstOrDefault(x => x.Id == cloneProgramm.CleaningMasterModuleId) ?? CleaningMasterModuleItems[0];
        _anzeigen = alt;
    }

    /// <summary>Die Leitungen gelten je Programm; ohne gespeichertes Programm gibt es nichts zu zeigen.</summary>
    private void SetProgram(AutoCleaningProgram program)
    {
        currentProgram = program;
        // Lines are shown only with a lines controller and a program whose number is not
        // int.MinValue.
        TaplinesVisible = taplinesCtl != null && program != null && program.Id != int.MinValue;
        if (TaplinesVisible)
        {
            FillGrid();
            return;
        }
        Taplines.Clear();
        // The summary text is refreshed even when the grid is just cleared.
        OnPropertyChanged(nameof(TaplinesText));
    }

    /// <summary>Füllt das Grid aus der Datenbank; als Referenz für Änderungsvergleich und Wiederherstellen
    /// werden die Ursprungswerte mitgelesen.</summary>
    private void FillGrid()
    {
        if (taplinesCtl == null || currentProgram == null)
        {
            return;
        }
        Taplines.Clear();
        originalsById = new Dictionary<string, AutoCleaningProgramTaplines>();
        foreach (short moduleNr in DataLoaderFactory.Instance.ModuleNumbers)
        {
            foreach (AutoCleaningProgramTaplines taplines in taplinesCtl.GetByProgram(moduleNr, currentProgram.Id))
            {
                // Each row edits its own clone. A second clone is kept as the original under the
                // module/valve key, so edits never touch the reference values.
                Taplines.Add(NeueZeile(AutoCleaningProgramTaplines.Clone(taplines)));
                // Dictionary.Add throws when two lines yield the same module/valve key.
                originalsById.Add(taplines.GetModuleValveKey(), AutoCleaningProgramTaplines.Clone(taplines));
            }
        }
        // Pending deletions are dropped, because the grid now mirrors storage again.
        deleted.Clear();
        OnPropertyChanged(nameof(TaplinesText));
    }

    private TaplineZeile NeueZeile(AutoCleaningProgramTaplines item)
    {
        // Only saved rows (non-empty DBKey) get their original back. New rows have none, and the
        // row reports changes through ZeileGeaendert.
        return new TaplineZeile(item, i => (!item.DBKey.IsEmpty && originalsById.TryGetValue(item.GetModuleValveKey(), out var value)) ? value : null, ZeileGeaendert);
    }

    private void ZeileGeaendert()
    {
        // Each row change recomputes both volume labels and the summary text, then triggers the
        // mask's change check.
        UpdateComputedLabels();
        OnPropertyChanged(nameof(TaplinesText));
        DataChangedPruefen();
    }

    private IEnumerable<AutoCleaningProgramTaplines> Rows => Taplines.Select(z => z.Item);

    private double GetTotalVolumeLiter()
    {
        // Without a lines controller or a current program, both volume sums are 0.
        return ((taplinesCtl != null) && (currentProgram != null)) ? taplinesCtl.GetTotalVolumeLiter(Rows) : 0d;
    }

    private double GetTotalMaxLyeAmountLiter()
    {
        return ((taplinesCtl != null) && (currentProgram != null)) ? taplinesCtl.GetTotalMaxLyeAmountLiter(Rows) : 0d;
    }

    /// <summary>Prüft den Leitungs-Datenbestand gegen seine Ursprungswerte; löschvormerkte Leitungen
    /// gelten als Änderung, ebenso frisch hinzugefügte Leitungen ohne Ursprung.</summary>
    private bool TaplinesDataChanged()
    {
        if ((taplinesCtl == null) || (currentProgram == null))
        {
            return false;
        }
        // Any pending deletion alone counts as a change.
        if (deleted.Count > 0)
        {
            return true;
        }
        foreach (AutoCleaningProgramTaplines item in Rows)
        {
            // A row counts as changed if it is new, has no original under its key, or differs from
            // that original.
            if (item.DBKey.IsEmpty || !originalsById.TryGetValue(item.GetModuleValveKey(), out var value) || !item.Equals(value))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>Speichert die Leitungstabelle direkt – Löschen, danach Anlegen und Ändern der
    /// verbliebenen Zeilen – und liest sie anschließend wieder neu ein, damit die Ursprungswerte
    /// dem gespeicherten Stand entsprechen.</summary>
    private void SaveTaplines()
    {
        if (taplinesCtl == null || currentProgram == null)
        {
            return;
        }
        // Pending deletions are executed first, then the remaining rows are inserted or updated.
        foreach (AutoCleaningProgramTaplines item in deleted)
        {
            taplinesCtl.Delete(item, null);
        }
        deleted.Clear();
        // A snapshot list is iterated. New rows are inserted, and saved rows are updated only when
        // they differ from their original.
        foreach (AutoCleaningProgramTaplines item2 in Rows.ToList())
        {
            if (item2.DBKey.IsEmpty)
            {
                taplinesCtl.Insert(item2);
            }
            else if (!originalsById.TryGetValue(item2.GetModuleValveKey(), out var value) || !item2.Equals(value))
            {
                taplinesCtl.Update(item2, item2.DBKey);
            }
        }
        // Re-reading the grid makes the stored state the new reference for change detection.
        FillGrid();
    }

    /// <summary>Setzt einen Feldwert einer Tabellenzeile.</summary>
    public void TaplineSetzen(int zeile, int feld, string text)
    {
        // The row index addresses Taplines directly. An index out of range throws.
        Taplines[zeile].SetzeWert(feld, text);
    }

    public async Task TaplineBearbeitenAsync(int zeile)
    {
        var aktuell = Taplines[zeile].Item;
        // Alle Sätze im Kopieren-Dialog wählbar, auch die frisch hinzugefügten.
        var uebrige = Rows.ToList();
        // The current line and all rows, including unsaved ones, are offered as copy targets. A
        // null result means the dialog was cancelled.
        var ergebnis = await FrmAutoCleaningTapline.ZeigeAsync(aktuell, uebrige);
        if (ergebnis == null)
        {
            return;
        }

        // When target rows were selected, values go only to those rows; otherwise only to the
        // edited line.
        if (ergebnis.ApplyToSelected.Count > 0)
        {
            foreach (var andere in ergebnis.ApplyToSelected)
            {
                ergebnis.CopyValuesTo(andere);
            }
        }
        else
        {
            ergebnis.CopyValuesTo(aktuell);
        }
        // All rows are refreshed, because values may have been copied into rows other than the
        // edited one.
        foreach (var z in Taplines)
        {
            z.Aktualisieren();
        }
        ZeileGeaendert();
    }

    public async Task TaplineLoeschenAsync(int zeile)
    {
        var z = Taplines[zeile];
        if (z.Item.DBKey.IsEmpty)
        {
            // Noch nicht gespeichert: ohne Rückfrage entfernen.
            Taplines.Remove(z);
            ZeileGeaendert();
            return;
        }
        // Saved lines need confirmation. They are only queued in deleted and are removed from
        // storage in SaveTaplines.
        if (await FormUtils.AskDeleteAsync(Ausgabetexte.BeverageLine, taplinesCtl, z.Item))
        {
            deleted.Add(z.Item);
            Taplines.Remove(z);
            ZeileGeaendert();
        }
    }

    /// <summary>Neue Leitung an das Ende des Grids anhängen.</summary>
    public async Task BtnNewBeverageLineAsync()
    {
        // Lines can only be added to a saved program that has a valid number.
        if (taplinesCtl == null || currentProgram == null || currentProgram.Id == int.MinValue)
        {
            return;
        }
        short nr = DataLoaderFactory.Instance.GetActiveModuleNr();
        // Layouts are offered for the active module only, with the current rows passed to the
        // controller.
        var available = taplinesCtl.GetAvailableTapLayouts(nr, Rows).Cast<SmartProduct>().ToList();
        if (available.Count == 0)
        {
            await Dialog.ZeigeAsync(V2Texte.MK_KeineWeiterenLeitungen, Ausgabetexte.New, DialogKnoepfe.Ok);
            return;
        }
        var spalten = new List<FrmSelectSmartProduct.GridColumn>
	    {
	        new FrmSelectSmartProduct.GridColumn(Ausgabetexte.Modul, 40, (p) => ((TapLayout)p).ModuleNr),
	        new FrmSelectSmartProduct.GridColumn(Ausgabetexte.Discription, 50, (p) => ((TapLayout)p).Type.EnumTranslate()),
	        new FrmSelectSmartProduct.GridColumn(Ausgabetexte.Discription, 130, (p) => ((TapLayout)p).DisplayMemberValve)
	    };
        // The bulk-entry dialog appears only when the grid was empty before adding. Otherwise each
        // new line copies every field of the last existing row; for example, with three rows, all
        // new lines take row three's values.
        bool offerBulkEntry = Taplines.Count == 0;
        AutoCleaningProgramTaplines lastExisting = (Taplines.Count > 0) ? Taplines[Taplines.Count - 1].Item : null;
        var newlyAdded = new List<AutoCleaningProgramTaplines>();
        // Only selected items that are TapLayout instances become new lines. They are appended
        // unsaved, with an empty DBKey.
        foreach (SmartProduct item2 in await FrmSelectSmartProduct.AuswaehlenMehrereAsync(available, Ausgabetexte.BeverageLine, spalten))
        {
            if (item2 is TapLayout layout)
            {
                AutoCleaningProgramTaplines item = taplinesCtl.InitNewSmartProduct(layout.ModuleNr, currentProgram, layout);
                if (lastExisting != null)
                {
                    // Feldwerte aus der letzten Leitung übernehmen.
                    foreach (TaplineFieldDef d in FieldDefs)
                    {
                        d.Set(item, d.Get(lastExisting));
                    }
                }
                Taplines.Add(NeueZeile(item));
                newlyAdded.Add(item);
            }
        }
        if (offerBulkEntry && newlyAdded.Count > 0)
        {
            // A null result from the bulk dialog leaves the new lines with their initial values.
            var ergebnis = await FrmAutoCleaningTapline.ZeigeFuerNeueAsync(newlyAdded);
            if (ergebnis != null)
            {
                foreach (var andere in ergebnis.ApplyToSelected)
                {
                    ergebnis.CopyValuesTo(andere);
                }
            }
        }
        // Rows are refreshed after copying, so the grid shows values set through the dialogs.
        foreach (TaplineZeile z in Taplines)
        {
            z.Aktualisieren();
        }
        ZeileGeaendert();
    }

    partial void OnDrpCleaningMasterModuleIdChanged(SelectorItem value)
    {
        // Programmatic selections during display or filling are ignored. Only a user's choice of
        // cleaning machine rebuilds the flush media and recomputes the volumes.
        if (value == null || cloneProgramm == null || _anzeigen)
        {
            return;
        }
        FillFlushMedium();
        UpdateComputedLabels();
    }
}

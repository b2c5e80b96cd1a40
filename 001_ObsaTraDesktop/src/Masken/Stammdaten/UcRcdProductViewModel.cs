/*
 * Lets a user edit one RcdArticle, including its drink article name and group, its product keys,
 * the follow credits of each key and its transponder codes. LoadData builds an editable clone and
 * a separate comparison copy, then fills the Tasten, Folgekredite and Transponder collections from
 * the clone. Row edits, deletions and picker results go into the clone and set myDataIsChanged
 * through TabelleGeaendert. DataChanged compares the clone with the copy, and SaveData writes the
 * clone back through rcdArticleCtl and reloads it. While _laden is set, change tracking and
 * follow-credit refreshes are suppressed so that loading the grids is not counted as an edit.
 */
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using ObsaTra.DataManager;
using ObsaTra.Desktop.Masken;
using ObsaTra.Desktop.Masken.Auswahl;
using ObsaTra.Desktop.Masken.Stammdaten;
using ObsaTra.Desktop.Menue;
using ObsaTra.Model;
using ObsaTra.Model.Components;
using ObsaTra.Model.Data;
using ObsaTra.Model.DataCtl;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace ObsaTra.Desktop.Masken.Stammdaten;

public partial class UcRcdProductViewModel 
	: MaskeViewModel
{
	/// <summary>
	/// Both controllers are fetched once in the constructor: drinkArticleCtl supplies selectable
	/// drink articles and the group forecast, and rcdArticleCtl creates, numbers, validates, saves
	/// and deletes RCD articles.
	/// </summary>
	private readonly DrinkArticleCtl drinkArticleCtl;
	private readonly RcdArticleCtl rcdArticleCtl;

	/// <summary>
	/// Every edit goes into this instance. It is null when no record is shown, after a delete, or
	/// after a new entry is saved, and several methods return early in that case.
	/// </summary>
	private RcdArticle? cloneRcdArticle;
	/// <summary>
	/// Baseline for DataChanged, compared with the clone by Equals.
	/// </summary>
	private RcdArticle? SmartProductCompare;

	/// <summary>
	/// Ored into the DataChanged result, so an edit counts even when the clone still equals the
	/// comparison copy; only LoadData resets it.
	/// </summary>
	private bool myDataIsChanged;
	/// <summary>
	/// True only while LoadData runs; the early return for an empty key also clears it.
	/// </summary>
	private bool _laden;

	[ObservableProperty]
	private bool _pnlGlobalVisible;

	[ObservableProperty]
	private string _edtDescription;

	[ObservableProperty]
	private DrinkArticleGroup _drpBeverageGroup;

	[ObservableProperty]
	private RcdZeile? _aktuelleTaste;

	[ObservableProperty]
	private FolgekreditZeile? _aktuellerFolgekredit;

	[ObservableProperty]
	private bool _folgekrediteVisible;

	public override FussArt Fuss
	{ get { return FussArt.SpeichernAbbrechenLoeschen; } }

	/// <summary>
	/// Depends on the data source's major version: at version 60 the group dropdown is shown but
	/// price groups are not, so prices stay editable.
	/// </summary>
	public bool BeverageGroupVisible
	{ get { return DataLoaderFactory.Instance.GetMajorVersion() >= 50; } }

	public bool PriceGroupVisible
	{ get { return DataLoaderFactory.Instance.GetMajorVersion() >= 65; } }

	/// <summary>
	/// Prices are read-only exactly when price groups are shown.
	/// </summary>
	public bool PriceReadOnly
	{ get { return PriceGroupVisible; } }

	public ObservableCollection<RcdZeile> Tasten { get; } = [];

	public ObservableCollection<FolgekreditZeile> Folgekredite { get; } = [];

	public ObservableCollection<string> Transponder { get; } = [];

	public ObservableCollection<DrinkArticleGroup> BeverageGroups { get; } = [];

	/// <summary>
	/// Labels "1" to "4"; TestZustand prints PriceGroupIndex + 1, so index 0 corresponds to "1".
	/// </summary>
	public List<string> PriceGroupItems { get; } = [.. Enumerable.Range(1, 4).Select(i => i.ToString())];

	public List<string> PortDefaultsItems { get; } = ["20 ml (1,900 sec)", "40 ml (3,600 sec)", "100 ml (4,000 sec)", Ausgabetexte.Benutzerdefiniert];

	/// <summary>
	/// Three ids aligned by position with the three FreigabeItems labels.
	/// </summary>
	internal static readonly List<int> FreigabeIds = [0, 1, 2];
	public List<string> FreigabeItems { get; } = [Ausgabetexte.Standard, Ausgabetexte.Always, Ausgabetexte.Debitlock];

	public string LblDescription
	{ get { return Ausgabetexte.Description; } }

	public string LblBeverageGroup
	{ get { return Ausgabetexte.BeverageGroup; } }

	public string HdrKeynumber => Ausgabetexte.Keynumber;

	public string HdrDrinkArticle => Ausgabetexte.DrinkArticle;

	public string HdrPriceGroup => Ausgabetexte.PriceGroup;

	public string HdrPrice => Ausgabetexte.Price;

	public string HdrAmount => $"{Ausgabetexte.Amount} (ml)";

	public string HdrPortioningTime => Ausgabetexte.PortioningTime;

	public string HdrPortDefaults => Ausgabetexte.Portioniervorgaben;

	public string HdrCreditAutomode => Ausgabetexte.CreditAutomode;

	public string HdrKeyBehavior => Ausgabetexte.KeyBehavior;

	public string HdrFreeFrom => Ausgabetexte.FreeFrom;

	public string HdrLockedAfter => Ausgabetexte.LockedAfter;

	public string HdrBreakfastAllowed => Ausgabetexte.BreakfastAllowed;

	public string HdrStaffAllowed => Ausgabetexte.StaffAllowed;

	public string HdrDelete => Ausgabetexte.Delete;

	public string HdrName => Ausgabetexte.Name;

	public string HdrPieces => Ausgabetexte.Pieces;

	public string HdrIdent => Ausgabetexte.Ident;

	public string GrpFollowCredits => Ausgabetexte.Folgekredite;

	public string GrpPouringTransponders => Ausgabetexte.PouringTransponders;

	public UcRcdProductViewModel()
	{
		drinkArticleCtl = GetDataLoader().GetDrinkArticleCtl();
		rcdArticleCtl = GetDataLoader().GetRcdArticleCtl();
	}

	public override void SetNewEditMode(bool newEntryMode)
	{
		base.SetNewEditMode(newEntryMode);
		// The first argument tells the footer whether a record is loaded.
		SetButtonFooter(cloneRcdArticle != null, newEntryMode);
	}

	protected override Task AddNewEntryAsync()
	{
		// The mode must be set before LoadData, which branches on NeuAnlageModus to create a fresh
		// article.
		SetNewEditMode(true);
		SetEditable(LoadData());
		return Task.CompletedTask;
	}

	protected override SmartProduct? LoadData()
	{
		_laden = true;
		if (NeuAnlageModus)
		{
			// The newly created article is cloned, and its drink article gets a forecast group
			// before anything is shown.
			cloneRcdArticle = RcdArticle.Clone(rcdArticleCtl.CreateRcdArticle(GetActModuleNr()));
			drinkArticleCtl.ForecastDrinkArticleGroup(cloneRcdArticle.DrinkArticle);
		}
		else
		{
			// With no key selected, the panel is hidden, the clone cleared and the footer disabled
			// before null is returned.
			if (FormConnector.DBKeyIsEmpty())
			{
				PnlGlobalVisible = false;
				cloneRcdArticle = null;
				SetButtonFooter(false, false);
				_laden = false;
				return null;
			}
			cloneRcdArticle = rcdArticleCtl.CreateRcdArticle(GetActModuleNr(), FormConnector.DBKey);
		}

		// The comparison copy is loaded separately from the edited clone, so DataChanged can
		// detect edits by equality. In new-entry mode it is a copy of the freshly created clone.
		SmartProductCompare = NeuAnlageModus
			? RcdArticle.Clone(cloneRcdArticle)
			: rcdArticleCtl.CreateRcdArticle(GetActModuleNr(), FormConnector.DBKey);
		// In edit mode the comparison copy is read again by DBKey, so the footer depends on that
		// read succeeding.
		SetButtonFooter(SmartProductCompare != null, NeuAnlageModus);
		LogWriter.Instance.Log(MessageType.DBLOG, cloneRcdArticle.ToJson());

		EdtDescription = cloneRcdArticle.DrinkArticle.Name;
		FillKeyGrid();
		// The follow credits are filled explicitly here because OnAktuelleTasteChanged ignores the
		// selection change while _laden is set.
		AktuelleTaste = Tasten.FirstOrDefault();
		FillFollowCreditsGrid(AktuelleTaste?.Key);
		FillPouringTransponders();

		PnlGlobalVisible = true;

		if (!NeuAnlageModus)
		{
			// Validation messages are collected and shown in the header only for existing records.
			var schankVerbot = new TaltanorMessageContainer("RCD");
			FormConnector.Validate(cloneRcdArticle, schankVerbot);
			SetHeaderInfo(schankVerbot, cloneRcdArticle);
		}

		FillDrpBeverageGroup();

		myDataIsChanged = false;
		_laden = false;
		return cloneRcdArticle;
	}

	private void FillDrpBeverageGroup()
	{
		// The selection is cleared and then restored by Equals against the clone's group; if that
		// group is not in the POOL list, the dropdown stays empty.
		DrpBeverageGroup = null;
		BeverageGroups.Clear();
		if (GetDataLoader().GetDrinkArticleGroupsCtl() != null)
		{
			foreach (DrinkArticleGroup bg in GetDataLoader().GetDrinkArticleGroupsCtl().GetReservoir().GetSmartProducts(DrinkArticleGroupTypeEnum.POOL, false))
			{
				BeverageGroups.Add(bg);
			}
		}

		if (cloneRcdArticle.DrinkArticle != null)
		{
			DrpBeverageGroup = BeverageGroups.FirstOrDefault(x => x.Equals(cloneRcdArticle.DrinkArticle.DrinkArticleGroup));
		}
	}

	private void FillPouringTransponders()
	{
		Transponder.Clear();
		foreach (string code in cloneRcdArticle.TransponderCodes)
		{
			Transponder.Add(code);
		}
	}

	private void FillKeyGrid()
	{
		// The selected key is remembered so the selection survives the rebuild. Flagged keys are
		// skipped and the rest are sorted: keys with numbers 3, 1 and 2, where 2 is flagged, give
		// rows 1 and 3. If the remembered key was dropped, the selection becomes null.
		var vorher = AktuelleTaste?.Key;
		Tasten.Clear();
		foreach (RcdProductKey rctProductKey in cloneRcdArticle.RctProductKeys
				.Where(x => !x.DeleteMeFlag)
				.OrderBy(x => x.SequenceNumber))
		{
			Tasten.Add(new RcdZeile(rctProductKey, this));
		}
		AktuelleTaste = Tasten.FirstOrDefault(z => z.Key == vorher);
	}

	internal void TabelleGeaendert()
	{
		if (!_laden)
		{
			myDataIsChanged = true;
			DataChangedPruefen();
		}
	}

	partial void OnAktuelleTasteChanged(RcdZeile? value)
	{
		if (!_laden)
		{
			FillFollowCreditsGrid(value?.Key);
		}
	}

	private void FillFollowCreditsGrid(RcdProductKey? key)
	{
		Folgekredite.Clear();
		if (key != null)
		{
			foreach (FollowCredit credit in key.FollowCredits
				.Where(x => !x.DeleteMeFlag))
			{
				Folgekredite.Add(new FolgekreditZeile(credit, this));
			}
		}
		// Visibility counts every entry in FollowCredits, flagged ones included, while the grid
		// lists only unflagged credits.
		FolgekrediteVisible = key?.FollowCredits != null && key.FollowCredits.Count > 0;
		return;
	}

	public async Task AddNewRctProductKeyAsync()
	{
		if (cloneRcdArticle == null)
		{
			return;
		}
		// The new key gets the module number and the controller's next sequence number. It is then
		// selected and the drink picker opens at once. If the picker is cancelled, the key stays
		// without an article, but the change is still flagged.
		RcdProductKey key = new(GetActModuleNr())
		{
			ModuleNr = GetActModuleNr()
		};
		key.SequenceNumber = rcdArticleCtl.GetNextSequenceNumber(cloneRcdArticle, GetActModuleNr());
		cloneRcdArticle.AddRctProductKey(key);
		FillKeyGrid();
		AktuelleTaste = Tasten.FirstOrDefault(z => z.Key == key);
		await SetDrinkArticleAsync(AktuelleTaste);
		myDataIsChanged = true;
		DataChangedPruefen();
	}

	public async Task DeleteRctProductAsync(RcdZeile? zeile)
	{
		if (zeile != null)
		{
			// Only Ok flags the key; it is not removed, and FillKeyGrid drops it from the rows.
			// The rebuild and the footer check also run when zeile is null or the dialog is
			// cancelled.
			bool ok = (await Dialog.ZeigeAsync(Ausgabetexte.Delete, "Confirmation", DialogKnoepfe.OkAbbrechen)) == DialogErgebnis.Ok;
			if (ok)
			{
				zeile.Key.DeleteMeFlag = true;
				myDataIsChanged = true;
				FillFollowCreditsGrid(zeile.Key);
			}
		}
		FillKeyGrid();
		DataChangedPruefen();
	}

	/// <summary>
	/// Zum Test: Getränk für die erste Zeile zuordnen: siehe SetDrinkArticleAsync.
	/// </summary>
	public async Task TestArtikelErsteZeileAsync()
	{
		await SetDrinkArticleAsync(Tasten.FirstOrDefault());
	}

	/// <summary>
	/// Edit Drinkarticle: Zuordnen eines Getränks
	/// </summary>
	/// <param name="zeile"></param>
	public async Task SetDrinkArticleAsync(RcdZeile? zeile)
	{
		if (zeile == null)
		{
			return;
		}
		// A null result means the picker was cancelled, and nothing changes.
		DrinkArticle? drinkArticle = await FrmSelectArticle.AuswaehlenAsync(Ausgabetexte.DrinkArticle, drinkArticleCtl.GetDrinkArticles(), null, SelectArtikelFormParmFactory.Default());
		if (drinkArticle != null)
		{
			zeile.Key.SetDrinkArticle(drinkArticle);
			zeile.Aktualisieren();
			TabelleGeaendert();
		}
	}

	public async Task BtnAddFollowCreditsAsync()
	{
		var key = AktuelleTaste?.Key;
		if (key == null)
		{
			return;
		}
		// A credit with no article is appended and selected, the picker opens for it, and the grid
		// is refilled afterwards to show the chosen article.
		FollowCredit neuer = key.AddFollowCredit(null);
		FillFollowCreditsGrid(key);
		FolgekrediteVisible = true;
		AktuellerFolgekredit = Folgekredite.FirstOrDefault(z => z.Credit == neuer);
		await SetFollowCreditAsync(AktuellerFolgekredit);
		FillFollowCreditsGrid(key);
		myDataIsChanged = true;
		DataChangedPruefen();
	}

	// Neuer Folgekredit wird am Ende angelegt und markiert.
	public void AddNewFollowCredit()
	{
		var key = AktuelleTaste?.Key;
		if (key != null)
		{
			key.AddFollowCredit(null);
			FillFollowCreditsGrid(key);
			AktuellerFolgekredit = Folgekredite.LastOrDefault();
			TabelleGeaendert();
		}
	}

	public void DeleteFollowCredit(FolgekreditZeile zeile)
	{
		if (zeile == null)
		{
			return;
		}
		// The credit is flagged rather than removed, so the refill hides it.
		zeile.Credit.DeleteMeFlag = true;
		FillFollowCreditsGrid(AktuelleTaste?.Key);
		TabelleGeaendert();
	}

	public async Task SetFollowCreditAsync(FolgekreditZeile? zeile)
	{
		var key = AktuelleTaste?.Key;
		if (key == null)
		{
			return;
		}
		// Without a row, a new credit is appended to the key, and it stays there even if the
		// picker is cancelled.
		FollowCredit credit = zeile?.Credit ?? key.AddFollowCredit(null);
		DrinkArticle? drinkArticle = await FrmSelectArticle.AuswaehlenAsync(Ausgabetexte.DrinkArticle, drinkArticleCtl.GetDrinkArticles(), null, SelectArtikelFormParmFactory.Default());
		if (drinkArticle != null)
		{
			// A drink that already appears as a follow credit on this key produces an error dialog
			// and leaves the credit unchanged.
			if (key.HasFollowCredit(drinkArticle))
			{
				await Dialog.ZeigeAsync(Ausgabetexte.AlreadyUsed, Ausgabetexte.Error, DialogKnoepfe.Ok);
			}
			else
			{
				credit.DrinkArticle = drinkArticle;
			}
		}
		zeile?.Aktualisieren();
		// This runs even after a cancel or a duplicate, so the change flag is set anyway.
		TabelleGeaendert();
	}

	protected override void UpdateData()
	{
		if (cloneRcdArticle != null)
		{
			// The description and the group are copied from the fields into the clone, with the
			// flag set when they differ. The group is applied only when the version shows it and
			// something is selected.
			if (!cloneRcdArticle.DrinkArticle.Name.Equals(EdtDescription))
			{
				myDataIsChanged = true;
			}
			cloneRcdArticle.DrinkArticle.Name = Text(EdtDescription, cloneRcdArticle.DrinkArticle.Name)!;
			if (BeverageGroupVisible && DrpBeverageGroup != null)
			{
				if (!DrpBeverageGroup.Equals(cloneRcdArticle.DrinkArticle.DrinkArticleGroup))
				{
					myDataIsChanged = true;
				}
				cloneRcdArticle.DrinkArticle.DrinkArticleGroup = DrpBeverageGroup;
			}
		}
	}

	/// <summary>
	/// Prüft, ob die Daten verändert wurden.
	/// </summary>
	/// <returns>True wenn die Daten in den Eingabefeldern von den Originaldaten aus der Datenbank abweichen.</returns>
	public override bool DataChanged()
	{
		// Returns false with no connector, with no key outside new-entry mode, or with no clone.
		// UpdateData runs first so that field edits are included in the comparison.
		if (FormConnector == null || (FormConnector.DBKey == null && !NeuAnlageModus) || cloneRcdArticle == null)
		{
			return false;
		}
		UpdateData();
		return !cloneRcdArticle.Equals(SmartProductCompare) || myDataIsChanged;
	}

	protected override bool DataValid()
	{
		if (cloneRcdArticle == null)
		{
			return true;
		}
		foreach (RcdZeile z in Tasten)
		{
			// Each visible row is checked for a sequence number conflict. The first conflict shows
			// an error dialog, which is not awaited, and fails validation; otherwise the base
			// validation decides.
			if (rcdArticleCtl.IsSequenceNumberInUse(cloneRcdArticle, z.Key, GetActModuleNr()))
			{
				Dialog.ZeigeAsync(Ausgabetexte.SequenceAlreadyUsed + " " + z.Key.SequenceNumber, Ausgabetexte.Error, DialogKnoepfe.Ok);
				return false;
			}
		}

		return DataValid(cloneRcdArticle);
	}

	public override bool SaveData()
	{
		UpdateData();
		if (!DataValid())
		{
			return false;
		}
		// The result of Update is returned, but the article is reloaded by DBKey either way. A new
		// entry opens a new tile for the reloaded article; an existing one updates the connector
		// and resets.
		bool ok = rcdArticleCtl.Update(cloneRcdArticle, null);
		RcdArticle? after = rcdArticleCtl.CreateRcdArticle(GetActModuleNr(), cloneRcdArticle.DBKey);
		if (NeuAnlageModus)
		{
			cloneRcdArticle = null; // Verhindern, dass nach dem Neuladen der Änderungs-Dialog zum Speichern angezeigt wird.
			SetNewEditMode(false);
			Menue?.NeueKachel(after);
		}
		else
		{
			FormConnector.Update(after);
			ResetData();
		}
		return ok;
	}

	protected override async Task DeleteDataAsync()
	{
		// Returns early when there is nothing to delete.
		if (FormConnector == null || FormConnector.FormConnectorEnum == FormConnectorEnum.UNKNOWN || cloneRcdArticle == null)
		{
			return;
		}
		if (await FormUtils.AskDeleteAsync(Ausgabetexte.RCDProduct, rcdArticleCtl, cloneRcdArticle))
		{
			if (rcdArticleCtl.Delete(cloneRcdArticle, null))
			{
				myDataIsChanged = true;
				cloneRcdArticle = null;
				// If the menu cannot remove the tile, the panel and footer are hidden here
				// instead.
				if (Menue == null || !Menue.EntferneKachel(FormConnector))
				{
					PnlGlobalVisible = false;
					SetButtonFooter(false, false);
				}
				DatenGespeichertMelden();
			}
		}
	}



	#region DLG-TEST-HILFSFUNKTIONEN - loeschen / taste / setze / TestZustand

	public Task TestLoeschen(int i)
	{
		// An out-of-range index passes null, which skips the dialog but still rebuilds the grid.
		return DeleteRctProductAsync((i >= 0 && i < Tasten.Count) ? Tasten[i] : null);
	}

	public void TestTaste(int i)
	{
		AktuelleTaste = (i >= 0 && i < Tasten.Count) ? Tasten[i] : null;
	}

	/// <summary>
	/// Test: Setzt ein Feld der aktuellen Taste
	/// </summary>
	/// <param name="feld">Name eines RcdZeile-Felds</param>
	/// <param name="wert">Stringdarstellung eines Werts</param>
	public void TestSetze(string feld, string wert)
	{
		// Looks up the property by name on RcdZeile and converts with the invariant culture, so
		// "1.5" becomes 1.5 whatever the locale; unknown names are ignored.
		PropertyInfo? prop = typeof(RcdZeile).GetProperty(feld);
		if (prop != null)
		{
			Type? converter = prop.PropertyType;
			prop.SetValue(AktuelleTaste, Convert.ChangeType(wert, converter, System.Globalization.CultureInfo.InvariantCulture));
		}
	}

	public string TestZustand()
	{
		// One segment per row joined by " | ". PG shows the index + 1, A is 0 only when Automode
		// is false, and Fr and Pe mark the breakfast and staff flags. The follow credits follow as
		// Name×Pieces, then their visibility and the transponder count.
		string result = string.Join(" | ", Tasten.Select(z => $"{z.SequenceNumber} {z.DrinkArticle_Name_PLU} PG{z.PriceGroupIndex + 1} {z.Price} {z.Amount}ml {z.DedicatedArticle_Amount_Str}s V{z.PortDefaultsIndex} A{(z.Automode != false ? 1 : 0)} F{z.RestrictionIndex} {z.TimeEnabled}-{z.TimeDisabled} {(z.BreakfastAllowed ? "Fr" : "")}{(z.StaffAllowed ? "Pe" : "")}"));

		return $"{result} ; Folgekredite [{string.Join(", ", Folgekredite.Select(f => f.Name + "×" + f.Pieces))}]"
			+ $" sichtbar={FolgekrediteVisible}; Transponder {Transponder.Count}";
	}

	#endregion
}
